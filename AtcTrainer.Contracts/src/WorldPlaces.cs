namespace AtcTrainer.Contracts;

/// <summary>
/// Place names the editors suggest: the country names of <see cref="AtcTrainer.Contracts.Countries"/>, and the
/// cities known for a country (none are bundled, so a country's city list is empty and any text is kept).
/// </summary>
public static class WorldPlaces
{
    public static IReadOnlyList<string> Countries { get; } =
        AtcTrainer.Contracts.Countries.All.Select(c => c.Name).Order(StringComparer.OrdinalIgnoreCase).ToList();

    public static IReadOnlyDictionary<string, string[]> CitiesByCountry { get; } = new Dictionary<string, string[]>();
}
