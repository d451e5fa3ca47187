// Stand-in server: the state of one live session on the stand-in simulation hub (seats, access,
// invites, ATIS, config and traffic), kept in memory. Not the product's game server.
using System.Security.Cryptography;
using AtcTrainer.Contracts.Enums;
using AtcTrainer.Contracts.Simulation;

namespace AtcTrainer.Stubs;

/// <summary>The live sessions of the stand-in hub and which connection sits in which.</summary>
public sealed class SimulationLive(object gate)
{
    /// <summary>The store's own lock, so session records are read and written under one lock.</summary>
    public object Gate { get; } = gate;
    public List<LiveSession> Sessions { get; } = [];

    public LiveSession? OfConnection(string connectionId) => Sessions.FirstOrDefault(s => s.Connections.ContainsKey(connectionId));
    public LiveSession? OfCode(string code) => Sessions.FirstOrDefault(s => string.Equals(s.JoinCode, code.Trim(), StringComparison.OrdinalIgnoreCase));

    public static string NewCode() => string.Concat(Enumerable.Range(0, 6).Select(_ => "ABCDEFGHJKLMNPQRSTUVWXYZ23456789"[RandomNumberGenerator.GetInt32(32)]));
}

public sealed record LiveInvite(string Token, SessionInviteDto Dto);

public sealed class LiveSession
{
    public required StubSessionRecord Record { get; init; }
    public required SimScenario Scenario { get; init; }
    public Guid Id => Record.Id;
    public Guid OwnerId => Record.OwnerId;
    public string JoinCode { get; set; } = SimulationLive.NewCode();
    public JoinPolicy Policy { get; set; } = JoinPolicy.Open;
    public JoinAudience Audience { get; set; } = JoinAudience.Anyone;
    public Guid? OwnerOrganizationId { get; init; }
    public bool Running { get; set; } = true;
    public bool ConfigLocked { get; init; }
    public SessionSettingsDto Settings { get; set; } = new(false);
    public SimConfigDto Config { get; set; } = new(40, 5, 40, 5, 40, 3, 40, 4, 60, 30, false, 2.0, 1000, 3.0, 0.0, 10.0, 2500.0, 4.0, 2.0, 2000.0, 4.0, 4.0, 4.0);
    public required AtisDto Atis { get; set; }
    public AtisCapability HostAtisCapability { get; init; }
    /// <summary>Connection id → user id of everyone connected.</summary>
    public Dictionary<string, Guid> Connections { get; } = [];
    public Dictionary<Guid, (string Name, DateTimeOffset JoinedAt)> Participants { get; } = [];
    public Dictionary<string, Guid?> Seats { get; } = SeatDefinitions.ToDictionary(d => d.SeatName, _ => (Guid?)null);
    /// <summary>Waiting join requests with the asker's connection.</summary>
    public Dictionary<Guid, (JoinRequestDto Request, string ConnectionId)> Pending { get; } = [];
    public HashSet<Guid> Admitted { get; } = [];
    public HashSet<Guid> Banned { get; } = [];
    public List<LiveInvite> Invites { get; } = [];
    public List<(Guid UserId, PeerVoiceReportDto Report)> VoiceReports { get; } = [];
    public List<SimAircraft> Aircraft { get; } = [];
    /// <summary>Ticks in a row with nobody connected.</summary>
    public int IdleTicks { get; set; }
    public double SimTime { get; private set; }
    public int TickCount { get; private set; }
    private readonly Dictionary<SimFlow, double> nextSpawn = [];
    private int spawned;

    public static readonly List<SeatDefinitionDto> SeatDefinitions =
    [
        new("Ground", "Ground", "Ground"), new("Tower", "Tower", "Tower"),
        new("Approach", "Approach", "Approach"), new("Center", "Center", "Center"),
    ];

    public bool IsHost(Guid userId) => userId == OwnerId;
    public SessionAuthorityDto AuthorityOf(Guid userId) => new(IsHost(userId) && !ConfigLocked, IsHost(userId));
    public IEnumerable<string> ConnectionsOf(Guid userId) => Connections.Where(c => c.Value == userId).Select(c => c.Key);
    public IEnumerable<string> ModeratorConnections => ConnectionsOf(OwnerId);

    public SeatsDto SeatsDto() => new(new(Seats), Participants.ToDictionary(p => p.Key, p => p.Value.Name));

    public SessionAccessDto AccessFor(Guid userId)
    {
        var now = DateTimeOffset.UtcNow;
        var participants = Participants.Select(p => new ParticipantDto(p.Key, p.Value.Name,
            Seats.Where(s => s.Value == p.Key).Select(s => s.Key).ToList(), p.Value.JoinedAt, IsHost(p.Key), false)).ToList();
        return AuthorityOf(userId).CanModerate
            ? new(Policy, JoinCode, participants, Pending.Values.Select(p => p.Request).Where(r => r.ExpiresAt > now).ToList(), Audience,
                Invites.Where(i => i.Dto.ExpiresAt > now).Select(i => i.Dto).ToList())
            : new(Policy, JoinCode, participants, [], Audience);
    }

    public SimulationSnapshotDto Snapshot() => new(SimTime, TickCount, Aircraft.Select(a => a.ToSnapshot()).ToList(), Conflicts());

