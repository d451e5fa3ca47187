/*
 * Read model of a waypoint that adds area and airport names, ownership, edit permission and
 * curation flags to its coordinates and aliases.
 */
using AtcTrainer.Contracts.Enums;

namespace AtcTrainer.Contracts.Waypoints;

/// <summary>
/// Version defaults to null when the caller leaves it out.
/// </summary>
public record WaypointDto(
    Guid Id,
    Guid AreaId,
    string AreaName,
    Guid? AirportId,
    string? AirportIcao,
    string Name,
    double Latitude,
    double Longitude,
    WaypointFunction Function,
    OwnershipType OwnershipType,
    string? OwnerOrganizationName,
    bool IsBuiltIn,
    bool CanEdit,
    bool IsCurated,
    bool IsCuratedClone,
    List<string> AdditionalTelephonyAliases,
    string? Version = null) : IVersioned;
