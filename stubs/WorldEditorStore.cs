// Stand-in server: the world-editor part of the store. Not the product's server: items live in
// memory and every answer is built from the request sent and what the store already holds.
//
// Collections (one dictionary per kind, keyed by item id; the stored DTO is the owner's view):
//   Areas, Airports (runways inline), Waypoints, Routes, Regions, Scenarios, AircraftTypes,
//   Airlines, GroundLayouts (full layouts; the list route answers GroundLayoutSummaryDto).
//   Owners     — item id → owning user id, for every kind; an id absent here is built-in.
//   Published  — ids of published items, for every kind (the library reads these).
//   Curated    — ids of curated items (team content; only curators, i.e. admins here, may mark them).
// StampFor(id, viewer, version) gives what a given user sees of an item (CanEdit, CanPublish, IsPublished);
// Kinds lists every kind with its route, resource kind and builder (used by WorldEditorRoutes).
using System.Collections;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using System.Text.Json;
using AtcTrainer.Contracts;
using AtcTrainer.Contracts.AircraftTypes;
using AtcTrainer.Contracts.Airlines;
using AtcTrainer.Contracts.Airports;
using AtcTrainer.Contracts.Areas;
using AtcTrainer.Contracts.Enums;
using AtcTrainer.Contracts.Ground;
using AtcTrainer.Contracts.Regions;
using AtcTrainer.Contracts.Routes;
using AtcTrainer.Contracts.Scenarios;
using AtcTrainer.Contracts.Waypoints;

namespace AtcTrainer.Stubs;

/// <summary>What the server derives about an item for one viewer.</summary>
public readonly record struct WorldStamp(OwnershipType Ownership, string? OrgName, bool IsBuiltIn, bool CanEdit,
    bool CanPublish, bool IsPublished, string Version, bool IsCurated = false);

/// <summary>One world-editor collection: its store, its route, how a request becomes a DTO and how
/// the derived fields are stamped onto it.</summary>
public sealed class WorldKind<TDto, TReq>(ResourceKind kind, string route, string noun, Dictionary<Guid, TDto> items,
    Func<TDto, string> text, Func<TReq, Guid, TDto?, TDto> build, Func<TDto, WorldStamp, TDto> stamp, Func<TReq, bool> builtIn,
    Func<TReq, bool> curated)
    where TDto : class, IVersioned
{
    public ResourceKind Kind => kind;
    public string Route => route;
    public string Noun => noun;
    public Dictionary<Guid, TDto> Items => items;
    public Func<TDto, string> Text => text;
    /// <summary>Builds the DTO from a request (id, previous copy when updating).</summary>
    public Func<TReq, Guid, TDto?, TDto> Build => build;
    public Func<TDto, WorldStamp, TDto> Stamp => stamp;
    public Func<TReq, bool> MakeBuiltIn => builtIn;
    public Func<TReq, bool> MakeCurated => curated;
}

public sealed partial class StubStore
{
    public Dictionary<Guid, AreaDto> Areas { get; } = new();
    public Dictionary<Guid, AirportDto> Airports { get; } = new();
    public Dictionary<Guid, WaypointDto> Waypoints { get; } = new();
    public Dictionary<Guid, RouteDto> Routes { get; } = new();
    public Dictionary<Guid, RegionDto> Regions { get; } = new();
    public Dictionary<Guid, ScenarioDto> Scenarios { get; } = new();
    public Dictionary<Guid, AircraftTypeDto> AircraftTypes { get; } = new();
    public Dictionary<Guid, AirlineDto> Airlines { get; } = new();
    public Dictionary<Guid, GroundLayoutDto> GroundLayouts { get; } = new();
    /// <summary>Item id → owning user id (any kind); absent means built-in.</summary>
    public Dictionary<Guid, Guid> Owners { get; } = new();
    /// <summary>Ids of published items (any kind).</summary>
    public HashSet<Guid> Published { get; } = new();
    /// <summary>Ids of curated items (any kind).</summary>
    public HashSet<Guid> Curated { get; } = new();

    private WorldKinds? kinds;
    public WorldKinds Kinds => kinds ??= new WorldKinds(this);

