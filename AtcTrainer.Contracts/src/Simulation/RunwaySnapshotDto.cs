/*
 * Carries a runway's heading, threshold position and length together with its airport's code, name
 * and position.
 */
namespace AtcTrainer.Contracts.Simulation;

/// <summary>
/// Width and surface are optional and default to null when not supplied.
/// </summary>
public record RunwaySnapshotDto(
    Guid Id,
    Guid PhysicalRunwayId,
    string Name,
    double HeadingDeg,
    double ThresholdLat,
    double ThresholdLon,
    double LengthM,
    string AirportIcao,
    string AirportName,
    double AirportLat,
    double AirportLon,
    double? WidthM = null,
    string? Surface = null);
