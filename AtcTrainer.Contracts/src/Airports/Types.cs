/*
 * Immutable records carrying an airport's identity, location, ownership, edit and publish flags,
 * and its runways as a list of runway records.
 */
using AtcTrainer.Contracts.Enums;       // OwnershipType, RunwaySurface, RunwayEdgeLighting

namespace AtcTrainer.Contracts.Airports;

/// <summary>
/// Version is the only optional parameter and defaults to null when omitted; the record implements
/// IVersioned.
/// </summary>
public record AirportDto(
    Guid Id,
    Guid AreaId,
    string AreaName,
    string Icao,
    string? Iata,
    string Name,
    string? City,
    string? Country,
    double Latitude,
    double Longitude,
    double? ElevationFt,
    OwnershipType OwnershipType,
    string? OwnerOrganizationName,
    bool IsBuiltIn,
    bool CanEdit,
    bool IsPublished,
    bool CanPublish,
    List<RunwayDto> Runways,
    bool IsCurated,
    bool IsCuratedClone,
    string? Version = null) : IVersioned;

/// <summary>
/// Describes both ends of one runway; the first end's threshold coordinates are required, while the
/// second end's may be null.
/// </summary>
public record RunwayDto(
    Guid Id,
    string End1Designator,
    double End1ThresholdLat,
    double End1ThresholdLon,
    double? End1IlsFrequencyMhz,
    string End2Designator,
    double? End2ThresholdLat,
    double? End2ThresholdLon,
    double? End2IlsFrequencyMhz,
    double? WidthM,
    RunwaySurface Surface,
    RunwayEdgeLighting EdgeLighting,
    bool HasCenterlineLighting);
