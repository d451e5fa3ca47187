/*
 * Drives each administration page through bUnit against the StubServer fixture, signed in as admin
 * unless a test says otherwise. Each page test opens a page and waits for its data, starts a
 * create form, fills inputs in order and saves. It then confirms both the list row and the state
 * the server's API reports. The private helpers encode that flow, and each waits up to Wait for
 * the asynchronous render. A second part checks permission refusal and list filtering, then the
 * formatters and the JSON editor the pages rely on.
 */
using System.Text.Json;
using AtcTrainer.Contracts.Admin;
using AtcTrainer.Contracts.Enums;
using AtcTrainer.Contracts.Feedback;
using AtcTrainer.Contracts.Tiers;
using AtcTrainer.Web.Client.Pages.Admin;
using AtcTrainer.Web.Client.Services.Api;
using AtcTrainer.Web.Client.Shared;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;

namespace AtcTrainer.Web.Client.Tests;

/// <summary>The administration pages (J28–J38) against the stand-in, then the rules they rest on.</summary>
public class AdminTests(StubServer server) : IClassFixture<StubServer>
{
    /// <summary>
    /// This is the ceiling for every retried assertion here, since pages fetch from the server
    /// asynchronously.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

    /// <summary>
    /// Each call builds a fresh context for the named user, so tests share no page state. The
    /// fixture itself is shared by all tests of the class.
    /// </summary>
    private Task<BunitContext> ContextAsync(string user = "admin") => server.ContextAsync(user);

    /// <summary>
    /// Resolves the admin API from this context's own container, the same one the rendered pages
    /// inject from.
    /// </summary>
    private static IAdminApi Api(BunitContext ctx) => ctx.Services.GetRequiredService<IAdminApi>();

    private static IPublicApi Public(BunitContext ctx) => ctx.Services.GetRequiredService<IPublicApi>();

    /// <summary>Renders the page and waits until its list or form has loaded.</summary>
    private static IRenderedComponent<T> Open<T>(BunitContext ctx, string loaded) where T : IComponent
    {
        var page = ctx.Render<T>();
        // Waits for text that only loaded data produces, because the first render happens before
        // the fetch completes.
        page.WaitForAssertion(() => Assert.Contains(loaded, page.Markup), Wait);
        return page;
    }

    /// <summary>Clicks the button named <paramref name="label"/> and waits for the form it opens.</summary>
    private static async Task StartCreate<T>(IRenderedComponent<T> page, string label) where T : IComponent
    {
        // Matches the trimmed button text exactly. First throws if no button carries that label.
        await Ui.Act(() => page.FindAll("button").First(b => b.TextContent.Trim() == label).ClickAsync(new()));
        // The form counts as open once an input appears inside .form-card.
        page.WaitForElement(".form-card input", Wait);
    }

    private static async Task Fill<T>(IRenderedComponent<T> page, params string[] values) where T : IComponent
    {
        // Checkboxes are excluded so values map by position onto the remaining inputs in document
        // order. For example, Fill(page, "Club", "For flying clubs") sets the first two.
        const string inputs = ".form-card input:not([type=checkbox])";
        for (int i = 0; i < values.Length; i++)
        {
            // The inputs are queried again on each step because the re-render after a change can
            // replace the elements.
            await Ui.Act(() => page.FindAll(inputs)[i].ChangeAsync(new() { Value = values[i] }));
            // Confirms the value reached the rendered value attribute before the next input is
            // touched.
            page.WaitForAssertion(() => Assert.Equal(values[i], page.FindAll(inputs)[i].GetAttribute("value")), Wait);
        }
    }

    /// <summary>Waits for a row of the page's list to show the text.</summary>
    private static void WaitForRow<T>(IRenderedComponent<T> page, string text) where T : IComponent =>
        page.WaitForAssertion(() => Assert.Contains(page.FindAll(".row-list .list-row"), r => r.TextContent.Contains(text)), Wait);

    /// <summary>
    /// Clicks the form's primary button without waiting; each caller waits for its own outcome.
    /// </summary>
    private static Task Save<T>(IRenderedComponent<T> page) where T : IComponent => Ui.Act(() => page.Find(".form-card .btn-primary").ClickAsync(new()));

