/*
 * Describes the input for creating or updating a region: its shape, an optional center point with
 * radius, its styling, the owning controller position, an altitude band, a frequency and a list of
 * point references. Data annotations require a name and a six-digit hex color, and they bound the
 * numeric fields.
 */
using System.ComponentModel.DataAnnotations;
using AtcTrainer.Contracts.Enums;

namespace AtcTrainer.Contracts.Regions;

/// <summary>
/// The property: target puts the attributes on the generated properties. Radius, altitudes and
/// frequency are nullable so they can be left out. MakeCurated, LineWidth and LineStyle take false,
/// 2 and Solid when they are not supplied.
/// </summary>
public record UpsertRegionRequest(
    Guid AreaId,

    [property: Required, StringLength(50)]
    string Name,

    RegionShape Shape,

    RegionPointType? CenterPointType,
    Guid? CenterPointId,
    RunwayEnd? CenterPointRunwayEnd,

    [property: Range(0, 500_000)] double? RadiusMeters,

    [property: Required, RegularExpression("^#[0-9a-fA-F]{6}$", ErrorMessage = "ColorHex must be a 6-digit hex color, e.g. #3fd0e0.")]
    string ColorHex,
    [property: Range(0, 100)] int FillOpacityPercent,

    ControllerPositionType OwnerPosition,
    [property: StringLength(80)] string? TelephonyName,

    [property: Range(-1500, 60_000)] double? StartAltitudeFt,
    [property: Range(-1500, 60_000)] double? StopAltitudeFt,
    [property: Range(108.0, 137.0)] double? FrequencyMhz,

    bool MakeBuiltIn,

    List<UpsertRegionPointRequest> Points,

    bool MakeCurated = false,

    [property: Range(1, 10)] int LineWidth = 2,
    RegionLineStyle LineStyle = RegionLineStyle.Solid);

/// <summary>
/// Each point is referenced by its type and Id, with an optional runway end.
/// </summary>
public record UpsertRegionPointRequest(
    RegionPointType Type,
    Guid Id,
    RunwayEnd? RunwayEnd);