    partial void SeedAreas()
    {
        var area = Kinds.Areas.Seed(new UpsertAreaRequest("Amsterdam TMA", true));
        var eham = Kinds.Airports.Seed(new UpsertAirportRequest(area.Id, "EHAM", "AMS", "Amsterdam Schiphol", "Amsterdam",
            "Netherlands", 52.3086, 4.7639, -11, true,
            [new(null, "18R", 52.3628, 4.7117, 110.1, "36L", 52.3287, 4.7089, 111.95, 60, RunwaySurface.Asphalt, RunwayEdgeLighting.High, true)]));
        var wps = new[] { ("ARTIP", 52.5136, 5.5706), ("SUGOL", 52.5267, 3.9669), ("RIVER", 51.9125, 4.1333) }
            .Select(w => Kinds.Waypoints.Seed(new UpsertWaypointRequest(area.Id, null, w.Item1, w.Item2, w.Item3, WaypointFunction.Nav, true)))
            .ToList();
        var rwy = eham.Runways[0];
        Kinds.Routes.Seed(new UpsertRouteRequest(area.Id, "ARTIP 1A", RouteType.Arrival, rwy.Id, RunwayEnd.End1, true,
            [new(WaypointRole.Iaf, wps[0].Id, null, null, 10000, 250, LevelConstraintKind.AtOrAbove, null, LevelConstraintKind.AtOrBelow),
             new(WaypointRole.Runway, null, rwy.Id, RunwayEnd.End1)], AirportId: eham.Id));
        Kinds.AircraftTypes.Seed(new UpsertAircraftTypeRequest("A320", "Airbus A320", 290, 450, 280, 470, 2500, 2200, 3, 2.5, 2.5, 140, true));
        Kinds.Airlines.Seed(new UpsertAirlineRequest("KLM", "KLM Royal Dutch Airlines", "KLM", "Netherlands", true));
    }

    /// <summary>How many items of a kind the user owns, for the quota.</summary>
    public int CountOwned(ResourceKind kind, Guid ownerId)
    {
        lock (Gate)
        {
            return Kinds.IdsOf(kind).Count(id => Owners.TryGetValue(id, out var o) && o == ownerId);
        }
    }

    /// <summary>The tier limit for a kind (null: unlimited).</summary>
    public int? LimitOf(StubUser user, ResourceKind kind)
    {
        var tier = Tiers.FirstOrDefault(t => t.Id == user.TierId);
        return tier is not null && tier.Limits.ValueKind == JsonValueKind.Object &&
               tier.Limits.TryGetProperty(kind.ToString(), out var l) && l.ValueKind == JsonValueKind.Number ? l.GetInt32() : null;
    }

    public bool IsAdmin(StubUser user) => user.Roles.Contains(AdminRole);

    /// <summary>Built-in and curated items, the user's own, and (for admins) everything.</summary>
    public bool CanSee(StubUser user, Guid id) => !Owners.TryGetValue(id, out var o) || o == user.Id || Curated.Contains(id) || IsAdmin(user);

    public WorldStamp StampFor(Guid id, StubUser? viewer, string version)
    {
        var owned = Owners.TryGetValue(id, out var ownerId);
        var owner = owned ? Users.FirstOrDefault(u => u.Id == ownerId) : null;
        var canShare = viewer is not null && Tiers.FirstOrDefault(t => t.Id == viewer.TierId)?.CanShare == true;
        var mine = viewer is not null && owned && ownerId == viewer.Id;
        // A copy adopted from curated content stays locked: it is updated from the Library, not edited.
        var adopted = ClonedFrom.TryGetValue(id, out var from) && Curated.Contains(from.Source);
        return new WorldStamp(owned ? OwnershipType.User : OwnershipType.BuiltIn,
            Organizations.FirstOrDefault(o => o.Id == owner?.OrganizationId)?.Name, !owned,
            (mine || viewer is not null && IsAdmin(viewer)) && !adopted, mine && canShare, Published.Contains(id), version, Curated.Contains(id));
    }

