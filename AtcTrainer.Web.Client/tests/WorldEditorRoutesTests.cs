/*
 * Tests the world editor pages and models against the in-process stub server, plus the pure form
 * and lookup rules they depend on. Page tests render through bUnit contexts from
 * StubServer.ContextAsync, signed in as the seeded "admin" or "trainee", and create their data
 * through the program's own API clients before or while rendering. The rule tests call
 * ScenarioLookup, RouteRequirementsAnalyzer, RouteFormModel and KindLists directly, with no server
 * at all. As a class fixture, one StubServer is shared by every test here, so curated items
 * created by one test stay visible to the others; the library assertions therefore check for
 * inclusion or lower bounds rather than exact lists.
 */
using System.Net;
using System.Text;
using AtcTrainer.Contracts.AircraftTypes;
using AtcTrainer.Contracts.Airlines;
using AtcTrainer.Contracts.Enums;
using AtcTrainer.Contracts.Library;
using AtcTrainer.Contracts.Routes;
using AtcTrainer.Contracts.Scenarios;
using AtcTrainer.Web.Client.Pages.WorldEditor;
using AtcTrainer.Web.Client.Services;
using AtcTrainer.Web.Client.Services.Api;
using AtcTrainer.Web.Client.Shared;
using AtcTrainer.Web.Client.Shared.Editor;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;

namespace AtcTrainer.Web.Client.Tests;

/// <summary>World editor jobs J20–J24 (routes, aircraft types, airlines, scenarios, library) and the rules they rest on.</summary>
public class WorldEditorRoutesTests(StubServer server) : IClassFixture<StubServer>
{
    /// <summary>
    /// Upper bound for each WaitForAssertion. The pages render again as their API loads arrive, so
    /// assertions are retried until they hold or this time runs out.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

    /// <summary>
    /// Each call builds a new bUnit context with its own cookie-keeping HttpClient signed in as the
    /// named user. Callers dispose it with await using.
    /// </summary>
    private Task<BunitContext> ContextAsync(string user) => server.ContextAsync(user);

    [Fact]
    public async Task J20_Routes_page_lists_the_stored_route_with_its_legs()
    {
        await using var ctx = await ContextAsync("admin");
        var page = ctx.Render<Routes>();
        // The legs arrive after the first render, so the row list is polled until it shows the
        // stored route's "2 legs".
        page.WaitForAssertion(() => Assert.Contains("2 legs", page.Find(".row-list").TextContent), Wait);
    }

    [Fact]
    public async Task J21_Aircraft_type_created_on_the_page_is_listed()
    {
        await using var ctx = await ContextAsync("admin");
        var page = ctx.Render<AircraftTypes>();
        // Waiting for the seeded A320 first ensures the list has loaded before the form is opened.
        // Each following step goes through Ui.Act because a re-render can replace the button or
        // input it found.
        page.WaitForAssertion(() => Assert.Contains("A320", page.Markup), Wait);
        await Ui.Act(() => page.FindAll("button").First(b => b.TextContent == "New aircraft type").ClickAsync(new()));
        await Ui.Act(() => page.Find("input[placeholder='B738']").ChangeAsync(new() { Value = "B77W" }));
        await Ui.Act(() => page.Find("input[placeholder='Boeing 737-800']").ChangeAsync(new() { Value = "Boeing 777-300ER" }));
        // After the submit, the new type must show up in the refreshed row list, not merely in the
        // still-open form.
        await Ui.Act(() => page.Find("form").SubmitAsync());
        page.WaitForAssertion(() => Assert.Contains("Boeing 777-300ER", page.Find(".row-list").TextContent), Wait);
    }

    [Fact]
    public async Task J22_Airlines_page_refuses_an_empty_name_with_its_own_message()
    {
        await using var ctx = await ContextAsync("admin");
        var page = ctx.Render<Airlines>();
        page.WaitForAssertion(() => Assert.Contains("KLM Royal Dutch Airlines", page.Markup), Wait);
        await Ui.Act(() => page.FindAll("button").First(b => b.TextContent == "New airline").ClickAsync(new()));
        await Ui.Act(() => page.Find("input[placeholder='KLM']").ChangeAsync(new() { Value = "DLH" }));
        // Only the code is filled in, so the submit leaves the name empty.
        await Ui.Act(() => page.Find("form").SubmitAsync());
        // The expected message names the AirlineName field. The second check proves the refused
        // airline was never added to the list.
        page.WaitForAssertion(() => Assert.Contains("The AirlineName field is required.", page.Find(".validation-errors").TextContent), Wait);
        Assert.DoesNotContain("DLH", page.Find(".row-list").TextContent);
    }

