using System.Text.Json.Serialization;

namespace AtcTrainer.Contracts.Enums;

/// <summary>Disposition of a line's curated aircraft pool, a per-airline choice independent of the destination's type. See
/// docs/airlines.md.</summary>
[JsonConverter(typeof(JsonStringEnumConverter<AirlineCategory>))]
public enum AirlineCategory
{
    /// <summary>Designed to mirror real-world frequencies — like every flow.</summary>
    Civil,

    /// <summary>Duty-weighted instead, ignoring per-aircraft probability (this session will often have no military traffic). Authoring
    /// it as disposition rather than re-using the probability field keeps the "automatic vs. intentionally skewed" distinction explicit
    /// in the data instead of hand-computed weights that silently drift.</summary>
    Military
}
