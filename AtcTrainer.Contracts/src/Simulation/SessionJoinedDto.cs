using AtcTrainer.Contracts.Enums;

namespace AtcTrainer.Contracts.Simulation;

/// <summary>First message to a joiner: identifies the session, the seat roster, the settings and config carried so far,
/// the route catalog (airways + SIDs/STARs) the sim, next-waypoint routing, the traffic generator, and the frontend route
/// editor all need, plus the current state so the UI can be honest.</summary>
public record SessionJoinedDto(
    Guid SessionId,
    string JoinCode,
    Guid ScenarioId,
    SeatsDto SeatRoster,
    SessionSettingsDto Settings,
    SimConfigDto Config,
    bool ConfigLocked,
    bool Running,
    List<RegionSnapshotDto> Regions,
    List<WaypointSnapshotDto> Waypoints,
    List<RunwaySnapshotDto> Runways,
    List<RouteSummaryDto> Routes,
    List<GroundLayoutSnapshotDto> GroundLayouts,
    SimulationSnapshotDto Snapshot,
    List<string> ApproachRouteNames,
    List<AircraftTypePerformanceDto> AircraftTypes,
    List<SeatDefinitionDto> SeatDefinitions,
    AtisDto? Atis = null,
    AtcTrainer.Contracts.Enums.AtisCapability HostAtisCapability = AtcTrainer.Contracts.Enums.AtisCapability.Fixed,
    // The airport catalog for the host's traffic field-picker. Append-only.
    List<AtisAirportOptionDto>? TrafficAirports = null,
    // The joiner's personal authority (appended after the earlier fields, so their wire positions are unchanged).
    SessionAuthorityDto? Authority = null,
    // The joiner's access state (appended last).
    SessionAccessDto? Access = null);