    /// <summary>Clicks the save bar's Save once the edit has made it dirty.</summary>
    private static async Task SaveBar<T>(IRenderedComponent<T> page) where T : IComponent
    {
        // The Save button stays disabled until an edit marks the page dirty, so this waits for the
        // disabled attribute to go before clicking.
        page.WaitForAssertion(() => Assert.False(page.Find(".save-bar .btn-primary").HasAttribute("disabled")), Wait);
        await Ui.Act(() => page.Find(".save-bar .btn-primary").ClickAsync(new()));
    }

    [Fact]
    public async Task J28_users_checks_the_phone_and_creates_the_user()
    {
        await using var ctx = await ContextAsync();
        var page = Open<Users>(ctx, "trainee@example.test");
        await StartCreate(page, "New user");
        await Ui.Act(() => page.Find("input[placeholder='letters and numbers only']").InputAsync(new() { Value = "pilot7" }));
        await Ui.Act(() => page.Find("input[type=email]").InputAsync(new() { Value = "pilot7@example.test" }));
        // Every password field, such as the password and its confirmation, gets the same value so
        // the two match.
        foreach (var i in Enumerable.Range(0, page.FindAll("input[type=password]").Count)) await Ui.Act(() => page.FindAll("input[type=password]")[i].InputAsync(new() { Value = "Secret#77" }));
        // Focus comes first, because the picker loads its calling codes only once it has focus.
        await Ui.Act(() => page.Find(".country-picker input").FocusAsync(new()));
        await Ui.Act(() => page.Find(".country-picker input").InputAsync(new() { Value = "Netherl" }));
        // The calling codes come from the server (libphonenumber) once the picker has focus.
        page.WaitForAssertion(() => Assert.Contains("Netherlands (+31)", page.Markup), Wait);
        await Ui.Act(() => page.FindAll(".country-option").Single(o => o.TextContent.StartsWith("Netherlands")).MouseDownAsync(new()));
        // A too-short number is typed first to bring up the country-specific error. It is then
        // replaced by a valid number, which enables Save.
        await Ui.Act(() => page.Find("input[placeholder='e.g. 06 1234 5678']").InputAsync(new() { Value = "123" }));
        page.WaitForAssertion(() => Assert.Contains("Not a valid number for Netherlands.", page.Markup), Wait);
        await Ui.Act(() => page.Find("input[placeholder='e.g. 06 1234 5678']").InputAsync(new() { Value = "06 1234 5678" }));
        page.WaitForAssertion(() => Assert.False(page.Find(".form-card .btn-primary").HasAttribute("disabled")), Wait);
        await Save(page);
        WaitForRow(page, "pilot7@example.test");
        // A user created here ends up with exactly the Trainee role and the Free tier.
        Assert.Contains(await Api(ctx).GetUsersAsync(), u => u.Email == "pilot7@example.test" && u.Roles.SequenceEqual(["Trainee"]) && u.TierName == "Free");
    }

    [Fact]
    public async Task J29_a_new_role_grants_its_page_and_no_other()
    {
        await using var ctx = await ContextAsync();
        var page = Open<Roles>(ctx, "OrgAdmin");
        await StartCreate(page, "New role");
        await Ui.Act(() => page.Find("input[placeholder='e.g. content-reviewer']").ChangeAsync(new() { Value = "notice-editor" }));
        await Ui.Act(() => page.Find(".ms-search-input").FocusAsync(new()));
        await Ui.Act(() => page.FindAll(".ms-dropdown-option").Single(o => o.TextContent.Contains("notices.manage")).MouseDownAsync(new()));
        await Save(page);
        WaitForRow(page, "notice-editor");

        // A user holding only the new role is then created through the API, so that its access can
        // be checked page by page.
        var created = await Api(ctx).CreateUserAsync(new CreateUserRequest("editor", "editor@example.test", null!, null!, "notice-editor", "editor", "editor", null, false));
        Assert.True(created.IsSuccessStatusCode);
        await using var editor = await ContextAsync("editor");
        // The granted notices.manage permission opens Notices, while Organizations still shows the
        // refusal.
        Open<Notices>(editor, "New notice");
        Open<Organizations>(editor, "Administrator access required.");
    }

    [Fact]
    public async Task J30_an_organization_created_on_the_page_is_listed()
    {
        await using var ctx = await ContextAsync();
        var page = Open<Organizations>(ctx, "Demo Flight School");
        await StartCreate(page, "New organization");
        await Fill(page, "Test Aero Club");
        await Save(page);
        WaitForRow(page, "Test Aero Club");
        // A new organization starts with no members.
        Assert.Contains(await Api(ctx).GetOrganizationsAsync(), o => o.Name == "Test Aero Club" && o.MemberCount == 0);
    }