    // Names of referenced items, as the server fills them in.
    public string AreaName(Guid id) => Areas.TryGetValue(id, out var a) ? a.Name : "";
    public string? AirportIcao(Guid? id) => id is { } i && Airports.TryGetValue(i, out var a) ? a.Icao : null;
    public (AirportDto Airport, RunwayDto Runway)? RunwayOf(Guid? id) =>
        Airports.Values.SelectMany(a => a.Runways.Select(r => (a, r))).Where(p => p.r.Id == id).Select(p => ((AirportDto, RunwayDto)?)p).FirstOrDefault();
    public string RunwayName(Guid? id, RunwayEnd? end) => RunwayOf(id) is not { } p ? ""
        : end switch { RunwayEnd.End1 => p.Runway.End1Designator, RunwayEnd.End2 => p.Runway.End2Designator, _ => p.Runway.End1Designator + "/" + p.Runway.End2Designator };
    public string RouteName(Guid? id) => id is { } i && Routes.TryGetValue(i, out var r) ? r.Name : "";
    public string? PointName(RegionPointType? type, Guid? id, RunwayEnd? end) => type switch
    {
        RegionPointType.Waypoint => id is { } w && Waypoints.TryGetValue(w, out var wp) ? wp.Name : null,
        RegionPointType.Airport => AirportIcao(id),
        RegionPointType.Runway => RunwayOf(id) is { } p ? p.Airport.Icao + " " + RunwayName(id, end) : null,
        _ => null,
    };

    /// <summary>DataAnnotations errors of a request and of the records in its lists, keyed like
    /// ASP.NET's model state ("Runways[0].End1Designator").</summary>
    public static Dictionary<string, string[]> Validate(object request)
    {
        var errors = new Dictionary<string, List<string>>();
        Collect(request, "", errors);
        return errors.ToDictionary(e => e.Key, e => e.Value.ToArray());
    }

