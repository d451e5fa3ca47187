using System.Text.Json.Serialization;

namespace AtcTrainer.Contracts.Enums;

/// <summary>Surface material of a <see cref="Procedures.Runway"/> strip, after AIXM
/// RWY.COMP_CODE — only the material, not moisture/contamination (RSC state) —
/// consumed client-side (AirportScene) to pick a per-surface ground tint/grain; physics never reads this.</summary>
[JsonConverter(typeof(JsonStringEnumConverter<RunwaySurface>))]
public enum RunwaySurface
{
    /// <summary>
    /// Unknown is first, so default(RunwaySurface) is Unknown. Serialized by name, so renaming a
    /// member breaks client tint selection.
    /// </summary>
    Unknown,
    Asphalt,
    Concrete,
    Grass,
    Gravel,
    Dirt,
    Water,
    Snow,
    Ice,
    Other
}