    /// <summary>Advances the traffic one tick: spawns due flows, flies every aircraft, drops those done.</summary>
    public SimulationSnapshotDto Tick(double dt)
    {
        foreach (var flow in Scenario.Flows.Where(f => f.Route.Points.Count > 0))
        {
            var due = nextSpawn.GetValueOrDefault(flow, 0);
            if (SimTime < due) continue;
            nextSpawn[flow] = due + Math.Max(flow.IntervalSeconds, 1);
            var alive = Aircraft.Count(a => a.RouteName == flow.Route.Name && a.Flow == flow.FlowType);
            if (alive < flow.MaxAircraft && Aircraft.Count(a => a.Flow == flow.FlowType) < MaxOf(flow.FlowType)) Spawn(flow);
        }
        foreach (var a in Aircraft) a.Tick(dt, Config);
        Aircraft.RemoveAll(a => a.Done);
        SimTime += dt;
        TickCount++;
        var snapshot = Snapshot();
        Record.Snapshots.Add(snapshot);
        return snapshot;
    }

    private int MaxOf(FlowType type) => type switch
    {
        FlowType.Arrival => Config.MaxArrAircraft,
        FlowType.Departure => Config.MaxDepAircraft,
        FlowType.CivilCrossing => Config.MaxCivilCrossAircraft,
        _ => Config.MaxMillCrossAircraft,
    };

    private void Spawn(SimFlow flow)
    {
        var points = flow.Route.Points;
        var start = points[0];
        var airline = Scenario.AirlineCodes.Count > 0 ? Scenario.AirlineCodes[spawned % Scenario.AirlineCodes.Count] : "SIM";
        var type = Scenario.AircraftTypeCodes.Count > 0 ? Scenario.AircraftTypeCodes[spawned % Scenario.AircraftTypeCodes.Count] : "A320";
        var callsign = $"{airline}{101 + spawned++}";
        var departure = flow.FlowType == FlowType.Departure;
        var firstLevel = points.FirstOrDefault(p => p.AltitudeFt is not null)?.AltitudeFt;
        var a = new SimAircraft
        {
            Callsign = callsign, Flow = flow.FlowType, Type = type, RouteName = flow.Route.Name, Route = points.Skip(1).ToList(),
            Lat = start.Lat, Lon = start.Lon,
            Heading = points.Count > 1 ? Geo.Bearing(start.Lat, start.Lon, points[1].Lat, points[1].Lon) : 0,
            Alt = departure ? 0 : start.AltitudeFt ?? firstLevel ?? (flow.FlowType == FlowType.Arrival ? 10000 : 9000),
            Ias = departure ? 0 : start.SpeedKt ?? (flow.FlowType == FlowType.MilitaryCrossing ? 350 : 250),
            Controller = departure ? "Tower" : flow.FlowType == FlowType.Arrival ? "Approach" : "Center",
            GroundPhase = departure ? "HoldingShort" : null,
            GroundRunway = departure && start.Function == "Runway" ? start.Name : null,
            AwaitingClearance = departure,
        };
        a.TargetAlt = departure ? firstLevel ?? 5000 : a.Alt;
        a.TargetSpd = departure ? 250 : a.Ias;
        a.Track = a.Heading;
        Aircraft.Add(a);
        Record.Callsigns.Add(callsign);
    }

    private List<ConflictSnapshotDto> Conflicts()
    {
        var airborne = Aircraft.Where(a => a.GroundPhase is null && a.Alt > 100).ToList();
        var list = new List<ConflictSnapshotDto>();
        for (var i = 0; i < airborne.Count; i++)
            for (var j = i + 1; j < airborne.Count; j++)
            {
                var (a, b) = (airborne[i], airborne[j]);
                var h = Geo.DistanceNm(a.Lat, a.Lon, b.Lat, b.Lon);
                var v = Math.Abs(a.Alt - b.Alt);
                if (h < Config.ConflictHorizontalSepNm && v < Config.ConflictVerticalSepFt)
                    list.Add(new($"{a.Callsign}-{b.Callsign}", a.Callsign, b.Callsign, Math.Round(h, 2), Math.Round(v),
                        h < Config.ConflictHorizontalSepNm / 2 ? "critical" : "warning"));
            }
        return list;
    }

    public SessionJoinedDto JoinedFor(Guid userId)
    {
        var routes = Scenario.Routes.Concat(Scenario.Flows.Select(f => f.Route)).DistinctBy(r => r.Id).ToList();
        var waypoints = routes.SelectMany(r => r.Points).Where(p => p.Function != "Runway").DistinctBy(p => p.Name)
            .Select(p => new WaypointSnapshotDto(p.Name, p.Lat, p.Lon)).ToList();
        var airports = Scenario.Runways.DistinctBy(r => r.AirportIcao).Select(r => new AtisAirportOptionDto(r.AirportIcao, r.AirportName)).ToList();
        return new(Id, JoinCode, Scenario.Id, SeatsDto(), Settings, Config, ConfigLocked, Running,
            Scenario.Regions, waypoints, Scenario.Runways,
            routes.Select(r => new RouteSummaryDto(r.Name, r.Points.Select(p => new RouteWaypointSnapshotDto(p.Name, p.Lat, p.Lon, p.Function)).ToList())).ToList(),
            Scenario.GroundLayouts, Snapshot(), routes.Where(r => r.RouteType == RouteType.Approach).Select(r => r.Name).ToList(),
            Scenario.AircraftTypes, SeatDefinitions,
            Atis, HostAtisCapability, airports, AuthorityOf(userId), AccessFor(userId));
    }
}