    private static void Collect(object obj, string prefix, Dictionary<string, List<string>> errors)
    {
        var type = obj.GetType();
        var ctorParams = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).FirstOrDefault()?.GetParameters() ?? [];
        foreach (var prop in type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.GetIndexParameters().Length == 0))
        {
            var value = prop.GetValue(obj);
            var attrs = prop.GetCustomAttributes<ValidationAttribute>()
                .Concat(ctorParams.FirstOrDefault(p => p.Name == prop.Name)?.GetCustomAttributes<ValidationAttribute>() ?? []);
            foreach (var attr in attrs)
            {
                var result = attr.GetValidationResult(value, new ValidationContext(obj) { MemberName = prop.Name, DisplayName = prop.Name });
                if (result != ValidationResult.Success)
                {
                    (errors.TryGetValue(prefix + prop.Name, out var list) ? list : errors[prefix + prop.Name] = []).Add(result!.ErrorMessage!);
                }
            }
            if (value is IList items && prop.PropertyType.IsGenericType &&
                prop.PropertyType.GetGenericArguments()[0] is { IsClass: true } element && element != typeof(string) && element.Namespace?.StartsWith("AtcTrainer") == true)
            {
                for (var i = 0; i < items.Count; i++)
                {
                    if (items[i] is { } item)
                    {
                        Collect(item, $"{prefix}{prop.Name}[{i}].", errors);
                    }
                }
            }
        }
    }

    /// <summary>Stand-in for the game server's apt.dat importer: each pavement block (row 110 and
    /// its 111–116 node rows) becomes one polygon; the first closed ring is the outline, later rings
    /// are holes.</summary>
    public static List<GroundShape> ParseAptDatPavements(string text)
    {
        var shapes = new List<GroundShape>();
        List<List<GroundVertex>>? rings = null;
        var ring = new List<GroundVertex>();
        string name = "";
        GroundSurface surface = GroundSurface.Other;
        void Close()
        {
            if (rings is null) return;
            if (ring.Count > 0) rings.Add(ring);
            if (rings.Count > 0 && rings[0].Count >= 3)
            {
                var color = surface switch { GroundSurface.Asphalt => "#4a4a4a", GroundSurface.Concrete => "#8c8c8c", GroundSurface.Grass => "#4f7f3a", _ => "#6b6b6b" };
                shapes.Add(new GroundShape(GroundShapeKind.Pavement, name.Length > 0 ? name : $"Pavement {shapes.Count + 1}", "", color, null,
                    rings[0], Holes: rings.Count > 1 ? rings.Skip(1).ToList() : null, Surface: surface, Origin: GroundShapeOrigin.Imported));
            }
            rings = null;
            ring = [];
        }
        foreach (var line in text.Split('\n'))
        {
            var f = line.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries);
            if (f.Length == 0) continue;
            if (f[0] == "110")
            {
                Close();
                rings = [];
                surface = f.Length > 1 ? f[1] switch { "1" => GroundSurface.Asphalt, "2" => GroundSurface.Concrete, "3" => GroundSurface.Grass, _ => GroundSurface.Other } : GroundSurface.Other;
                name = f.Length > 4 ? string.Join(' ', f.Skip(4)) : "";
            }
            else if (rings is not null && f[0] is "111" or "112" or "113" or "114" or "115" or "116" && f.Length >= 3 &&
                     double.TryParse(f[1], System.Globalization.CultureInfo.InvariantCulture, out var lat) &&
                     double.TryParse(f[2], System.Globalization.CultureInfo.InvariantCulture, out var lon))
            {
                // Only each node row's latitude and longitude are read. In apt.dat, 112, 114 and
                // 116 rows also carry bezier control-point columns; this stub ignores them, so
                // curved pavement edges come out as straight segments between the nodes.
                ring.Add(new GroundVertex(lat, lon));
                // In apt.dat, 115 and 116 end an open line rather than a closed loop. This stub
                // treats them like 113 and 114, so any node string they end is stored as a ring.
                if (f[0] is "113" or "114" or "115" or "116")
                {
                    rings.Add(ring);
                    ring = [];
                }
            }
            else if (rings is not null)
            {
                Close();
            }
        }
        Close();
        return shapes;
    }

    /// <summary>The "1 …" airport header row's ICAO and name, for the layout's attribution.</summary>
    public static string AptDatAttribution(string text) =>
        text.Split('\n').Select(l => l.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries))
            .FirstOrDefault(f => f.Length >= 5 && f[0] is "1" or "16" or "17") is { } h ? "apt.dat: " + string.Join(' ', h.Skip(4)) : "apt.dat";

    /// <summary>Stand-in for the game server's scenario preview: lists the spawns the stored
    /// scenario's flows and scheduled events would make within its duration.</summary>
    public ScenarioPreviewResultDto PreviewOf(ScenarioDto s)
    {
        var end = s.DurationMinutes * 60;
        var prefixes = s.AirlineIcaoCodes.Count > 0 ? s.AirlineIcaoCodes : ["N"];
        var spawns = new List<PreviewSpawnDto>();
        var n = 0;
        foreach (var flow in s.SpawnFlows)
        {
            for (var i = 0; i < flow.MaxAircraft && i * flow.SpawnIntervalSeconds < end; i++)
            {
                spawns.Add(new(i * flow.SpawnIntervalSeconds, $"{prefixes[n % prefixes.Count]}{100 + n++}", flow.Name, flow.FlowType.ToString(),
                    flow.RouteName, flow.ContinuationRouteName ?? flow.RouteName));
            }
        }
        foreach (var e in s.ScheduledEvents.Where(e => e.TriggerTimeSeconds < end))
        {
            spawns.Add(new(e.TriggerTimeSeconds, e.CallsignOverride is { Length: > 0 } c ? c : $"{prefixes[n % prefixes.Count]}{100 + n++}",
                null, e.RouteType.ToString(), e.RouteName, e.ContinuationRouteName ?? e.RouteName));
        }
        var suppressed = s.ScheduledEvents.Where(e => e.TriggerTimeSeconds >= end)
            .Select(e => new PreviewSuppressedSpawnDto(e.TriggerTimeSeconds, e.RouteName, "After the scenario ends.")).ToList();
        return new(spawns.OrderBy(x => x.SimTimeSec).ToList(), suppressed, []);
    }
}

/// <summary>Every world-editor kind with its builder.</summary>
public sealed class WorldKinds(StubStore s)
{
    public WorldKind<AreaDto, UpsertAreaRequest> Areas { get; } = new(ResourceKind.Area, "areas", "area", s.Areas, a => a.Name,
        (r, id, _) => new AreaDto(id, r.Name.Trim(), default, null, false, false, r.MakeCurated, false),
        (d, m) => d with { OwnershipType = m.Ownership, OwnerOrganizationName = m.OrgName, IsBuiltIn = m.IsBuiltIn, IsCurated = m.IsCurated, CanEdit = m.CanEdit, Version = m.Version },
        r => r.MakeBuiltIn, r => r.MakeCurated);

