using AtcTrainer.Contracts.Enums;

namespace AtcTrainer.Contracts.Library;

/// <summary>
/// A region as the library's preview map draws it: its shape, style, centre and radius (for a
/// circle) and its boundary points (for a polygon).
/// </summary>
public record LibraryRegionPreviewDto(
    Guid Id,
    string Name,
    RegionShape Shape,
    string ColorHex,
    int FillOpacityPercent,
    int LineWidth,
    RegionLineStyle LineStyle,
    double? CenterLatitude,
    double? CenterLongitude,
    double? RadiusNm,
    List<LibraryRegionPointPreviewDto> Points);
