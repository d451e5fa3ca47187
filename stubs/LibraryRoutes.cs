// Stand-in server: the Library routes (api/library/{kind}[/curated], facets, preview, clone,
// update-from-curated) over the world-editor store of WorldEditorStore.cs. Not the product's
// server: every page, facet count, preview and clone is computed from what the store holds.
// Curated tab: items marked curated that are not themselves clones. Published tab: published items.
// Preview legs and points are numbered from 0, as the client's clone dialog reads them.
using System.Security.Claims;
using System.Text.Json;
using AtcTrainer.Contracts;
using AtcTrainer.Contracts.Enums;
using AtcTrainer.Contracts.Library;

namespace AtcTrainer.Stubs;

/// <summary>What the library says about one item to one viewer.</summary>
public readonly record struct LibraryInfo(string Publisher, bool Owned, int Clones, bool Update);

public sealed partial class StubStore
{
    /// <summary>Clone id → the library item it was cloned from and that item's version then.</summary>
    public Dictionary<Guid, (Guid Source, string Version)> ClonedFrom { get; } = new();
}

public static class LibraryRoutes
{
    public static void MapLibrary(this WebApplication app, RouteGroupBuilder api, RouteGroupBuilder open)
    {
        var k = app.Services.GetRequiredService<StubStore>().Kinds;
        Map(api, k.Airports, a => a.Id, a => a.IsCurated, a => $"{a.Icao} {a.Iata} {a.Name} {a.City}",
            (a, i) => new LibraryAirportDto(a.Id, a.Icao, a.Iata, a.Name, a.City, a.Country, a.AreaId, a.AreaName, a.Runways.Count,
                i.Publisher, i.Owned, i.Clones, null, i.Update),
            a => new() { ["country"] = a.Country, ["area"] = a.AreaName },
            (s, a) => new LibraryAirportPreviewDto(a.Id, a.Icao, a.Name, a.Latitude, a.Longitude, a.Runways),
            "areaId", a => a.AreaId,
            (s, a, id, to, fromCurated) => s.Areas.ContainsKey(to!.Value)
                ? a with { Id = id, AreaId = to.Value, AreaName = s.AreaName(to.Value), IsCurated = false, IsCuratedClone = fromCurated } : null);
        Map(api, k.Routes, r => r.Id, r => r.IsCurated, r => $"{r.Name} {r.AirportIcao}",
            (r, i) => new LibraryRouteDto(r.Id, r.Name, r.RouteType, r.Legs.Count, r.AreaName, r.AirportId, r.AirportIcao, i.Publisher,
                i.Owned, i.Clones, null, i.Update),
            r => new() { ["type"] = r.RouteType.ToString(), ["sourceArea"] = r.AreaName, ["airport"] = r.AirportIcao },
            (s, r) => new LibraryRoutePreviewDto(r.Id, r.Name, r.RouteType, r.Legs.OrderBy(l => l.Sequence).Select((l, i) =>
            {
                var at = l.WaypointId is not null ? s.PositionOf(RegionPointType.Waypoint, l.WaypointId, null) : s.PositionOf(RegionPointType.Runway, l.RunwayId, l.RunwayEnd);
                return new LibraryRouteLegPreviewDto(i, l.Role, l.WaypointName ?? l.RunwayName ?? "", at?.Lat, at?.Lon, l.AltitudeConstraintFt,
                    l.SpeedConstraintKt, l.AltitudeConstraintKind, l.AltitudeConstraintMaxFt, l.SpeedConstraintKind, l.SpeedConstraintMaxKt);
            }).ToList()),
            "areaId", r => r.AreaId,
            (s, r, id, to, fromCurated) => s.Areas.ContainsKey(to!.Value)
                ? r with { Id = id, AreaId = to.Value, AreaName = s.AreaName(to.Value), IsCurated = false, IsCuratedClone = fromCurated } : null);
        Map(api, k.Regions, r => r.Id, r => r.IsCurated, r => r.Name,
            (r, i) => new LibraryRegionDto(r.Id, r.Name, r.Shape, r.AreaName, i.Publisher, i.Owned, i.Clones, null, i.Update),
            r => new() { ["shape"] = r.Shape.ToString(), ["sourceArea"] = r.AreaName },
            (s, r) =>
            {
                var center = s.PositionOf(r.CenterPointType, r.CenterPointId, r.CenterPointRunwayEnd);
                return new LibraryRegionPreviewDto(r.Id, r.Name, r.Shape, r.ColorHex, r.FillOpacityPercent, r.LineWidth, r.LineStyle,
                    center?.Lat, center?.Lon, r.RadiusMeters is { } m ? m / 1852.0 : null,
                    r.Points.OrderBy(p => p.Sequence).Select((p, i) => (i, p, at: s.PositionOf(p.Type, p.Id, p.RunwayEnd)))
                        .Select(x => new LibraryRegionPointPreviewDto(x.i, x.p.Name ?? "", x.at?.Lat, x.at?.Lon)).ToList());
            },
            "areaId", r => r.AreaId,
            (s, r, id, to, fromCurated) => s.Areas.ContainsKey(to!.Value)
                ? r with { Id = id, AreaId = to.Value, AreaName = s.AreaName(to.Value), IsCurated = false, IsCuratedClone = fromCurated } : null);
        Map(api, k.Scenarios, c => c.Id, c => c.IsCurated, c => c.Name,
            (c, i) => new LibraryScenarioDto(c.Id, c.Name, c.DurationMinutes, c.AreaName, i.Publisher, i.Owned, i.Clones, null, i.Update),
            c => new() { ["sourceArea"] = c.AreaName },
            null,
            "areaId", c => c.AreaId,
            (s, c, id, to, fromCurated) => s.Areas.ContainsKey(to!.Value)
                ? c with { Id = id, AreaId = to.Value, AreaName = s.AreaName(to.Value), IsCurated = false, IsCuratedClone = fromCurated } : null);
        Map(api, k.AircraftTypes, t => t.Id, t => t.IsCurated, t => $"{t.Code} {t.Name}",
            (t, i) => new LibraryAircraftTypeDto(t.Id, t.Code, t.Name, i.Publisher, i.Owned, i.Clones, null, i.Update),
            t => new(), null, null, _ => null,
            (s, t, id, _, fromCurated) => t with { Id = id, IsCurated = false, IsCuratedClone = fromCurated });
        Map(api, k.Airlines, a => a.Id, a => a.IsCurated, a => $"{a.IcaoCode} {a.AirlineName}",
            (a, i) => new LibraryAirlineDto(a.Id, a.IcaoCode, a.AirlineName, i.Publisher, i.Owned, i.Clones, null, i.Update),
            a => new(), null, null, _ => null,
            (s, a, id, _, fromCurated) => a with { Id = id, IsCurated = false, IsCuratedClone = fromCurated });
        Map(api, k.GroundLayouts, g => g.Id, g => g.IsCurated, g => $"{g.Name} {g.AirportIcao}",
            (g, i) => new LibraryGroundLayoutDto(g.Id, g.Name, g.AirportIcao, g.Shapes.Count, g.SourceKind, g.SourceAttribution, i.Publisher,
                i.Owned, i.Clones, null, i.Update),
            g => new() { ["airport"] = g.AirportIcao, ["origin"] = g.SourceKind.ToString() },
            null,
            "airportId", g => g.AirportId,
            (s, g, id, to, fromCurated) => s.Airports.ContainsKey(to!.Value)
                ? g with { Id = id, AirportId = to.Value, AirportIcao = s.AirportIcao(to.Value) ?? "", IsCurated = false, IsCuratedClone = fromCurated } : null);
    }

