/*
 * Carries one route's data as a positional record: its area, runway, ownership, publish and
 * curation flags, list of legs, and optional go-around route, airport and version.
 */
using AtcTrainer.Contracts.Enums;

namespace AtcTrainer.Contracts.Routes;

/// <summary>
/// The last five parameters default to null, so callers can build a route without giving a
/// go-around route, airport or version.
/// </summary>
public record RouteDto(
    Guid Id,
    Guid AreaId,
    string AreaName,
    string Name,
    RouteType RouteType,
    Guid? RunwayId,
    RunwayEnd? RunwayEnd,
    string RunwayName,
    OwnershipType OwnershipType,
    string? OwnerOrganizationName,
    bool IsBuiltIn,
    bool CanEdit,
    bool IsPublished,
    bool CanPublish,
    List<RouteLegDto> Legs,
    bool IsCurated,
    bool IsCuratedClone,
    Guid? GoAroundRouteId = null,
    string? GoAroundRouteName = null,
    Guid? AirportId = null,
    string? AirportIcao = null,
    string? Version = null
    ) : IVersioned;
