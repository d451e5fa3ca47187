using System.Text.Json.Serialization;

namespace AtcTrainer.Contracts.Enums;

/// <summary>Edge-lighting strength along a runway strip, rendered by the airport scene from <see cref="Ground.RunwayGround"/> /
/// <see cref="Procedures.RunwayBasicGround"/> data.
/// Runway-strip concept only, distinct from <see cref="RunwaySurface"/>.</summary>
[JsonConverter(typeof(JsonStringEnumConverter<RunwayEdgeLighting>))]
public enum RunwayEdgeLighting
{
    /// <summary>
    /// Serialized by name, so rendering keys on the names; None means no edge lighting.
    /// </summary>
    None,
    Low,
    Medium,
    High
}
