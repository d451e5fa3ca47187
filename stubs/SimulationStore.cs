// Stand-in server: the simulation part of the store. The hub records each session here; the
// history, replay and collaborator routes read these records.
using AtcTrainer.Contracts.Airports;
using AtcTrainer.Contracts.Enums;
using AtcTrainer.Contracts.Ground;
using AtcTrainer.Contracts.Regions;
using AtcTrainer.Contracts.Routes;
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
    /// <summary>The map the session was played on, for its replay.</summary>
    public (List<RegionSnapshotDto> Regions, List<WaypointSnapshotDto> Waypoints, List<RunwaySnapshotDto> Runways, List<GroundLayoutSnapshotDto> GroundLayouts) Map { get; set; } = ([], [], [], []);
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
    List<RegionSnapshotDto> Regions, List<AircraftTypePerformanceDto> AircraftTypes, List<GroundLayoutSnapshotDto> GroundLayouts);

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

    /// <summary>The one place the hub reads a scenario to play: the world editor's scenario with its flows'
    /// routes, and the routes, runways, ground layouts and the scenario's regions of its area.</summary>
    public SimScenario? SimScenarioOf(Guid scenarioId)
    {
        lock (Gate)
        {
            if (!Scenarios.TryGetValue(scenarioId, out var s)) return null;
            var flows = s.SpawnFlows.Where(f => Routes.ContainsKey(f.RouteId))
                .Select(f => new SimFlow(f.Name, f.FlowType, SimRouteOf(Routes[f.RouteId]), f.SpawnIntervalSeconds, f.MaxAircraft)).ToList();
            var airports = Airports.Values.Where(a => a.AreaId == s.AreaId).ToList();
            var runways = airports.SelectMany(a => a.Runways.SelectMany(r => RunwayEnds(a, r))).ToList();
            var regions = s.RegionIds.Where(Regions.ContainsKey).Select(id => RegionSnapshotOf(Regions[id])).OfType<RegionSnapshotDto>().ToList();
            var types = s.AircraftTypeIds.Where(AircraftTypes.ContainsKey).Select(id => new AircraftTypePerformanceDto(AircraftTypes[id].Code, AircraftTypes[id].MaxSpeedKt)).ToList();
            var layouts = GroundLayouts.Values.Where(g => airports.Any(a => a.Id == g.AirportId)).Select(GroundLayoutSnapshotOf).ToList();
            return new SimScenario(s.Id, s.Name, s.AreaName, flows, Routes.Values.Where(r => r.AreaId == s.AreaId).Select(SimRouteOf).ToList(),
                s.AircraftTypeCodes, s.AirlineIcaoCodes, runways, regions, types, layouts);
        }
    }

    /// <summary>A layout's runway, taxiway and apron polygons as the simulator draws them; a pavement
    /// named after a runway is that runway, any other pavement an apron.</summary>
    private static GroundLayoutSnapshotDto GroundLayoutSnapshotOf(GroundLayoutDto g) => new(g.AirportIcao, g.Shapes
        .Where(sh => sh.Kind is GroundShapeKind.Pavement or GroundShapeKind.Taxiway)
        .Select(sh => new GroundShapeSnapshotDto(sh.Kind == GroundShapeKind.Taxiway ? "taxiway" : string.IsNullOrEmpty(sh.RunwayName) ? "apron" : "runway",
            string.IsNullOrEmpty(sh.RunwayName) ? null : sh.RunwayName, sh.ColorHex, sh.FillOpacityPercent, sh.Vertices.Select(v => new GroundVertexDto(v.Lat, v.Lon)).ToList(),
            sh.Name, Holes: sh.Holes?.Select(h => h.Select(v => new GroundVertexDto(v.Lat, v.Lon)).ToList()).ToList()))
        .ToList());

    private SimRoute SimRouteOf(RouteDto r) => new(r.Id, r.Name, r.RouteType,
        r.Legs.OrderBy(l => l.Sequence).Select(l =>
            l.WaypointId is { } w && Waypoints.TryGetValue(w, out var wp) ? new SimPoint(wp.Name, wp.Latitude, wp.Longitude, wp.Function.ToString(), l.AltitudeConstraintFt, l.SpeedConstraintKt)
            : RunwayOf(l.RunwayId) is { } p ? new SimPoint(p.Airport.Icao + " " + RunwayName(l.RunwayId, l.RunwayEnd ?? RunwayEnd.End1),
                Threshold(p.Runway, l.RunwayEnd).Lat, Threshold(p.Runway, l.RunwayEnd).Lon, "Runway", l.AltitudeConstraintFt, l.SpeedConstraintKt)
            : null).OfType<SimPoint>().ToList());

    private static (double Lat, double Lon) Threshold(RunwayDto r, RunwayEnd? end) => end == RunwayEnd.End2 && r.End2ThresholdLat is { } lat && r.End2ThresholdLon is { } lon
        ? (lat, lon) : (r.End1ThresholdLat, r.End1ThresholdLon);

    /// <summary>Both ends of a runway, as the simulator draws and clears them; the second end's id is derived from the runway's.</summary>
    private static IEnumerable<RunwaySnapshotDto> RunwayEnds(AirportDto a, RunwayDto r)
    {
        var (lat1, lon1) = Threshold(r, RunwayEnd.End1);
        var (lat2, lon2) = Threshold(r, RunwayEnd.End2);
        var length = Geo.DistanceNm(lat1, lon1, lat2, lon2) * 1852;
        var heading = length > 0 ? Geo.Bearing(lat1, lon1, lat2, lon2) : 0;
        var end2Id = new Guid(r.Id.ToByteArray().Select((b, i) => i == 15 ? (byte)(b ^ 0xFF) : b).ToArray());
        yield return new(r.Id, r.Id, r.End1Designator, heading, lat1, lon1, length, a.Icao, a.Name, a.Latitude, a.Longitude, r.WidthM, r.Surface.ToString());
        if (length > 0)
            yield return new(end2Id, r.Id, r.End2Designator, Geo.Norm(heading + 180), lat2, lon2, length, a.Icao, a.Name, a.Latitude, a.Longitude, r.WidthM, r.Surface.ToString());
    }

    /// <summary>Latitude/longitude of a waypoint, an airport or a runway end.</summary>
    public (double Lat, double Lon)? PositionOf(RegionPointType? type, Guid? id, RunwayEnd? end) => type switch
    {
        RegionPointType.Waypoint => id is { } w && Waypoints.TryGetValue(w, out var wp) ? (wp.Latitude, wp.Longitude) : null,
        RegionPointType.Airport => id is { } a && Airports.TryGetValue(a, out var ap) ? (ap.Latitude, ap.Longitude) : null,
        RegionPointType.Runway => RunwayOf(id) is { } p ? Threshold(p.Runway, end) : null,
        _ => null,
    };

    private RegionSnapshotDto? RegionSnapshotOf(RegionDto r)
    {
        var center = PositionOf(r.CenterPointType, r.CenterPointId, r.CenterPointRunwayEnd);
        var points = r.Points.OrderBy(p => p.Sequence).Select(p => PositionOf(p.Type, p.Id, p.RunwayEnd))
            .OfType<(double Lat, double Lon)>().Select(p => new AtcTrainer.Contracts.Simulation.RegionPointDto(p.Lat, p.Lon)).ToList();
        return r.Shape == RegionShape.Circle && center is null ? null
            : new(r.Name, r.Shape == RegionShape.Circle ? "circle" : "polygon", r.OwnerPosition.ToString(), r.ColorHex ?? "#4a90d9",
                r.FillOpacityPercent, center?.Lat, center?.Lon, r.RadiusMeters / 1852, points, r.LineWidth, r.LineStyle.ToString());
    }
}
