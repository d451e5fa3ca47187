/*
 * Defines immutable MessagePack records that carry one aircraft's simulated state, with its
 * remaining route held as a nested list of waypoint records. Each property is serialized under its
 * integer key, so the wire layout follows the key numbers rather than the property names.
 */
using MessagePack;

namespace AtcTrainer.Contracts.Simulation;

/// <summary>
/// Keys 22 to 27 have default values, so callers may omit them when constructing. Renumbering any
/// key changes which slot a value is read from in existing payloads.
/// </summary>
[MessagePackObject]
public record AircraftSnapshotDto(
    [property: Key(0)] string Callsign,
    [property: Key(1)] double Lat,
    [property: Key(2)] double Lon,
    [property: Key(3)] double Altitude,
    [property: Key(4)] double Heading,
    [property: Key(5)] double Track,
    [property: Key(6)] double Ias,
    [property: Key(7)] double Gs,
    [property: Key(8)] double VerticalSpeed,
    [property: Key(9)] string Controller,
    [property: Key(10)] string FlowType,
    [property: Key(11)] string AircraftType,
    [property: Key(12)] double? TargetAltitude,
    [property: Key(13)] double? TargetHeading,
    [property: Key(14)] double? TargetSpeed,
    [property: Key(15)] string NextWaypoint,
    [property: Key(16)] string LateralMode,
    [property: Key(17)] string VerticalMode,
    [property: Key(18)] bool IlsArmed,
    [property: Key(19)] bool IlsActive,
    [property: Key(20)] List<RouteWaypointSnapshotDto> RemainingRoute,
    [property: Key(21)] string RouteName,
    [property: Key(22)] string? GroundPhase = null,
    [property: Key(23)] string? GroundRunway = null,
    [property: Key(24)] bool AwaitingClearance = false,
    [property: Key(25)] bool LOCCaptured = false,
    [property: Key(26)] bool GSCaptured = false,
    [property: Key(27)] string? ControllerSeatName = null
);

/// <summary>
/// Each element of RemainingRoute is serialized with its own keys, 0 to 3.
/// </summary>
[MessagePackObject]
public record RouteWaypointSnapshotDto(
    [property: Key(0)] string Name,
    [property: Key(1)] double Lat,
    [property: Key(2)] double Lon,
    [property: Key(3)] string Function
);
