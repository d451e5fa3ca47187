using System.Collections.Generic;

namespace AtcTrainer.Contracts.Simulation;

/// <summary>
/// Snapshot of an airport's ground layout shapes (runways, taxiways, aprons, aprons with holes)
/// shipped to the browser at training-session start so the airport map renders even when the live
/// simulation is paused at 0 CCU.
/// </summary>
public record GroundLayoutSnapshotDto(
    string AirportIcao,
    List<GroundShapeSnapshotDto> Shapes);

/// <summary>
/// One polygon of the airport ground layout. Vertices is the outer ring, Holes is used only by
/// aprons, and most descriptive fields default to null so each kind fills only what it has.
/// </summary>
public record GroundShapeSnapshotDto(
    /// <summary>One of "runway", "taxiway", "apron". Routing segments and other non-polygon kinds are excluded.</summary>
    string Kind,
    string? RunwayName,
    string ColorHex,
    int? FillOpacityPercent,
    List<GroundVertexDto> Vertices,
    string? Name = null,
    double? HeadingDeg = null,
    /// <summary>Apron-with-holes: each inner list is an interior hole ring. Null for other kinds.</summary>
    List<List<GroundVertexDto>>? Holes = null,
    string? Surface = null,
    double? WidthM = null,
    int? LineType = null,
    string? WidthClass = null);