    public WorldKind<AirportDto, UpsertAirportRequest> Airports { get; } = new(ResourceKind.Airport, "airports", "airport", s.Airports,
        a => $"{a.Icao} {a.Iata} {a.Name} {a.City}",
        (r, id, old) => new AirportDto(id, r.AreaId, s.AreaName(r.AreaId), r.Icao.Trim().ToUpperInvariant(), r.Iata, r.Name.Trim(), r.City, r.Country,
            r.Latitude, r.Longitude, r.ElevationFt, default, null, false, false, false, false,
            r.Runways.Select(w => new RunwayDto(w.Id ?? Guid.NewGuid(), w.End1Designator, w.End1ThresholdLat, w.End1ThresholdLon, w.End1IlsFrequencyMhz,
                w.End2Designator!, w.End2ThresholdLat, w.End2ThresholdLon, w.End2IlsFrequencyMhz, w.WidthM, w.Surface, w.EdgeLighting,
                w.HasCenterlineLighting)).ToList(), r.MakeCurated, false),
        (d, m) => d with { OwnershipType = m.Ownership, OwnerOrganizationName = m.OrgName, IsBuiltIn = m.IsBuiltIn, IsCurated = m.IsCurated, CanEdit = m.CanEdit,
            CanPublish = m.CanPublish, IsPublished = m.IsPublished, Version = m.Version },
        r => r.MakeBuiltIn, r => r.MakeCurated);

    public WorldKind<WaypointDto, UpsertWaypointRequest> Waypoints { get; } = new(ResourceKind.Waypoint, "waypoints", "waypoint", s.Waypoints,
        w => $"{w.Name} {w.AirportIcao} {string.Join(' ', w.AdditionalTelephonyAliases)}",
        (r, id, _) => new WaypointDto(id, r.AreaId, s.AreaName(r.AreaId), r.AirportId, s.AirportIcao(r.AirportId), r.Name.Trim().ToUpperInvariant(),
            r.Latitude, r.Longitude, r.Function, default, null, false, false, r.MakeCurated, false, r.AdditionalTelephonyAliases ?? []),
        (d, m) => d with { OwnershipType = m.Ownership, OwnerOrganizationName = m.OrgName, IsBuiltIn = m.IsBuiltIn, IsCurated = m.IsCurated, CanEdit = m.CanEdit, Version = m.Version },
        r => r.MakeBuiltIn, r => r.MakeCurated);

    public WorldKind<RouteDto, UpsertRouteRequest> Routes { get; } = new(ResourceKind.Route, "routes", "route", s.Routes,
        r => $"{r.Name} {r.RunwayName} {r.AirportIcao}",
        (r, id, _) => new RouteDto(id, r.AreaId, s.AreaName(r.AreaId), r.Name.Trim(), r.RouteType, r.RunwayId, r.RunwayEnd,
            s.RunwayName(r.RunwayId, r.RunwayEnd), default, null, false, false, false, false,
            r.Legs.Select((l, i) => new RouteLegDto(i + 1, l.Role, l.WaypointId, s.PointName(RegionPointType.Waypoint, l.WaypointId, null), l.RunwayId,
                l.RunwayEnd, l.RunwayId is null ? null : s.RunwayName(l.RunwayId, l.RunwayEnd), l.AltitudeConstraintFt, l.SpeedConstraintKt,
                l.AltitudeConstraintKind, l.AltitudeConstraintMaxFt, l.SpeedConstraintKind, l.SpeedConstraintMaxKt)).ToList(),
            r.MakeCurated, false, r.GoAroundRouteId, r.GoAroundRouteId is null ? null : s.RouteName(r.GoAroundRouteId),
            r.AirportId ?? s.RunwayOf(r.RunwayId)?.Airport.Id, s.AirportIcao(r.AirportId) ?? s.RunwayOf(r.RunwayId)?.Airport.Icao),
        (d, m) => d with { OwnershipType = m.Ownership, OwnerOrganizationName = m.OrgName, IsBuiltIn = m.IsBuiltIn, IsCurated = m.IsCurated, CanEdit = m.CanEdit,
            CanPublish = m.CanPublish, IsPublished = m.IsPublished, Version = m.Version },
        r => r.MakeBuiltIn, r => r.MakeCurated);

