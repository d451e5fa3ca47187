// Stand-in server: the world-editor collection routes (api/areas, api/airports, api/waypoints,
// api/routes, api/regions, api/scenarios, api/aircraft-types, api/airlines, api/ground-layouts) over
// the in-memory store of WorldEditorStore.cs. Not the product's server; the apt.dat import and the
// scenario preview are plain stand-ins for the game server's engines.
using System.Security.Claims;
using AtcTrainer.Contracts;
using AtcTrainer.Contracts.Enums;
using AtcTrainer.Contracts.Ground;

namespace AtcTrainer.Stubs;

public static class WorldEditorRoutes
{
    public static void MapWorldEditor(this WebApplication app, RouteGroupBuilder api, RouteGroupBuilder open)
    {
        var kinds = app.Services.GetRequiredService<StubStore>().Kinds;
        MapKind(api, kinds.Areas);
        MapKind(api, kinds.Airports);
        MapKind(api, kinds.Waypoints);
        MapKind(api, kinds.Routes);
        MapKind(api, kinds.Regions);
        MapKind(api, kinds.Scenarios);
        MapKind(api, kinds.AircraftTypes);
        MapKind(api, kinds.Airlines);
        MapKind(api, kinds.GroundLayouts, g => new GroundLayoutSummaryDto(g.Id, g.AirportId, g.AirportIcao, g.Name, g.Shapes.Count,
            g.SourceAttribution, g.SourceKind, g.OwnershipType, g.OwnerOrganizationName, g.IsBuiltIn, g.CanEdit, g.IsPublished, g.CanPublish,
            g.IsCurated, g.IsCuratedClone, g.Version));

        api.MapPost("scenarios/{id:guid}/preview", (Guid id, ClaimsPrincipal p, StubStore store) =>
        {
            lock (store.Gate)
            {
                var user = store.CurrentUser(p)!;
                return store.Scenarios.TryGetValue(id, out var s) && store.CanSee(user, id) ? Results.Ok(store.PreviewOf(s)) : Results.NotFound();
            }
        });

        api.MapPost("ground-layouts/import", (ImportGroundLayoutRequest r, ClaimsPrincipal p, StubStore store) =>
        {
            lock (store.Gate)
            {
                var user = store.CurrentUser(p)!;
                var k = store.Kinds.GroundLayouts;
                if (!store.Airports.TryGetValue(r.AirportId, out var airport) || !store.CanSee(user, r.AirportId))
                    return Results.NotFound();
                if (store.LimitOf(user, k.Kind) is { } limit && store.CountOwned(k.Kind, user.Id) >= limit)
                    return Results.StatusCode(403);
                var shapes = StubStore.ParseAptDatPavements(r.AptDatText ?? "");
                if (shapes.Count == 0)
                    return Results.ValidationProblem(new Dictionary<string, string[]> { ["AptDatText"] = ["No pavement blocks (row 110 with its 111–116 nodes) found in the apt.dat text."] });
                var id = Guid.NewGuid();
                var name = string.IsNullOrWhiteSpace(r.Name) ? $"{airport.Icao} ground (apt.dat)" : r.Name.Trim();
                var dto = k.Build(new UpsertGroundLayoutRequest(r.AirportId, name, shapes, false, r.MakeCurated), id, null) with
                {
                    SourceKind = GroundLayoutSource.AptDat, SourceAttribution = StubStore.AptDatAttribution(r.AptDatText ?? ""),
                };
                store.Owners[id] = user.Id;
                if (r.MakeCurated && store.IsAdmin(user))
                    store.Curated.Add(id);
                k.Items[id] = k.Stamp(dto, store.StampFor(id, user, "1"));
                return Results.Ok(k.Stamp(k.Items[id], store.StampFor(id, user, "1")));
            }
        });

        api.MapPost("ground-layouts/{id:guid}/reimport", (Guid id, ReimportGroundLayoutRequest r, ClaimsPrincipal p, StubStore store) =>
        {
            lock (store.Gate)
            {
                var user = store.CurrentUser(p)!;
                var k = store.Kinds.GroundLayouts;
                if (!k.Items.TryGetValue(id, out var old) || !store.CanSee(user, id))
                    return Results.NotFound();
                if (!store.StampFor(id, user, "").CanEdit)
                    return Results.StatusCode(403);
                var shapes = StubStore.ParseAptDatPavements(r.AptDatText ?? "");
                if (shapes.Count == 0)
                    return Results.ValidationProblem(new Dictionary<string, string[]> { ["AptDatText"] = ["No pavement blocks (row 110 with its 111–116 nodes) found in the apt.dat text."] });
                var kept = old.Shapes.Where(s => s.Kind is GroundShapeKind.HoldShort or GroundShapeKind.RunwayExit || s.Origin == GroundShapeOrigin.Authored).ToList();
                var version = store.NextVersion(old.Version);
                k.Items[id] = old with
                {
                    Shapes = [.. shapes, .. kept], SourceKind = GroundLayoutSource.AptDat,
                    SourceAttribution = StubStore.AptDatAttribution(r.AptDatText ?? ""), Version = version,
                };
                return Results.Ok(new ReimportGroundLayoutResult(k.Stamp(k.Items[id], store.StampFor(id, user, version)),
                    old.Shapes.Count - kept.Count, kept.Count));
            }
        });
    }

