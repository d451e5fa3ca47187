/*
 * Declares immutable positional records for a route leg and for a route save request, with
 * validation attributes only on the request's name.
 */
using System.ComponentModel.DataAnnotations;
using AtcTrainer.Contracts.Enums;

namespace AtcTrainer.Contracts.Routes;

/// <summary>
/// Altitude and speed constraints each pair a value with an optional kind and a separate maximum,
/// all defaulting to null.
/// </summary>
public record RouteLegDto(
    int Sequence,
    WaypointRole Role,
    Guid? WaypointId,
    string? WaypointName,
    Guid? RunwayId,
    RunwayEnd? RunwayEnd,
    string? RunwayName,
    double? AltitudeConstraintFt = null,
    double? SpeedConstraintKt = null,
    LevelConstraintKind? AltitudeConstraintKind = null,
    double? AltitudeConstraintMaxFt = null,
    LevelConstraintKind? SpeedConstraintKind = null,
    double? SpeedConstraintMaxKt = null);

/// <summary>
/// The property target puts Required and StringLength(50) on the generated Name property, so
/// validation rejects a missing name or one over 50 characters.
/// </summary>
public record UpsertRouteRequest(
    Guid AreaId,
    [property: Required, StringLength(50)] string Name,
    RouteType RouteType,
    Guid? RunwayId,
    RunwayEnd? RunwayEnd,
    bool MakeBuiltIn,
    List<UpsertRouteLegRequest> Legs,
    bool MakeCurated = false,
    Guid? GoAroundRouteId = null,
    Guid? AirportId = null);
