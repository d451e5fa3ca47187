using AtcTrainer.Contracts.Airports;
using AtcTrainer.Contracts.Enums;

namespace AtcTrainer.Web.Client.Shared.Editor;

/// <summary>
/// Encodes a runway and one of its ends into a single select option value, and decodes it back — so a plain
/// <c>&lt;select&gt;</c> can bind a (runway, end) pair the way it binds a non-composite one.
/// </summary>
public static class RunwayOptionCodec
{
    /// <summary>
    /// The end is written as its integer value, for example "&lt;guid&gt;|1". A Guid's string form
    /// never contains '|', so splitting on it is unambiguous.
    /// </summary>
    public static string Encode(Guid runwayId, RunwayEnd end) => $"{runwayId}|{(int)end}";

    public static (Guid? RunwayId, RunwayEnd? End) Decode(string value)
    {
        var parts = value.Split('|');
        // An empty or malformed value decodes to (null, null) rather than throwing, so an
        // unselected option is read as no choice.
        if (parts.Length != 2 || !Guid.TryParse(parts[0], out var id) || !int.TryParse(parts[1], out var end))
        {
            return (null, null);
        }

        // The integer is cast without checking that it is a defined RunwayEnd value.
        return (id, (RunwayEnd)end);
    }

    /// <summary>The ends a runway offers, in (end value, designator) form ready for a select.</summary>
    public static IEnumerable<(RunwayEnd End, string Designator)> EndOptions(RunwayDto runway)
    {
        yield return (RunwayEnd.End1, runway.End1Designator);
        // A runway without a second designator offers only end End1.
        if (runway.End2Designator is not null)
        {
            yield return (RunwayEnd.End2, runway.End2Designator);
        }
    }
}
