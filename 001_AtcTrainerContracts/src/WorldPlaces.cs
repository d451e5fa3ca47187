using System.Globalization;

namespace AtcTrainer.Contracts;

/// <summary>
/// Place names the editors suggest: country names from the runtime's region data, and the cities
/// known for a country (none are bundled, so a country's city list is empty and any text is kept).
/// </summary>
public static class WorldPlaces
{
    public static IReadOnlyList<string> Countries { get; } = CultureInfo.GetCultures(CultureTypes.SpecificCultures)
        .Select(c => { try { return new RegionInfo(c.Name).EnglishName; } catch (ArgumentException) { return null; } })
        .OfType<string>().Distinct().Order(StringComparer.OrdinalIgnoreCase).ToList();

    public static IReadOnlyDictionary<string, string[]> CitiesByCountry { get; } = new Dictionary<string, string[]>();
}