    [Fact]
    public async Task J31_a_published_notice_reaches_the_dashboard_feed()
    {
        await using var ctx = await ContextAsync();
        var page = Open<Notices>(ctx, "New notice");
        await StartCreate(page, "New notice");
        await Fill(page, "Maintenance tonight");
        // The body is a textarea, which Fill does not reach because Fill only targets inputs.
        await Ui.Act(() => page.Find(".form-card textarea").ChangeAsync(new() { Value = "The simulator is down from 22:00 UTC." }));
        await Save(page);
        WaitForRow(page, "Maintenance tonight");
        var published = await Public(ctx).GetPublishedNoticesAsync();
        // The public feed credits the notice to the admin's display name.
        Assert.Contains(published!, n => n.Title == "Maintenance tonight" && n.AuthorDisplayName == "Admin");
    }

    [Fact]
    public async Task J32_a_member_report_is_read_and_a_feature_goes_on_the_roadmap()
    {
        // The trainee's context is disposed before the admin context opens, so the report comes
        // from a different user than the one reading it.
        await using (var trainee = await ContextAsync("trainee"))
        {
            var sent = await trainee.Services.GetRequiredService<IAccountApi>().SubmitFeedbackReportAsync(
                new SubmitFeedbackReportRequest(FeedbackKind.Bug, "Radar flickers", "After ten minutes.", false));
            Assert.True(sent.IsSuccessStatusCode);
        }
        await using var ctx = await ContextAsync();
        var page = Open<Feedback>(ctx, "Radar flickers");
        Assert.Contains("Trainee", page.Markup);
        await StartCreate(page, "New feature");
        await Fill(page, "Night mode");
        await Save(page);
        // Saving a feature closes the form instead of adding a row here, so the test waits for
        // .form-card to disappear, then checks the public roadmap.
        page.WaitForAssertion(() => Assert.Empty(page.FindAll(".form-card")), Wait);
        Assert.Contains(await Public(ctx).GetPublishedRoadmapAsync(), i => i.Title == "Night mode" && i.Kind == FeedbackKind.Feature && i.Status == RoadmapStatus.Open);
    }

    [Fact]
    public async Task J33_a_new_tier_is_offered_on_the_landing_page()
    {
        await using var ctx = await ContextAsync();
        var page = Open<Tiers>(ctx, "School");
        await StartCreate(page, "New tier");
        await Fill(page, "Club", "For flying clubs");
        await Save(page);
        WaitForRow(page, "Club");
        var landing = await Public(ctx).GetTiersAsync();
        // A newly created tier is offered publicly but is not the default.
        Assert.Contains(landing!, t => t.Name == "Club" && t.Tagline == "For flying clubs" && !t.IsDefault);
    }

    [Fact]
    public async Task J34_a_new_voice_starts_its_download()
    {
        await using var ctx = await ContextAsync();
        var page = Open<Voices>(ctx, "Standard");
        await StartCreate(page, "New voice");
        // The values go to the form's inputs in order: a key, a display name and two file URLs.
        await Fill(page, "en_US-ryan-high", "Ryan (US)", "https://voices.example/ryan.onnx", "https://voices.example/ryan.json");
        await Save(page);
        WaitForRow(page, "Ryan (US)");
        var voice = (await Public(ctx).GetVoicesAsync()).Single(v => v.Key == "en_US-ryan-high");
        // Both statuses pass because the download starts in the background and may already be
        // running when the voice is read.
        Assert.Contains(voice.Status, new[] { VoiceDownloadStatus.Pending, VoiceDownloadStatus.Downloading });
    }