    [Fact]
    public async Task J23_Scenario_preview_card_reports_the_scheduled_spawn()
    {
        await using var ctx = await ContextAsync("admin");
        var world = ctx.Services.GetRequiredService<IWorldEditorApi>();
        var route = (await world.GetRoutesAsync())!.First();
        var type = (await world.GetAircraftTypesAsync())!.First();
        // The scenario is created through the API with one scheduled event at 90. The preview must
        // show its callsign and "1:30", which is 90 seconds written as minutes and seconds.
        var created = await world.CreateAsync("api/scenarios", new UpsertScenarioRequest(route.AreaId, "Morning push", 30, null, false,
            [type.Id], [], [], [], [new UpsertScheduledEventRequest(90, route.Id, type.Id, "KLM123")]));
        created.EnsureSuccessStatusCode();
        var page = ctx.Render<Scenarios>();
        await Ui.Act(() => page.FindAll("button").First(b => b.TextContent == "Preview").ClickAsync(new()));
        page.WaitForAssertion(() =>
        {
            Assert.Contains("KLM123", page.Find(".scenario-preview-card").TextContent);
            Assert.Contains("1:30", page.Find(".scenario-preview-card").TextContent);
        }, Wait);
    }

    [Fact]
    public async Task J24_Library_shows_a_curated_airline_and_clones_it()
    {
        // The curated airline is created by the admin through a separate client. The bUnit context
        // below signs in as the trainee, who only sees it through the library.
        var admin = await server.ClientAsync("admin");
        (await new WorldEditorApi(admin).CreateAsync("api/airlines",
            new UpsertAirlineRequest("SAS", "Scandinavian Airlines", "scandinavian", "Sweden", false, MakeCurated: true))).EnsureSuccessStatusCode();
        await using var ctx = await ContextAsync("trainee");
        var page = ctx.Render<Library>();
        // The select's option values are LibraryKind names, so nameof gives the value that
        // switches the list to airlines.
        await Ui.Act(() => page.Find("select.library-kind-select").ChangeAsync(new() { Value = nameof(LibraryKind.Airlines) }));
        await Ui.Act(() => page.FindAll("tr").First(r => r.TextContent.Contains("Scandinavian Airlines"))
            .QuerySelectorAll("button").First(b => b.TextContent == "Preview").ClickAsync(new()));
        await Ui.Act(() => page.FindAll("button").First(b => b.TextContent == "Clone").ClickAsync(new()));
        // An "Owned" button after Clone shows the page knows the copy exists. The API read then
        // confirms the trainee owns a user-owned clone marked IsCuratedClone.
        page.WaitForAssertion(() => Assert.Contains("Owned", page.FindAll("button").Select(b => b.TextContent)), Wait);
        var mine = await ctx.Services.GetRequiredService<IWorldEditorApi>().GetAirlinesAsync();
        Assert.Contains(mine!, a => a.IcaoCode == "SAS" && a.IsCuratedClone && a.OwnershipType == OwnershipType.User);
    }

    [Theory]
    [InlineData(RouteType.Crossing, FlowType.MilitaryCrossing, FlowType.MilitaryCrossing)]
    [InlineData(RouteType.Crossing, FlowType.Arrival, FlowType.CivilCrossing)]
    [InlineData(RouteType.Departure, FlowType.MilitaryCrossing, FlowType.Departure)]
    public void A_spawn_flow_keeps_a_flow_type_its_route_offers_when_the_routes_are_resynced(RouteType type, FlowType chosen, FlowType kept)
    {
        // Only the route type matters to Resync here; the route has no legs. A military crossing
        // stays on a crossing route, an arrival on a crossing route becomes a civil crossing, and
        // a military crossing on a departure route becomes a departure.
        var route = new RouteDto(Guid.NewGuid(), Guid.Empty, "", "XING 1", type, null, null, "", OwnershipType.User, null, false, true, false, false, [], false, false);
        var form = new ScenarioFormModel { SpawnFlows = [new SpawnFlowFormModel { RouteId = route.Id.ToString(), FlowType = chosen }] };
        new ScenarioLookup([route], [], [], []).Resync(form);
        Assert.Equal(kept, form.SpawnFlows.Single().FlowType);
    }

    [Theory]
    [InlineData(RouteType.Arrival, new[] { WaypointRole.Enroute, WaypointRole.Exit }, true, "First leg isn't tagged Entry")]
    [InlineData(RouteType.Arrival, new[] { WaypointRole.Entry, WaypointRole.Iaf }, true, "did you mean to type this route Approach")]
    [InlineData(RouteType.Approach, new[] { WaypointRole.Iaf, WaypointRole.Faf, WaypointRole.Vector }, true, "Vector")]
    [InlineData(RouteType.Arrival, new[] { WaypointRole.Entry, WaypointRole.Enroute }, false, null)]
    public void Route_requirements_flag_misordered_or_mistyped_legs(RouteType type, WaypointRole[] roles, bool runway, string? anomaly)
    {
        // Anomalies are matched by substring: an arrival not starting at Entry, an arrival ending
        // at an IAF (hinting Approach), and an approach with a Vector leg are flagged. An Entry
        // then Enroute arrival yields none.
        var report = RouteRequirementsAnalyzer.Analyze(type, roles, runway);
        if (anomaly is null)
            Assert.Empty(report.Anomalies);
        else
            Assert.Contains(report.Anomalies, a => a.Contains(anomaly));
    }