    public WorldKind<RegionDto, UpsertRegionRequest> Regions { get; } = new(ResourceKind.Region, "regions", "region", s.Regions,
        r => $"{r.Name} {r.TelephonyName}",
        (r, id, _) => new RegionDto(id, r.AreaId, s.AreaName(r.AreaId), r.Name.Trim(), r.Shape, r.CenterPointType, r.CenterPointId,
            r.CenterPointRunwayEnd, s.PointName(r.CenterPointType, r.CenterPointId, r.CenterPointRunwayEnd), r.RadiusMeters, r.ColorHex,
            r.FillOpacityPercent, r.OwnerPosition, r.TelephonyName ?? "", r.StartAltitudeFt, r.StopAltitudeFt, r.FrequencyMhz, default, null!,
            false, false, false, false,
            r.Points.Select((p, i) => new RegionPointDto(i + 1, p.Type, p.Id, p.RunwayEnd, s.PointName(p.Type, p.Id, p.RunwayEnd))).ToList(),
            r.MakeCurated, false, r.LineWidth, r.LineStyle),
        (d, m) => d with { OwnershipType = m.Ownership, OwnerOrganizationName = m.OrgName!, IsBuiltIn = m.IsBuiltIn, IsCurated = m.IsCurated, CanEdit = m.CanEdit,
            CanPublish = m.CanPublish, IsPublished = m.IsPublished, Version = m.Version },
        r => r.MakeBuiltIn, r => r.MakeCurated);

    public WorldKind<ScenarioDto, UpsertScenarioRequest> Scenarios { get; } = new(ResourceKind.Scenario, "scenarios", "scenario", s.Scenarios,
        c => $"{c.Name} {c.AreaName}",
        (r, id, _) => new ScenarioDto(id, r.AreaId, s.AreaName(r.AreaId), r.Name.Trim(), r.DurationMinutes, r.Seed, default, null, false, false,
            false, false, r.AircraftTypeIds, r.AircraftTypeIds.Select(t => s.AircraftTypes.TryGetValue(t, out var a) ? a.Code : "").ToList(),
            r.RegionIds, r.RegionIds.Select(g => s.Regions.TryGetValue(g, out var a) ? a.Name : "").ToList(),
            r.AirlineIds, r.AirlineIds.Select(g => s.Airlines.TryGetValue(g, out var a) ? a.IcaoCode : "").ToList(),
            r.SpawnFlows.Select(f => new SpawnFlowDto(Guid.NewGuid(), f.RouteId, s.RouteName(f.RouteId), f.Name, f.FlowType, f.SpawnIntervalSeconds,
                f.MaxAircraft, f.Priority, f.ContinuationRouteId, f.ContinuationRouteId is null ? null : s.RouteName(f.ContinuationRouteId))).ToList(),
            (r.ScheduledEvents ?? []).Select(e => new ScheduledEventDto(Guid.NewGuid(), e.TriggerTimeSeconds, e.RouteId, s.RouteName(e.RouteId),
                s.Routes.TryGetValue(e.RouteId, out var rt) ? rt.RouteType : default, e.AircraftTypeId,
                s.AircraftTypes.TryGetValue(e.AircraftTypeId, out var at) ? at.Code : "", e.CallsignOverride ?? "", e.ContinuationRouteId,
                e.ContinuationRouteId is null ? null! : s.RouteName(e.ContinuationRouteId))).ToList(),
            r.MakeCurated, false),
        (d, m) => d with { OwnershipType = m.Ownership, OwnerOrganizationName = m.OrgName, IsBuiltIn = m.IsBuiltIn, IsCurated = m.IsCurated, CanEdit = m.CanEdit,
            CanPublish = m.CanPublish, IsPublished = m.IsPublished, Version = m.Version },
        r => r.MakeBuiltIn, r => r.MakeCurated);