    [Fact]
    public async Task J35_a_rule_set_with_a_bad_scope_is_refused_on_the_form()
    {
        await using var ctx = await ContextAsync();
        var page = Open<RuleSets>(ctx, "Standard scoring");
        await StartCreate(page, "New ruleset");
        await Fill(page, "Strict");
        // The first rule has an invalid scope, so saving must leave the form open with the
        // validation text. The second attempt, with scope event, is accepted.
        await Ui.Act(() => page.Find(".json-editor-textarea").InputAsync(new() { Value = """[{"id":"late","description":"Late handoff","scope":"sometimes","points":-5,"category":"handoff","params":{}}]""" }));
        await Save(page);
        page.WaitForAssertion(() => Assert.Contains("Scope must be event, window or aggregate.", page.Find(".form-card").TextContent), Wait);
        await Ui.Act(() => page.Find(".json-editor-textarea").InputAsync(new() { Value = """[{"id":"late","description":"Late handoff","scope":"event","points":-5,"category":"handoff","params":{}}]""" }));
        await Save(page);
        WaitForRow(page, "Strict");
        Assert.Contains(await Api(ctx).GetRuleSetsAsync(), r => r.Name == "Strict" && r.Rules.Single().Scope == "event");
    }

    [Fact]
    public async Task J36_phraseology_edit_feeds_the_cheatsheet()
    {
        await using var ctx = await ContextAsync();
        // This page has no list, so the editor's class name in the markup marks it as loaded.
        var page = Open<PhraseologyConfig>(ctx, "json-editor-textarea");
        await Ui.Act(() => page.Find(".json-editor-textarea").InputAsync(new() { Value = """{"actions":{"squawk":{"category":"Center","triggers":["squawk"],"example":"DLH4, squawk 4521"}}}""" }));
        await SaveBar(page);
        page.WaitForAssertion(() => Assert.Contains("Saved", page.Markup), Wait);
        var sheet = await Public(ctx).GetPhraseologyCheatsheetAsync();
        // The cheat sheet must hold exactly one entry, for the squawk action just saved.
        Assert.Equal("squawk", Assert.Single(sheet!.Entries).Action);
    }

    [Fact]
    public async Task J37_closing_sign_ups_shows_in_the_public_settings()
    {
        await using var ctx = await ContextAsync();
        var page = Open<SiteSettings>(ctx, "signups-enabled");
        // Unchecks the sign-ups toggle by raising a change event with false.
        await Ui.Act(() => page.Find("#signups-enabled").ChangeAsync(new() { Value = false }));
        await SaveBar(page);
        page.WaitForAssertion(() => Assert.Contains("Saved", page.Markup), Wait);
        Assert.False((await Public(ctx).GetSiteSettingsAsync())!.SignupsEnabled);
        // After this single save, the admin view reports version "2".
        Assert.Equal("2", (await Api(ctx).GetSiteSettingsAsync())!.Version);
    }

    [Fact]
    public async Task J38_logs_show_a_refused_request_newest_first()
    {
        // A raw HTTP client signed in as trainee calls an admin endpoint only to produce a 403 log
        // entry; the response is ignored.
        using (var trainee = await server.ClientAsync("trainee"))
        {
            await trainee.GetAsync("api/admin/roles");
        }
        await using var ctx = await ContextAsync();
        // Find returns the first .log-message, so the refusal being there checks newest-first
        // ordering.
        var page = Open<Logs>(ctx, "GET /api/admin/roles answered 403");
        Assert.Contains("GET /api/admin/roles answered 403", page.Find(".log-message").TextContent);
    }

    // ── The rules the pages rest on ──────────────────────────────────────

    [Theory]
    [InlineData(typeof(Users))]
    [InlineData(typeof(Logs))]
    [InlineData(typeof(Tiers))]
    [InlineData(typeof(SiteSettings))]
    public async Task A_member_without_the_permission_is_refused_and_shown_no_data(Type page)
    {
        await using var ctx = await ContextAsync("trainee");
        // Renders the page type given at run time, because the generic Render needs a compile-time
        // type.
        var rendered = ctx.Render(b => { b.OpenComponent(0, page); b.CloseComponent(); });
        rendered.WaitForAssertion(() => Assert.Contains("Administrator access required.", rendered.Markup), Wait);
        // Neither the admin's email nor the School tier may appear anywhere in the refused page.
        Assert.DoesNotContain("admin@example.test", rendered.Markup);
        Assert.DoesNotContain("School", rendered.Markup);
    }

    [Theory]
    [InlineData("demo", "Demo Flight School")]
    [InlineData("nothing-like-it", "No organizations match")]
    public async Task The_list_filter_narrows_by_name(string filter, string shown)
    {
        await using var ctx = await ContextAsync();
        var page = Open<Organizations>(ctx, "Demo Flight School");
        // With "demo" the Demo Flight School row still matches despite the case difference. A
        // filter that matches nothing shows the empty-state text.
        await Ui.Act(() => page.Find(".filter-input").InputAsync(new() { Value = filter }));
        page.WaitForAssertion(() => Assert.Contains(shown, page.Markup), Wait);
    }

