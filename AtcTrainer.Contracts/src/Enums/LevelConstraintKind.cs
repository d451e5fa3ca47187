using System.Text.Json.Serialization;

namespace AtcTrainer.Contracts.Enums;

/// <summary>How a <see cref="Models.RouteElement"/>'s height/speed restriction is interpreted when tested against an aircraft's
/// actual value — the direction/exactness of the comparison only, never a magnitude; the magnitude lives in its own
/// <see cref="Models.RouteElementHeightRestriction"/>/<see cref="Models.RouteElementSpeedRestriction"/> record's altitude value(s)
/// (feet MSL) or knot value(s). Backing store for <see cref="Models.RouteElementHeightRestriction.Type"/> and
/// <see cref="Models.RouteElementSpeedRestriction.Type"/>.</summary>
[JsonConverter(typeof(JsonStringEnumConverter<LevelConstraintKind>))]
public enum LevelConstraintKind
{
    /// <summary>Exactly the stated amount — a single boundary. Only constraint kind whose "fail" direction is two-sided
    /// ("too high" vs. "too low") rather than one-sided, which is why it exists as its own kind at all rather than being expressed
    /// through two one-sided constraints.</summary>
    At,

    /// <summary>At the stated amount or higher — a lower boundary only ("at or above").</summary>
    AtOrAbove,

    /// <summary>At the stated amount or lower — an upper boundary only ("at or below").</summary>
    AtOrBelow,

    /// <summary>Strictly between two stated amounts.</summary>
    Between
}