    public WorldKind<AircraftTypeDto, UpsertAircraftTypeRequest> AircraftTypes { get; } = new(ResourceKind.AircraftType, "aircraft-types",
        "aircraft type", s.AircraftTypes, a => $"{a.Code} {a.Name}",
        (r, id, _) => new AircraftTypeDto(id, r.Code.Trim().ToUpperInvariant(), r.Name.Trim(), r.ClimbSpeedKt, r.CruiseSpeedKt, r.DescentSpeedKt,
            r.MaxSpeedKt, r.ClimbRateFpm, r.DescentRateFpm, r.TurnRateDegPerSec, r.AccelerationKtPerSec, r.DecelerationKtPerSec,
            r.RotationSpeedKt, false, false, default, null, false, false, r.MakeCurated, false),
        (d, m) => d with { OwnershipType = m.Ownership, OwnerOrganizationName = m.OrgName, IsBuiltIn = m.IsBuiltIn, IsCurated = m.IsCurated, CanEdit = m.CanEdit,
            CanPublish = m.CanPublish, IsPublished = m.IsPublished, Version = m.Version },
        r => r.MakeBuiltIn, r => r.MakeCurated);

    public WorldKind<AirlineDto, UpsertAirlineRequest> Airlines { get; } = new(ResourceKind.Airline, "airlines", "airline", s.Airlines,
        a => $"{a.IcaoCode} {a.AirlineName} {a.TelephonyName} {a.Country}",
        (r, id, _) => new AirlineDto(id, r.IcaoCode.Trim().ToUpperInvariant(), r.AirlineName.Trim(), r.TelephonyName.Trim(), r.Country.Trim(),
            false, false, default, null, false, false, r.MakeCurated, false, r.AdditionalTelephonyAliases ?? [], r.Category),
        (d, m) => d with { OwnershipType = m.Ownership, OwnerOrganizationName = m.OrgName, IsBuiltIn = m.IsBuiltIn, IsCurated = m.IsCurated, CanEdit = m.CanEdit,
            CanPublish = m.CanPublish, IsPublished = m.IsPublished, Version = m.Version },
        r => r.MakeBuiltIn, r => r.MakeCurated);

    public WorldKind<GroundLayoutDto, UpsertGroundLayoutRequest> GroundLayouts { get; } = new(ResourceKind.GroundLayout, "ground-layouts",
        "ground layout", s.GroundLayouts, g => $"{g.Name} {g.AirportIcao}",
        (r, id, old) => new GroundLayoutDto(id, r.AirportId, s.AirportIcao(r.AirportId) ?? "", r.Name.Trim(), r.Shapes,
            old?.SourceAttribution ?? "", old?.SourceKind ?? GroundLayoutSource.HandDrawn, default, null, false, false, false, false,
            r.MakeCurated, false),
        (d, m) => d with { OwnershipType = m.Ownership, OwnerOrganizationName = m.OrgName, IsBuiltIn = m.IsBuiltIn, IsCurated = m.IsCurated, CanEdit = m.CanEdit,
            CanPublish = m.CanPublish, IsPublished = m.IsPublished, Version = m.Version },
        r => r.MakeBuiltIn, r => r.MakeCurated);

    /// <summary>Ids of every stored item of a kind.</summary>
    public IEnumerable<Guid> IdsOf(ResourceKind kind) => kind switch
    {
        ResourceKind.Area => s.Areas.Keys, ResourceKind.Airport => s.Airports.Keys, ResourceKind.Waypoint => s.Waypoints.Keys,
        ResourceKind.Route => s.Routes.Keys, ResourceKind.Region => s.Regions.Keys, ResourceKind.Scenario => s.Scenarios.Keys,
        ResourceKind.AircraftType => s.AircraftTypes.Keys, ResourceKind.Airline => s.Airlines.Keys, _ => s.GroundLayouts.Keys,
    };
}

public static class WorldKindExtensions
{
    /// <summary>Adds a built-in item, as the seed does.</summary>
    public static TDto Seed<TDto, TReq>(this WorldKind<TDto, TReq> kind, TReq request) where TDto : class, IVersioned
    {
        var id = Guid.NewGuid();
        var dto = kind.Stamp(kind.Build(request, id, null), new WorldStamp(OwnershipType.BuiltIn, null, true, false, false, false, "1"));
        kind.Items[id] = dto;
        return dto;
    }
}
