/*
 * Immutable records describe a route by id, name and type, listing its legs as sequenced waypoints
 * with optional coordinates and constraints.
 */
using AtcTrainer.Contracts.Enums;

namespace AtcTrainer.Contracts.Library;

public record LibraryRoutePreviewDto(
    Guid Id,
    string Name,
    RouteType RouteType,
    List<LibraryRouteLegPreviewDto> Legs);

public record LibraryRouteLegPreviewDto(
    int Sequence,
    WaypointRole Role,
    string Name,
    double? Latitude,
    double? Longitude,
    double? AltitudeConstraintFt,
    double? SpeedConstraintKt,
    LevelConstraintKind? AltitudeConstraintKind = null,
    double? AltitudeConstraintMaxFt = null,
    LevelConstraintKind? SpeedConstraintKind = null,
    double? SpeedConstraintMaxKt = null);
