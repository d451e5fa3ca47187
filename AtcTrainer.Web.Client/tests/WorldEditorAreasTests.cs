/*
 * Drives each world editor page through bUnit, talking to the class's stub server through the
 * program's own API clients. Each journey opens a page, fills its form through the label-based
 * helpers, submits it, and waits for the list to show the result. Every step goes through Ui.Act
 * or WaitForAssertion, because the pages render again as loads arrive. The tests after J19 need no
 * server: the runway option codec, RegionPoints, the ground shape tables, and DataAnnotations on
 * the upsert requests.
 */
using System.ComponentModel.DataAnnotations;
using AngleSharp.Dom;
using AtcTrainer.Contracts.Airports;
using AtcTrainer.Contracts.Areas;
using AtcTrainer.Contracts.Enums;
using AtcTrainer.Contracts.Ground;
using AtcTrainer.Contracts.Regions;
using AtcTrainer.Contracts.Waypoints;
using AtcTrainer.Web.Client.Pages.WorldEditor;
using AtcTrainer.Web.Client.Shared.Editor;
using Bunit;
using Microsoft.AspNetCore.Components;

namespace AtcTrainer.Web.Client.Tests;

/// <summary>J15–J19: areas, airports, ground layouts, waypoints and regions, each through its page
/// and the real API client against the stand-in; then the rules those pages rest on.</summary>
public class WorldEditorAreasTests(StubServer server) : IClassFixture<StubServer>
{
    /// <summary>
    /// One shared timeout for every wait in the journeys.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

    /// <summary>
    /// A raw string literal, so the indentation up to the closing quotes is dropped. It holds two
    /// blocks, each starting with a 110 line, which J17 expects to import as two shapes.
    /// </summary>
    private const string AptDat = """
        1 -11 0 0 EHAM Amsterdam Schiphol
        110 1 0.25 0 Apron A
        111 52.30 4.76
        111 52.31 4.76
        113 52.31 4.77
        110 2 0.25 0
        111 52.32 4.76
        111 52.33 4.76
        113 52.33 4.77
        """;

    /// <summary>
    /// The toolbar marks the page as first rendered. The context is returned so the caller owns it
    /// and disposes it.
    /// </summary>
    private async Task<(BunitContext Ctx, IRenderedComponent<T> Page)> OpenAsync<T>(string user) where T : IComponent
    {
        var ctx = await server.ContextAsync(user);
        var page = ctx.Render<T>();
        // Find throws until the element exists, so WaitForAssertion keeps retrying.
        page.WaitForAssertion(() => Assert.NotNull(page.Find(".toolbar")), Wait);
        return (ctx, page);
    }

    /// <summary>The input (or select) of the form field whose label starts with the text.</summary>
    private static IElement Field(IRenderedComponent<IComponent> page, string label, int nth = 0) =>
        page.FindAll(".form-field").Where(f => f.QuerySelector("label")!.TextContent.StartsWith(label))
            .ElementAt(nth).QuerySelector("input, select, textarea")!;

    /// <summary>
    /// Single throws on zero or several matches, so the text each test looks for must appear in
    /// exactly one row.
    /// </summary>
    private static IElement Row(IRenderedComponent<IComponent> page, string text) =>
        page.FindAll(".list-row").Single(r => r.TextContent.Contains(text));

    /// <summary>
    /// The button text is trimmed and must match exactly. The search sits inside Ui.Act, so a
    /// button that is not rendered yet, or has been replaced, is found again.
    /// </summary>
    private static Task Click(IRenderedComponent<IComponent> page, string text) =>
        Ui.Act(() => page.FindAll("button").First(b => b.TextContent.Trim() == text).ClickAsync(new()));

    /// <summary>Picks the option with the text in the field's select, once it is offered (a form opened
    /// before the page's areas loaded has no area chosen, so the tests choose it, as a user would).</summary>
    private static Task Choose(IRenderedComponent<IComponent> page, string label, string option, int nth = 0) => Ui.Act(() =>
    {
        // The field is looked up inside the retried action, so a select replaced by a re-render is
        // found afresh.
        var select = Field(page, label, nth);
        // ChangeAsync sends the option's value attribute, not its visible text.
        return select.ChangeAsync(new() { Value = select.QuerySelectorAll("option").First(o => o.TextContent == option).GetAttribute("value") });
    });