    [Theory]
    [InlineData("^5000", LevelConstraintKind.AtOrAbove, 5000d, null)]
    [InlineData("B3000-5000", LevelConstraintKind.Between, 3000d, 5000d)]
    [InlineData("FL100", LevelConstraintKind.At, 10000d, null)]
    [InlineData("B5000-3000", null, null, null)]
    [InlineData("abc", null, null, null)]
    public void Route_leg_altitude_text_becomes_the_upsert_constraint_or_a_leg_error(string text, LevelConstraintKind? kind, double? value, double? max)
    {
        // With a single leg, an altitude error can only be keyed by index 0.
        var form = new RouteFormModel { Name = "ARTIP 1A", Legs = [new RouteLegFormModel { Role = WaypointRole.Entry, AltitudeText = text }] };
        var errors = form.ConstraintTextErrors();
        var leg = form.ToRequest().Legs.Single();
        // An error is expected exactly when no constraint is expected. For example, "FL100" gives
        // At 10000 ft with no error, while the reversed "B5000-3000" and "abc" give an error and
        // an empty constraint.
        Assert.Equal(kind is null, errors.ContainsKey(0));
        Assert.Equal((kind, value, max), (leg.AltitudeConstraintKind, leg.AltitudeConstraintFt, leg.AltitudeConstraintMaxFt));
    }

    [Theory]
    [InlineData("[{\"id\":\"3f2504e0-4f89-11d3-9a0c-0305e82c3301\",\"code\":\"A320\",\"name\":\"Airbus\",\"publishedByDisplayName\":\"Admin\"}]", null)]
    [InlineData("{\"items\":[{\"id\":\"3f2504e0-4f89-11d3-9a0c-0305e82c3301\",\"code\":\"A320\",\"name\":\"Airbus\",\"publishedByDisplayName\":\"Admin\"}],\"total\":7}", 7)]
    public async Task Kind_lists_read_a_flat_list_as_client_filtered_and_a_page_as_server_paged(string body, int? total)
    {
        // FixedBody answers every URL with the same body, so only the shape matters. A bare array
        // leaves ServerTotal(false) null, while an object with items and total 7 gives 7.
        // ServerTotal(true) is null for both.
        var lists = new KindLists<LibraryAircraftTypeDto>("aircraft-types", t => t.PublishedByDisplayName);
        await lists.LoadPageAsync(new LibraryApi(new HttpClient(new FixedBody(body)) { BaseAddress = new("http://stub/") }), false, "page=1", default);
        Assert.Equal("A320", Assert.Single(lists.Published!).Code);
        Assert.Equal(total, lists.ServerTotal(false));
        Assert.Null(lists.ServerTotal(true));
    }

    [Fact]
    public async Task Library_browse_pages_on_the_server_and_filters_by_its_facets()
    {
        // These curated types join whatever the shared server already holds, hence the lower bound
        // on the total below.
        var admin = new WorldEditorApi(await server.ClientAsync("admin"));
        foreach (var (code, name) in new[] { ("B744", "Boeing 747-400"), ("E190", "Embraer 190") })
            (await admin.CreateAsync("api/aircraft-types", new UpsertAircraftTypeRequest(code, name, 250, 450, 250, 480, 2000, 2000, 3,
                null, null, null, false, MakeCurated: true))).EnsureSuccessStatusCode();
        await using var ctx = await ContextAsync("trainee");
        var model = new LibraryBrowseModel(ctx.Services.GetRequiredService<ILibraryApi>(), ctx.Services.GetRequiredService<IWorldEditorApi>(),
            ctx.Services.GetRequiredService<PersistentComponentState>(), ctx.Services.GetRequiredService<IToastService>());
        await model.SwitchKindAsync(nameof(LibraryKind.AircraftTypes));
        // A page size of 1 forces server paging: one item is listed while the server total stays
        // at least 2.
        await model.OnPageSizeChangedAsync(1);
        Assert.True(model.ServerPaged);
        Assert.Single(model.FilteredAircraftTypes);
        Assert.True(model.BrowseView(default, default).ServerTotal >= 2);
        var publishers = model.ActiveFilterGroups.Single(g => g.Label == "Published by");
        // The publisher facet offers the pair ("Admin", "Admin") because the curated types were
        // published by the admin.
        Assert.Contains(("Admin", "Admin"), publishers.Options);
        await model.OnFilterTextChangedAsync("Embraer");
        // The pause gives the reload started by the filter change time to finish before the
        // filtered list is read.
        await Task.Delay(500);
        Assert.Equal("E190", Assert.Single(model.FilteredAircraftTypes).Code);
        Assert.Equal(1, model.BrowseView(default, default).ServerTotal);
    }

    /// <summary>Answers every request with one fixed JSON body.</summary>
    private sealed class FixedBody(string body) : HttpMessageHandler
    {
        /// <summary>
        /// Ignores the request and the token and builds a new 200 response with the fixed body on
        /// each call.
        /// </summary>
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct) =>
            Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(body, Encoding.UTF8, "application/json") });
    }
}
