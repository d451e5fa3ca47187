/*
 * Plain records carrying named regions, with owner position, styling and geometry, plus named
 * waypoints, all located by latitude and longitude.
 */
using System.Collections.Generic;

namespace AtcTrainer.Contracts.Simulation;

/// <summary>
/// LineWidth and LineStyle have defaults, so a caller that leaves out border styling gets a 2 px
/// solid border.
/// </summary>
public record RegionSnapshotDto(
    string Name,
    string Shape,                       // "circle" or "polygon"
    string OwnerPosition,
    string ColorHex,
    int FillOpacityPercent,             // 0..100
    double? CenterLat,
    double? CenterLon,
    double? RadiusNm,
    List<RegionPointDto> Points,
    int LineWidth = 2,                  // border width (px), 1..6
    string LineStyle = "Solid");        // Solid, Dashed, or Dotted

public record RegionPointDto(double Lat, double Lon);

public record WaypointSnapshotDto(string Name, double Lat, double Lon);