    [Fact]
    public async Task J15_an_area_created_on_the_page_joins_the_list()
    {
        var (ctx, page) = await OpenAsync<Areas>("trainee");
        // The discard variable lets `await using` dispose the context at the end of the test.
        await using var _ = ctx;
        // The test waits for the seeded area to be listed before opening the form.
        page.WaitForAssertion(() => Assert.Contains("Amsterdam TMA", page.Markup), Wait);
        await Click(page, "New area");
        page.WaitForElement(".form-card form", Wait);
        await Ui.Act(() => Field(page, "Name").ChangeAsync(new() { Value = "Utrecht CTR" }));
        await Ui.Act(() => page.Find(".form-card form").SubmitAsync());
        page.WaitForAssertion(() => Assert.Contains("Utrecht CTR", page.Find(".row-list").TextContent), Wait);
    }

    [Fact]
    public async Task J16_an_airport_saved_with_a_runway_lists_it()
    {
        var (ctx, page) = await OpenAsync<Airports>("trainee");
        await using var _ = ctx;
        page.WaitForAssertion(() => Assert.Contains("EHAM", page.Markup), Wait);
        await Click(page, "New airport");
        page.WaitForElement(".form-card form", Wait);
        // An area is chosen explicitly, as the summary above explains.
        await Choose(page, "Area", "Amsterdam TMA");
        await Ui.Act(() => Field(page, "ICAO").ChangeAsync(new() { Value = "EHRD" }));
        await Ui.Act(() => Field(page, "Name").ChangeAsync(new() { Value = "Rotterdam The Hague" }));
        await Click(page, "Add runway");
        await Ui.Act(() => Field(page, "Designator").ChangeAsync(new() { Value = "06" }));
        // nth 1 is the second Designator field, the runway's other end.
        await Ui.Act(() => Field(page, "Designator", 1).ChangeAsync(new() { Value = "24" }));
        await Ui.Act(() => page.Find(".form-card form").SubmitAsync());
        page.WaitForAssertion(() => Assert.Contains("1 runway", Row(page, "Rotterdam The Hague").TextContent), Wait);
    }

    [Fact]
    public async Task J17_a_pasted_apt_dat_block_imports_into_a_layout_that_saves()
    {
        // Ground layouts are opened as "admin", not "trainee" as on the other pages.
        var (ctx, page) = await OpenAsync<GroundLayouts>("admin");
        await using var _ = ctx;
        page.WaitForAssertion(() => Assert.Contains("Import apt.dat", page.Markup), Wait);
        await Click(page, "Import apt.dat");
        page.WaitForElement("textarea", Wait);
        await Ui.Act(() => page.Find("textarea").ChangeAsync(new() { Value = AptDat }));
        await Click(page, "Import");
        // The import has worked once the apron table counts both shapes; Save follows only after
        // that.
        page.WaitForAssertion(() => Assert.Contains("Apron / taxiway shapes (2)", page.Markup), Wait);
        await Click(page, "Save");
        // The saved row is expected to name the layout and show "2 shapes · AptDat".
        page.WaitForAssertion(() => Assert.Contains("2 shapes · AptDat", Row(page, "EHAM ground (apt.dat)").TextContent), Wait);
    }

