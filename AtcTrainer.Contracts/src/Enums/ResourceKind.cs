using System.Text.Json.Serialization;

namespace AtcTrainer.Contracts.Enums;

/// <summary>The OwnedResource's kind, identifying which reference catalogue's entity it points at.</summary>
[JsonConverter(typeof(JsonStringEnumConverter<ResourceKind>))]
public enum ResourceKind
{
    /// <summary>
    /// Serialized by name, so renaming a member orphans stored OwnedResource rows of that kind.
    /// </summary>
    Area,
    Airport,
    AircraftType,
    Airline,
    Waypoint,
    Route,
    Region,
    Scenario,
    GroundLayout
}
