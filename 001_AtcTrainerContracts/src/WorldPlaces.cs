namespace AtcTrainer.Contracts;

/// <summary>Place names the editors offer as quick picks; free text stays allowed.</summary>
public static class WorldPlaces
{
    /// <summary>Country names, sorted.</summary>
    public static readonly IReadOnlyList<string> Countries =
    [
        "Argentina", "Australia", "Austria", "Belgium", "Brazil", "Canada", "China", "Czechia", "Denmark",
        "Finland", "France", "Germany", "Greece", "India", "Ireland", "Italy", "Japan", "Mexico", "Netherlands",
        "New Zealand", "Norway", "Poland", "Portugal", "Singapore", "South Africa", "Spain", "Sweden",
        "Switzerland", "Turkey", "United Arab Emirates", "United Kingdom", "United States"
    ];
}