    private static void MapKind<TDto, TReq>(RouteGroupBuilder api, WorldKind<TDto, TReq> k, Func<TDto, object>? listItem = null)
        where TDto : class, IVersioned where TReq : class
    {
        var g = api.MapGroup(k.Route);
        TDto View(StubStore store, Guid id, StubUser user) => k.Stamp(k.Items[id], store.StampFor(id, user, k.Items[id].Version));
        // An edit or delete needs the item visible, editable by the user and at the version the client sent.
        // Its owner may still delete an adopted (locked) copy.
        IResult? Refusal(StubStore store, StubUser user, Guid id, HttpRequest req, bool delete = false) =>
            !k.Items.TryGetValue(id, out var old) || !store.CanSee(user, id) ? Results.NotFound()
            : !store.StampFor(id, user, "").CanEdit && !(delete && store.Owners.GetValueOrDefault(id) == user.Id) ? Results.StatusCode(403)
            : StubStore.Conflict(req, old.Version);

        g.MapGet("", (string? q, HttpContext ctx, ClaimsPrincipal p, StubStore store) =>
        {
            lock (store.Gate)
            {
                var user = store.CurrentUser(p)!;
                var items = k.Items.Keys.Where(id => store.CanSee(user, id)).Select(id => View(store, id, user))
                    .Where(d => string.IsNullOrWhiteSpace(q) || k.Text(d).Contains(q.Trim(), StringComparison.OrdinalIgnoreCase))
                    .OrderBy(d => k.Text(d), StringComparer.OrdinalIgnoreCase).ToList();
                ctx.Response.Headers["X-Total-Count"] = items.Count.ToString();
                return Results.Ok(listItem is null ? items.Cast<object>().ToList() : items.Select(listItem).ToList());
            }
        });

        g.MapGet("{id:guid}", (Guid id, ClaimsPrincipal p, StubStore store) =>
        {
            lock (store.Gate)
            {
                var user = store.CurrentUser(p)!;
                return k.Items.ContainsKey(id) && store.CanSee(user, id) ? Results.Ok(View(store, id, user)) : Results.NotFound();
            }
        });

        g.MapPost("", (TReq r, ClaimsPrincipal p, StubStore store) =>
        {
            lock (store.Gate)
            {
                var user = store.CurrentUser(p)!;
                if (StubStore.Validate(r) is { Count: > 0 } errors)
                    return Results.ValidationProblem(errors);
                var builtIn = k.MakeBuiltIn(r) && store.IsAdmin(user);
                if (!builtIn && store.LimitOf(user, k.Kind) is { } limit && store.CountOwned(k.Kind, user.Id) >= limit)
                    return Results.Problem(statusCode: 403, detail: $"You've reached your {k.Noun} quota for your current tier.");
                var id = Guid.NewGuid();
                if (!builtIn)
                    store.Owners[id] = user.Id;
                if (k.MakeCurated(r) && store.IsAdmin(user))
                    store.Curated.Add(id);
                k.Items[id] = k.Stamp(k.Build(r, id, null), store.StampFor(id, user, "1"));
                return Results.Created($"/api/{k.Route}/{id}", k.Items[id]);
            }
        });

        g.MapPut("{id:guid}", (Guid id, TReq r, HttpRequest req, ClaimsPrincipal p, StubStore store) =>
        {
            lock (store.Gate)
            {
                var user = store.CurrentUser(p)!;
                if (Refusal(store, user, id, req) is { } refusal)
                    return refusal;
                if (StubStore.Validate(r) is { Count: > 0 } errors)
                    return Results.ValidationProblem(errors);
                if (store.IsAdmin(user) && k.MakeCurated(r)) store.Curated.Add(id);
                else if (store.IsAdmin(user)) store.Curated.Remove(id);
                var old = k.Items[id];
                k.Items[id] = k.Stamp(k.Build(r, id, old), store.StampFor(id, user, store.NextVersion(old.Version)));
                return Results.Ok(k.Items[id]);
            }
        });

        g.MapDelete("{id:guid}", (Guid id, HttpRequest req, ClaimsPrincipal p, StubStore store) =>
        {
            lock (store.Gate)
            {
                var user = store.CurrentUser(p)!;
                if (Refusal(store, user, id, req, delete: true) is { } refusal)
                    return refusal;
                k.Items.Remove(id);
                store.Owners.Remove(id);
                store.Published.Remove(id);
                store.Curated.Remove(id);
                return Results.NoContent();
            }
        });

        foreach (var publish in new[] { true, false })
        {
            g.MapPost("{id:guid}/" + (publish ? "publish" : "unpublish"), (Guid id, ClaimsPrincipal p, StubStore store) =>
            {
                lock (store.Gate)
                {
                    var user = store.CurrentUser(p)!;
                    if (!k.Items.ContainsKey(id) || !store.CanSee(user, id))
                        return Results.NotFound();
                    if (!store.StampFor(id, user, "").CanPublish)
                        return Results.Problem(statusCode: 403, detail: "Your tier doesn't include Library sharing.");
                    if (publish) store.Published.Add(id); else store.Published.Remove(id);
                    k.Items[id] = View(store, id, user);
                    return Results.Ok(k.Items[id]);
                }
            });
        }
    }
}
