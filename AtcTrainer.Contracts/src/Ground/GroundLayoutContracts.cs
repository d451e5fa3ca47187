using System.Text.Json.Serialization;

namespace AtcTrainer.Contracts.Ground;

/// <summary>Stable string enum values — the client dispatches rendering on <see cref="GroundShapeKind"/>/<see cref="GroundSurface"/>,
/// and stored layouts keep these as text, so a reorder here silently desynchronises clients from stored data.</summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum GroundShapeKind
{
    /// <summary>
    /// Stored and dispatched by name, so renaming a member breaks stored layouts and client
    /// rendering.
    /// </summary>
    Pavement,
    Taxiway,
    HoldShort,
    RunwayExit,
    Label,
    ParkingStand,
    Marking
}

/// <summary>
/// Names are persisted with layouts, so rename with a data migration.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum GroundSurface
{
    Asphalt,
    Concrete,
    Grass,
    Other
}

/// <summary>Whether a ground shape/line was imported or was added by an authenticated user.</summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum GroundShapeOrigin
{
    /// <summary>
    /// Serialized by name; renaming a member breaks stored shapes.
    /// </summary>
    Imported,
    Authored
}
