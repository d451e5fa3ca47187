using AtcTrainer.Contracts.Enums;

namespace AtcTrainer.Contracts.Regions;

/// <summary>
/// DTO projection for a region.
/// </summary>
public record RegionDto(
    Guid Id,
    Guid AreaId,
    string AreaName,
    string Name,
    RegionShape Shape,
    RegionPointType? CenterPointType,
    Guid? CenterPointId,
    RunwayEnd? CenterPointRunwayEnd,
    string? CenterPointName,
    double? RadiusMeters,
    string? ColorHex,
    int FillOpacityPercent,
    ControllerPositionType OwnerPosition,
    string TelephonyName,
    double? StartAltitudeFt,
    double? StopAltitudeFt,
    double? FrequencyMhz,
    OwnershipType OwnershipType,
    string OwnerOrganizationName,
    bool IsBuiltIn,
    bool CanEdit,
    bool IsPublished,
    bool CanPublish,
    List<RegionPointDto> Points,
    bool IsCurated,
    bool IsCuratedClone,
    int LineWidth = 2,
    RegionLineStyle LineStyle = RegionLineStyle.Solid,
    string? Version = null) : IVersioned;

/// <summary>
/// A single point belonging to a region definition.
/// </summary>
public record RegionPointDto(
    int Sequence,
    RegionPointType Type,
    Guid Id,
    RunwayEnd? RunwayEnd,
    string? Name);
