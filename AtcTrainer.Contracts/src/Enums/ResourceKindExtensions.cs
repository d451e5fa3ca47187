/*
 * Builds plural display labels for ResourceKind values, writing two kinds out in full and
 * appending "s" to every other kind's name.
 */
namespace AtcTrainer.Contracts.Enums;

public static class ResourceKindExtensions
{
    /// <summary>Display-friendly plural label.</summary>
    public static string DisplayName(this ResourceKind kind) => kind switch
    {
        ResourceKind.AircraftType => "Aircraft Types",
        ResourceKind.GroundLayout => "Ground Layouts",
        _ => kind + "s"
    };
}