    /// <summary>
    /// Builds a minimal tier whose only meaningful parts are the limits JSON and the price fields.
    /// </summary>
    private static TierDto Tier(string limits, decimal? price = null, string? currency = null, string? interval = null) =>
        new(Guid.Empty, "T", false, true, false, "", 0, JsonDocument.Parse(limits).RootElement, [], "", price, currency, interval);

    /// <summary>
    /// A missing key and an explicit null both read as Unlimited, and a number is shown as it is.
    /// </summary>
    [Theory]
    [InlineData("""{"Area":3}""", "3")]
    [InlineData("""{"Area":null}""", "Unlimited")]
    [InlineData("""{}""", "Unlimited")]
    public void Tier_limits_read_as_a_number_or_unlimited(string limits, string expected) =>
        Assert.Equal(expected, TierPerkFormatter.LimitText(Tier(limits), ResourceKind.Area));

    /// <summary>
    /// Traces: 12.99 usd month gives "$12.99/mo"; 20.00 EUR year drops the trailing zeros to
    /// "€20/yr"; cad gets no symbol, so it reads "CAD 15/mo"; no interval drops the suffix; no
    /// amount gives null.
    /// </summary>
    [Theory]
    [InlineData("12.99", "usd", "month", "$12.99/mo")]
    [InlineData("20.00", "EUR", "year", "€20/yr")]
    [InlineData("15", "cad", "month", "CAD 15/mo")]
    [InlineData("9", "gbp", null, "£9")]
    [InlineData(null, "usd", "month", null)]
    public void Tier_prices_read_with_symbol_and_interval(string? amount, string currency, string? interval, string? expected) =>
        Assert.Equal(expected, TierPerkFormatter.PriceText(Tier("{}", amount is null ? null : decimal.Parse(amount, System.Globalization.CultureInfo.InvariantCulture), currency, interval)));

    /// <summary>
    /// With one voice the label depends on whether that voice is real. With several, it reads as an
    /// N-voice pool.
    /// </summary>
    [Theory]
    [InlineData(1, 0, "Standard voice")]
    [InlineData(1, 1, "High Quality voice")]
    [InlineData(3, 2, "3-voice pool")]
    public void Tier_voice_perk_follows_its_real_voices(int enabled, int real, string expected) =>
        Assert.Equal(expected, TierPerkFormatter.VoiceText(enabled, real));

    [Fact]
    public async Task A_400_problem_is_summarised_with_readable_field_names()
    {
        await using var ctx = await ContextAsync();
        // An empty display name and two different passwords make the server answer 400 with a
        // problem body carrying two errors.
        var response = await Api(ctx).CreateUserAsync(new CreateUserRequest("", "x@example.test", null!, null!, "Trainee", "a", "b", null, false));
        Assert.Equal(400, (int)response.StatusCode);
        var errors = await ValidationErrorFormatter.ParseAsync(response);
        Assert.Equal(["Display name is required."], errors["DisplayName"]);
        // The summary joins every field's messages into one sentence string, separated by spaces.
        Assert.Equal("Display name is required. The passwords don't match.",
            ValidationErrorFormatter.Summarize(errors));
    }

    /// <summary>
    /// Valid text leaves aria-invalid absent (null) and reports false. Broken text sets
    /// aria-invalid to "true" and reports true through ErrorChanged.
    /// </summary>
    [Theory]
    [InlineData("""{"a": 1}""", "Valid JSON.", null)]
    [InlineData("""{"a": }""", "Not valid JSON:", "true")]
    public async Task Json_editor_reports_parse_errors_in_place(string text, string status, string? invalid)
    {
        await using var ctx = await ContextAsync();
        bool? error = null;
        var editor = ctx.Render<JsonEditor>(p => p.Add(e => e.Value, "{}").Add(e => e.ErrorChanged, (bool v) => error = v));
        // The status is asserted right after Input with no wait, so the editor must validate
        // synchronously on each input.
        editor.Find("textarea").Input(text);
        Assert.StartsWith(status, editor.Find(".json-editor-status").TextContent.Trim());
        Assert.Equal(invalid, editor.Find("textarea").GetAttribute("aria-invalid"));
        Assert.Equal(invalid is not null, error);
    }
}