    [Fact]
    public async Task J18_a_waypoint_without_a_name_is_refused_then_saved_once_named()
    {
        var (ctx, page) = await OpenAsync<Waypoints>("trainee");
        await using var _ = ctx;
        page.WaitForAssertion(() => Assert.Contains("ARTIP", page.Markup), Wait);
        await Click(page, "New waypoint");
        page.WaitForElement(".form-card form", Wait);
        // Submitting the empty form must show "Enter a name." before the named save succeeds.
        await Ui.Act(() => page.Find(".form-card form").SubmitAsync());
        page.WaitForAssertion(() => Assert.Contains("Enter a name.", page.Find(".form-card").TextContent), Wait);
        await Choose(page, "Area", "Amsterdam TMA");
        await Ui.Act(() => Field(page, "Name").ChangeAsync(new() { Value = "NIRSI" }));
        await Ui.Act(() => page.Find(".form-card form").SubmitAsync());
        page.WaitForAssertion(() => Assert.Contains("NIRSI", page.Find(".row-list").TextContent), Wait);
    }

    [Fact]
    public async Task J19_a_region_needs_a_name_and_lists_its_centre_once_saved()
    {
        var (ctx, page) = await OpenAsync<Regions>("trainee");
        await using var _ = ctx;
        // This test alone saves a region in this class, so the region list starts empty.
        page.WaitForAssertion(() => Assert.Contains("No regions yet.", page.Markup), Wait);
        await Click(page, "New region");
        page.WaitForElement(".form-panel form", Wait);
        await Ui.Act(() => page.Find(".form-panel form").SubmitAsync());
        page.WaitForAssertion(() => Assert.Contains("Name is required.", page.Find(".form-panel").TextContent), Wait);
        await Ui.Act(() => Field(page, "Name").ChangeAsync(new() { Value = "EHAM_APP_SOUTH" }));
        await Choose(page, "Area", "Amsterdam TMA");
        // Two fields have labels starting with "Center point"; nth 1 is the second, whose select
        // offers the waypoint names.
        await Choose(page, "Center point", "ARTIP", 1);
        await Ui.Act(() => Field(page, "Radius").ChangeAsync(new() { Value = "20000" }));
        await Ui.Act(() => page.Find(".form-panel form").SubmitAsync());
        // The saved row shows the centre's kind, its name and the radius in metres.
        page.WaitForAssertion(() => Assert.Contains("Waypoint ARTIP / 20000m", page.Find(".row-list").TextContent), Wait);
    }

    /// <summary>
    /// End 1 is "18R" at 52.36, 4.71. End 2 is "36L" and has no coordinates, which the
    /// region-points test relies on.
    /// </summary>
    private static readonly RunwayDto Runway = new(Guid.NewGuid(), "18R", 52.36, 4.71, null, "36L", null, null, null, 60,
        RunwaySurface.Asphalt, RunwayEdgeLighting.High, true);

    /// <summary>
    /// Encode then Decode must give back the same runway id and end.
    /// </summary>
    [Fact]
    public void A_runway_end_survives_the_option_codec() =>
        Assert.Equal((Runway.Id, RunwayEnd.End2), RunwayOptionCodec.Decode(RunwayOptionCodec.Encode(Runway.Id, RunwayEnd.End2)));

    /// <summary>
    /// The cases are a bad guid, a non-numeric end, and a value with no "|" separator. Each must
    /// give null for both parts rather than throw.
    /// </summary>
    [Theory]
    [InlineData("not-a-guid|1")]
    [InlineData("6f1c0e55-3b59-4a8c-9a2e-d3f1f1b0f0aa|x")]
    [InlineData("6f1c0e55-3b59-4a8c-9a2e-d3f1f1b0f0aa")]
    public void A_malformed_option_decodes_to_no_choice(string value) =>
        Assert.Equal(((Guid?)null, (RunwayEnd?)null), RunwayOptionCodec.Decode(value));