    /// <param name="facets">The item's value for each facet the client filters this kind by.</param>
    /// <param name="targetField">The clone request's field naming where the copy lands (null: none).</param>
    /// <param name="targetOf">Where an item lives (its area or airport), kept when a clone is updated.</param>
    /// <param name="copy">The item copied under a new id into a target; null when the target is unknown.</param>
    private static void Map<TDto, TReq, TLib>(RouteGroupBuilder api, WorldKind<TDto, TReq> k, Func<TDto, Guid> idOf, Func<TDto, bool> curated,
        Func<TDto, string> text, Func<TDto, LibraryInfo, TLib> row, Func<TDto, Dictionary<string, string?>> facets,
        Func<StubStore, TDto, object>? preview, string? targetField, Func<TDto, Guid?> targetOf,
        Func<StubStore, TDto, Guid, Guid?, bool, TDto?> copy) where TDto : class, IVersioned
    {
        var g = api.MapGroup("library/" + k.Route);

        // The tab's items: curated (not clones) or published.
        IEnumerable<TDto> Tab(StubStore s, bool curatedTab) => k.Items.Values
            .Where(d => curatedTab ? curated(d) && !s.ClonedFrom.ContainsKey(idOf(d)) : s.Published.Contains(idOf(d)));

        LibraryInfo Info(StubStore s, TDto d, StubUser user)
        {
            var id = idOf(d);
            var ownerName = s.Owners.TryGetValue(id, out var o) ? s.Users.FirstOrDefault(u => u.Id == o)?.DisplayName : null;
            var clones = s.ClonedFrom.Where(c => c.Value.Source == id).ToList();
            var mine = clones.Where(c => s.Owners.TryGetValue(c.Key, out var co) && co == user.Id && k.Items.ContainsKey(c.Key)).ToList();
            return new LibraryInfo(ownerName ?? "ATC-Trainer", o == user.Id || mine.Count > 0, clones.Count, mine.Any(c => c.Value.Version != d.Version));
        }

        // Every facet of an item, with the publisher and the viewer's status.
        Dictionary<string, string?> AllFacets(StubStore s, TDto d, StubUser user)
        {
            var info = Info(s, d, user);
            var f = facets(d);
            f["publisher"] = info.Publisher;
            f["status"] = info.Update ? "update" : info.Owned ? "owned" : "available";
            return f;
        }

        IResult Page(bool curatedTab, HttpContext ctx, ClaimsPrincipal p, StubStore s)
        {
            var query = ctx.Request.Query;
            lock (s.Gate)
            {
                var user = s.CurrentUser(p)!;
                var q = query["q"].ToString().Trim();
                var rows = Tab(s, curatedTab)
                    .Where(d => q.Length == 0 || text(d).Contains(q, StringComparison.OrdinalIgnoreCase))
                    .Where(d => AllFacets(s, d, user).All(f => query[f.Key].Count == 0 ||
                        query[f.Key].Any(v => string.Equals(v, f.Value, StringComparison.OrdinalIgnoreCase))))
                    .OrderBy(text, StringComparer.OrdinalIgnoreCase).ToList();
                var page = int.TryParse(query["page"], out var pg) && pg > 0 ? pg : 1;
                var size = int.TryParse(query["pageSize"], out var ps) && ps > 0 ? ps : 25;
                return Results.Ok(new LibraryPage<TLib>(
                    rows.Skip((page - 1) * size).Take(size).Select(d => row(d, Info(s, d, user))).ToList(), rows.Count));
            }
        }

        g.MapGet("", (HttpContext ctx, ClaimsPrincipal p, StubStore s) => Page(false, ctx, p, s));
        g.MapGet("curated", (HttpContext ctx, ClaimsPrincipal p, StubStore s) => Page(true, ctx, p, s));

        g.MapGet("facets", (string? tab, ClaimsPrincipal p, StubStore s) =>
        {
            lock (s.Gate)
            {
                var user = s.CurrentUser(p)!;
                var values = Tab(s, tab == "curated").SelectMany(d => AllFacets(s, d, user)).Where(f => !string.IsNullOrWhiteSpace(f.Value));
                return Results.Ok(new LibraryFacetsDto(values.GroupBy(f => f.Key).ToDictionary(f => f.Key, f => f
                    .GroupBy(v => v.Value!, StringComparer.OrdinalIgnoreCase).OrderBy(v => v.Key, StringComparer.OrdinalIgnoreCase)
                    .Select(v => new LibraryFacetValueDto(v.Key, v.Count())).ToList())));
            }
        });

        if (preview is not null)
        {
            g.MapGet("{id:guid}/preview", (Guid id, StubStore s) =>
            {
                lock (s.Gate)
                {
                    return k.Items.TryGetValue(id, out var d) && (Tab(s, true).Contains(d) || Tab(s, false).Contains(d))
                        ? Results.Ok(preview(s, d)) : Results.NotFound();
                }
            });
        }

        g.MapPost("{id:guid}/clone", async (Guid id, HttpRequest req, ClaimsPrincipal p, StubStore s) =>
        {
            Guid? target = null;
            if (targetField is not null)
            {
                var body = req.ContentLength > 0 ? await req.ReadFromJsonAsync<JsonElement>() : default;
                target = body.ValueKind == JsonValueKind.Object && body.EnumerateObject()
                    .FirstOrDefault(f => f.Name.Equals(targetField, StringComparison.OrdinalIgnoreCase)).Value is { ValueKind: JsonValueKind.String } v &&
                    Guid.TryParse(v.GetString(), out var t) ? t : null;
                if (target is null)
                    return Results.ValidationProblem(new Dictionary<string, string[]> { [targetField] = ["Choose where the copy goes."] });
            }
            lock (s.Gate)
            {
                var user = s.CurrentUser(p)!;
                if (!k.Items.TryGetValue(id, out var src) || !(Tab(s, true).Contains(src) || Tab(s, false).Contains(src)))
                    return Results.NotFound();
                if (s.LimitOf(user, k.Kind) is { } limit && s.CountOwned(k.Kind, user.Id) >= limit)
                    return Results.Problem(statusCode: 403, title: $"You've reached your {k.Noun} quota for your current tier.");
                var newId = Guid.NewGuid();
                if (copy(s, src, newId, target, curated(src)) is not { } dto)
                    return Results.ValidationProblem(new Dictionary<string, string[]> { [targetField!] = ["That target does not exist."] });
                s.Owners[newId] = user.Id;
                s.ClonedFrom[newId] = (id, src.Version);
                k.Items[newId] = k.Stamp(dto, s.StampFor(newId, user, "1"));
                return Results.Ok(k.Items[newId]);
            }
        });

        g.MapPost("{id:guid}/update-from-curated", (Guid id, ClaimsPrincipal p, StubStore s) =>
        {
            lock (s.Gate)
            {
                var user = s.CurrentUser(p)!;
                if (!k.Items.TryGetValue(id, out var src))
                    return Results.NotFound();
                var mine = s.ClonedFrom.Where(c => c.Value.Source == id && s.Owners.TryGetValue(c.Key, out var o) && o == user.Id &&
                    k.Items.ContainsKey(c.Key)).Select(c => c.Key).ToList();
                if (mine.Count == 0)
                    return Results.Problem(statusCode: 404, title: "You have no copy of this item to update.");
                foreach (var cloneId in mine)
                {
                    var old = k.Items[cloneId];
                    var version = s.NextVersion(old.Version);
                    if (copy(s, src, cloneId, targetOf(old), curated(src)) is { } dto)
                    {
                        k.Items[cloneId] = k.Stamp(dto, s.StampFor(cloneId, user, version));
                        s.ClonedFrom[cloneId] = (id, src.Version);
                    }
                }
                return Results.NoContent();
            }
        });
    }
}
