/*
 * Plain records carrying a session's replay data: its identity and start and end times, recorded
 * simulation snapshots, map geometry snapshots and event summaries.
 */
using AtcTrainer.Contracts.Simulation;

namespace AtcTrainer.Contracts.Sessions;

public record SessionReplayDto(
    Guid SessionId,
    string ScenarioName,
    DateTimeOffset StartedAt,
    DateTimeOffset? EndedAt,
    List<SimulationSnapshotDto> Snapshots,
    List<RegionSnapshotDto> Regions,
    List<WaypointSnapshotDto> Waypoints,
    List<RunwaySnapshotDto> Runways,
    List<GroundLayoutSnapshotDto> GroundLayouts,
    List<SimEventSummaryDto> Events);

/// <summary>
/// IsAutomated defaults to false, so callers may leave it out.
/// </summary>
public record SimEventSummaryDto(
    double SimTime,
    string Kind,
    string Description,
    bool IsAutomated = false);
