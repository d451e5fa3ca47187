// Stand-in server: the simulation part of the store. The hub records each session here; the
// history, replay and collaborator routes read these records.
using AtcTrainer.Contracts.Enums;
using AtcTrainer.Contracts.Simulation;

namespace AtcTrainer.Stubs;

/// <summary>What the stand-in hub recorded of one session.</summary>
public sealed class StubSessionRecord
{
    public Guid Id { get; init; } = Guid.NewGuid();
    public Guid OwnerId { get; init; }
    public Guid? ScenarioId { get; init; }
    public string ScenarioName { get; init; } = "";
    public Guid? AssignmentScenarioId { get; init; }
    public DateTimeOffset StartedAt { get; init; } = DateTimeOffset.UtcNow;
    public DateTimeOffset? EndedAt { get; set; }
    /// <summary>Everyone who took part, the owner included.</summary>
    public List<Guid> ParticipantIds { get; } = [];
    /// <summary>Each aircraft command the hub accepted: when, who, callsign, hub method, argument.</summary>
    public List<(DateTimeOffset At, Guid UserId, string Callsign, string Method, string? Argument)> Commands { get; } = [];
    /// <summary>Callsigns of every aircraft spawned in the session.</summary>
    public List<string> Callsigns { get; } = [];
    /// <summary>The snapshot of each tick the session ran, in order (for replay).</summary>
    public List<SimulationSnapshotDto> Snapshots { get; } = [];
}

/// <summary>One point of a playable route: where it is and the level/speed it asks for.</summary>
public sealed record SimPoint(string Name, double Lat, double Lon, string Function, double? AltitudeFt = null, double? SpeedKt = null);

/// <summary>A route as the stand-in hub flies it.</summary>
public sealed record SimRoute(Guid Id, string Name, RouteType RouteType, List<SimPoint> Points);

/// <summary>A spawn flow: which route, how often, how many at once.</summary>
public sealed record SimFlow(string Name, FlowType FlowType, SimRoute Route, int IntervalSeconds, int MaxAircraft);

/// <summary>A scenario as the stand-in hub plays it, read from the world editor's store.</summary>
public sealed record SimScenario(
    Guid Id, string Name, string AreaName, List<SimFlow> Flows, List<SimRoute> Routes,
    List<string> AircraftTypeCodes, List<string> AirlineCodes, List<RunwaySnapshotDto> Runways,
    List<RegionSnapshotDto> Regions);

public sealed partial class StubStore
{
    public List<StubSessionRecord> Sessions { get; } = [];

    /// <summary>Live sessions on the stand-in hub, for the capacity level.</summary>
    public int LiveSessionCount { get { lock (Gate) { return Sessions.Count(s => s.EndedAt is null); } } }

    /// <summary>Users blocked from a user's sessions (BlockUserPermanently); the blocked-users page lists them.</summary>
    public List<(Guid BlockerId, Guid BlockedId, DateTimeOffset At)> Blocks { get; } = [];

    /// <summary>Participants reported from a session: who, whom, in which session, why.</summary>
    public List<(Guid ReporterId, Guid ReportedId, Guid SessionId, string? Reason, DateTimeOffset At)> ParticipantReports { get; } = [];

    /// <summary>The live sessions the stand-in hub runs.</summary>
    public SimulationLive Live => live ??= new(Gate);
    private SimulationLive? live;

    /// <summary>Scenarios the hub can play besides the world editor's (none unless a caller adds one).</summary>
    public Dictionary<Guid, SimScenario> ExtraScenarios { get; } = [];

    /// <summary>The one place the hub reads a scenario to play.</summary>
    public SimScenario? SimScenarioOf(Guid scenarioId)
    {
        lock (Gate)
        {
            return ExtraScenarios.GetValueOrDefault(scenarioId);
        }
    }
}