    [Fact]
    public void Region_points_offer_both_runway_ends_and_fall_back_to_end1_without_end2_coordinates()
    {
        var area = Guid.NewGuid();
        var airport = new AirportDto(Guid.NewGuid(), area, "A", "EHAM", null, "Schiphol", null, null, 52.3, 4.76, null,
            OwnershipType.BuiltIn, null, true, false, false, false, [Runway], false, false);
        // RegionPoints is built from one airport and no waypoints.
        var points = new RegionPoints([airport], []);
        var options = points.Options(area, RegionPointType.Runway);
        // Each runway end gets its own option, labelled with the airport's ICAO.
        Assert.Equal(["EHAM 18R", "EHAM 36L"], options.Select(o => o.Label));
        // options[1] is end "36L", which has no coordinates of its own, so Resolve falls back to
        // end 1's 52.36, 4.71.
        Assert.Equal((52.36, 4.71), points.Resolve(RegionPointType.Runway, options[1].Value));
        // An id the points do not know resolves to null.
        Assert.Null(points.Resolve(RegionPointType.Waypoint, Guid.NewGuid().ToString()));
        // An area with nothing in it offers no options.
        Assert.Empty(points.Options(Guid.NewGuid(), RegionPointType.Airport));
    }

    [Fact]
    public async Task Ground_shapes_are_split_into_apron_stand_and_bar_tables()
    {
        // No server is used. Loose JS mode lets the session's JS calls return defaults instead of
        // failing.
        await using var ctx = new BunitContext();
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        var session = new GroundEditSession(ctx.JSInterop.JSRuntime);
        List<GroundVertex> v = [new(52.3, 4.7)];
        // One shape of each of six kinds. The expected tables put Pavement and Taxiway under apron
        // (2) and ParkingStand under stands (1).
        foreach (var kind in new[] { GroundShapeKind.Pavement, GroundShapeKind.Taxiway, GroundShapeKind.ParkingStand,
                     GroundShapeKind.HoldShort, GroundShapeKind.RunwayExit, GroundShapeKind.Label })
            session.Shapes.Add(new GroundShape(kind, kind.ToString(), "18R", "#888888", null, v));
        var tables = ctx.Render<GroundShapeTables>(p => p.Add(t => t.Session, session));
        Assert.Contains("Apron / taxiway shapes (2)", tables.Markup);
        Assert.Contains("Parking stands (1)", tables.Markup);
        // The caption's parent is its table; only the body rows are counted, so the header row is
        // left out.
        Assert.Equal(2, tables.FindAll("caption").Single(c => c.TextContent.StartsWith("Hold-short")).ParentElement!.QuerySelectorAll("tbody tr").Length);
    }

    /// <summary>
    /// Each request is paired with the one member it should fail on, or null when it is valid.
    /// Examples: a 101-character name, a one-letter ICAO, latitude 91, longitude 181, "blue" as a
    /// colour, an ILS frequency of 120.
    /// </summary>
    public static TheoryData<object, string?> Requests => new()
    {
        { new UpsertAreaRequest("Amsterdam TMA", false), null },
        { new UpsertAreaRequest("", false), "Name" },
        { new UpsertAreaRequest(new string('x', 101), false), "Name" },
        { new UpsertAirportRequest(Guid.NewGuid(), "E", null, "Schiphol", null, null, 52, 4, null, false, []), "Icao" },
        { new UpsertAirportRequest(Guid.NewGuid(), "EHAM", null, "Schiphol", null, null, 91, 4, null, false, []), "Latitude" },
        { new UpsertRunwayRequest(null, "18R", 52, 4, 120, "36L", null, null, null, 60, default, default, false), "End1IlsFrequencyMhz" },
        { new UpsertWaypointRequest(Guid.NewGuid(), null, "ARTIP", 52, 181, WaypointFunction.Nav, false), "Longitude" },
        { new UpsertRegionRequest(Guid.NewGuid(), "APP", RegionShape.Polygon, null, null, null, null, "blue", 16,
            ControllerPositionType.Approach, null, null, null, null, false, []), "ColorHex" },
    };

    [Theory]
    [MemberData(nameof(Requests))]
    public void Upsert_requests_name_the_field_they_refuse(object request, string? field)
    {
        var results = new List<ValidationResult>();
        // With validateAllProperties true, range and length attributes are checked too, not only
        // [Required].
        Validator.TryValidateObject(request, new ValidationContext(request), results, validateAllProperties: true);
        // Exactly that member must fail, so each bad request must break one rule and no other.
        Assert.Equal(field is null ? [] : [field], results.SelectMany(r => r.MemberNames));
    }
}
