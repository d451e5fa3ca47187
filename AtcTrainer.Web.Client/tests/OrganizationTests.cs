/*
 * Tests the history, replay and organization pages by writing records straight into the fixture's
 * StubStore and checking what each page renders, then checking that page actions land back in the
 * store. Every store read or write takes Store.Gate, because the server handling the pages'
 * requests uses the same collections. Played fabricates a finished session, and Syllabus builds an
 * assignment with a curriculum for the demo school. At navigates before rendering, so pages that
 * read the address see the intended route.
 */
using AtcTrainer.Contracts.Assignments;
using AtcTrainer.Contracts.Classes;
using AtcTrainer.Contracts.Curricula;
using AtcTrainer.Contracts.Scenarios;
using AtcTrainer.Stubs;
using AtcTrainer.Web.Client.Pages;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using OrgPages = AtcTrainer.Web.Client.Pages.Organization;

namespace AtcTrainer.Web.Client.Tests;

/// <summary>History, replay, and the organization pages: classes, curricula, assignments.</summary>
public class OrganizationTests(StubServer server) : IClassFixture<StubServer>
{
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

    /// <summary>
    /// Resolved from the server's own container, so the tests and the request handlers see one
    /// store.
    /// </summary>
    private StubStore Store => server.Services.GetRequiredService<StubStore>();

    /// <summary>A page context signed in as the user.</summary>
    private Task<BunitContext> SignedInAsync(string user) => server.ContextAsync(user);

    /// <summary>A played session as the stand-in hub records it: two aircraft, one of them given a command.</summary>
    private StubSessionRecord Played(StubUser owner, string scenario, int minutesAgo = 30, Guid? assignmentScenarioId = null)
    {
        // The session starts minutesAgo minutes back and ends 20 minutes later, which lets tests
        // control the order of sessions by age.
        var start = DateTimeOffset.UtcNow.AddMinutes(-minutesAgo);
        var rec = new StubSessionRecord { OwnerId = owner.Id, ScenarioName = scenario, StartedAt = start, EndedAt = start.AddMinutes(20), AssignmentScenarioId = assignmentScenarioId };
        rec.ParticipantIds.Add(owner.Id);
        // Two callsigns but one command: KLM123 is handled and DLH4 never is, which scores +10 and
        // −10 for a total of 0.
        rec.Callsigns.AddRange(["KLM123", "DLH4"]);
        // The single command lands 90 seconds in: ClimbTo FL120, issued by the owner.
        rec.Commands.Add((start.AddSeconds(90), owner.Id, "KLM123", "ClimbTo", "FL120"));
        lock (Store.Gate) { Store.Sessions.Add(rec); }
        return rec;
    }

    [Fact]
    public async Task J10_history_lists_a_played_session_opens_its_report_and_deletes_it()
    {
        var user = server.NewUser("historian");
        var rec = Played(user, "Schiphol arrivals");
        // The new user's Password value is what is passed to ContextAsync here, unlike the fixed
        // names such as "orgadmin".
        await using var ctx = await SignedInAsync(user.Password);
        var page = ctx.Render<SimulationHistory>();
        page.WaitForAssertion(() => Assert.Contains("Schiphol arrivals", page.Markup), Wait);
        // One aircraft handled (+10), one never given a command (-10).
        page.WaitForAssertion(() => Assert.Equal("0", page.Find(".list-row-meta").TextContent.Trim()), Wait);

        await Click(page, "Report");
        page.WaitForAssertion(() => Assert.Contains("DLH4 never given a command (-10)", page.Markup), Wait);

        // Opens the row's menu, then picks Delete replay. Afterwards the list must be empty and
        // the record gone from the store.
        await Act(() => page.Find(".row-menu-panel button").ClickAsync(new()));
        await Act(() => page.FindAll("button").First(b => b.TextContent.StartsWith("Delete replay")).ClickAsync(new()));
        page.WaitForAssertion(() => Assert.Contains("No sessions yet", page.Markup), Wait);
        lock (Store.Gate) { Assert.DoesNotContain(rec, Store.Sessions); }
    }

    [Fact]
    public async Task J11_replay_shows_the_sessions_commands_and_score()
    {
        var user = server.NewUser("replayer");
        var rec = Played(user, "Night departures");
        await using var ctx = await SignedInAsync(user.Password);
        var page = ctx.Render<Replay>(p => p.Add(r => r.SessionId, rec.Id));
        page.WaitForAssertion(() =>
        {
            Assert.Contains("KLM123: ClimbTo FL120", page.Find(".event-wheel").TextContent);
            Assert.Equal("0", page.Find(".score-total").TextContent);
            Assert.Contains("KLM123 handled", page.Markup);
            // The scrub label reads position over total, here "1 / 2".
            Assert.Equal("1 / 2", page.Find(".scrub-label").TextContent.Trim());
        }, Wait);
    }

    /// <summary>
    /// Traces: 30 sessions with no filter give 25 rows and two pages. "  PATTERN 1 " is trimmed and
    /// matched case-insensitively, hitting Pattern 1 and 10–19 for eleven rows on one page. An
    /// unmatched filter gives no rows and the empty-state text.
    /// </summary>
    [Theory]
    [InlineData(30, "", 25, "Page 1 of 2")]
    [InlineData(30, "  PATTERN 1 ", 11, "Page 1 of 1")] // "Pattern 1", "Pattern 10" … "Pattern 19"
    [InlineData(3, "nothing like it", 0, null)]
    public async Task History_filters_by_scenario_name_and_pages_by_25(int played, string filter, int rows, string? pager)
    {
        // A unique user for each case keeps sessions from other cases and tests out of its
        // history.
        var user = server.NewUser("filter" + Guid.NewGuid().ToString("N")[..8]);
        // Each session starts one minute further back (100+i), so the sessions have a fixed order
        // by start time.
        for (var i = 0; i < played; i++) Played(user, $"Pattern {i}", minutesAgo: 100 + i);
        await using var ctx = await SignedInAsync(user.Password);
        var page = ctx.Render<SimulationHistory>();
        // Pattern 0 is the most recent session, and waiting for it confirms the list has loaded.
        page.WaitForAssertion(() => Assert.Contains("Pattern 0", page.Markup), Wait);
        await Act(() => page.Find("input.filter-input").InputAsync(new() { Value = filter }));
        page.WaitForAssertion(() => Assert.Equal(rows, page.FindAll(".list-row").Count), Wait);
        if (pager is null) Assert.Contains("No sessions match", page.Markup);
        else Assert.Contains(pager, page.Markup);
    }

    /// <summary>
    /// Looks up the seeded demo school under the lock. Single throws if the school is missing or
    /// appears twice.
    /// </summary>
    private Guid SchoolId { get { lock (Store.Gate) { return Store.Organizations.Single(o => o.Name == "Demo Flight School").Id; } } }

    /// <summary>An assignment of one scenario and a curriculum holding it, stored for the school (test setup).</summary>
    private (AssignmentDto Assignment, CurriculumDto Curriculum) Syllabus(string name)
    {
        // One scenario at position 0 with a random scenario id.
        var a = new AssignmentDto(Guid.NewGuid(), SchoolId, name + " assignment", null, DateTimeOffset.UtcNow, null, "",
            [new AssignmentScenarioDto(Guid.NewGuid(), 0, Guid.NewGuid(), "", null)], "1");
        // The curriculum's single step points at the assignment just built.
        var c = new CurriculumDto(Guid.NewGuid(), SchoolId, name + " curriculum", "", DateTimeOffset.UtcNow, [new(0, a.Id, "")], "1");
        lock (Store.Gate) { Store.Assignments.Add(a); Store.Curricula.Add(c); }
        return (a, c);
    }

    private static IRenderedComponent<T> At<T>(BunitContext ctx, string url) where T : IComponent
    {
        // Navigating first means the page sees the /new address on its first render and opens the
        // create form.
        ctx.Services.GetRequiredService<NavigationManager>().NavigateTo(url);
        return ctx.Render<T>();
    }

    /// <summary>Runs a page action once it can be done (see <see cref="Ui.Act"/>).</summary>
    private static Task Act(Func<Task> action) => Ui.Act(action);

    private static Task Click<T>(IRenderedComponent<T> page, string text) where T : IComponent =>
        Act(() => page.FindAll("button").First(b => b.TextContent.Trim() == text).ClickAsync(new()));

    private static Task Change<T>(IRenderedComponent<T> page, string selector, string value, int index = 0) where T : IComponent =>
        Act(() => page.FindAll(selector)[index].ChangeAsync(new() { Value = value }));

    [Fact]
    public async Task J25_class_with_a_student_shows_the_students_assignment_results()
    {
        var (assignment, curriculum) = Syllabus("Tower");
        // The cadet belongs to the school and has played the assignment's only scenario, which
        // gives one result.
        var cadet = server.NewUser("cadet", SchoolId);
        Played(cadet, "Tower run", assignmentScenarioId: assignment.Scenarios[0].Id);
        await using var ctx = await SignedInAsync("orgadmin");
        var form = At<OrgPages.Classes>(ctx, "/organization/classes/new");
        form.WaitForAssertion(() => Assert.Contains(curriculum.Name, form.Find(".form-card").TextContent), Wait);
        await Change(form, ".form-card input.input", "Spring class");
        // There are two selects: index 0 takes the status, index 1 the curriculum id.
        await Change(form, ".form-card select", "Active");
        await Change(form, ".form-card select", curriculum.Id.ToString(), 1);
        await Act(() => form.Find(".form-card .ms-search-input").FocusAsync(new()));
        await Act(() => form.FindAll(".form-card .ms-dropdown-option").First(o => o.TextContent.StartsWith("cadet")).MouseDownAsync(new()));
        await Click(form, "Save class");
        AtcClassDto created = null!;
        // Polls the store until the saved class appears. created is assigned inside the retried
        // lambda.
        form.WaitForAssertion(() => { lock (Store.Gate) { created = Store.Classes.Single(c => c.Name == "Spring class"); } }, Wait);
        Assert.Equal([cadet.Id], created.Members.Select(m => m.UserId));

        // Renders again with SelectedId to open the saved class's detail view.
        var detail = ctx.Render<OrgPages.Classes>(p => p.Add(c => c.SelectedId, created.Id));
        // The results panel closes when the page syncs with its address, so the click is repeated until the panel shows.
        await Act(async () =>
        {
            if (!detail.Markup.Contains("Hide results")) await detail.FindAll("button").First(b => b.TextContent == "Results").ClickAsync(new());
            // The results table must show "0 (1x)" for the cadet's single played session.
            Assert.Contains("0 (1x)", detail.Find("table").TextContent);
        });
    }

    [Fact]
    public async Task J26_curriculum_is_built_from_an_assignment()
    {
        var (assignment, _) = Syllabus("Approach");
        await using var ctx = await SignedInAsync("orgadmin");
        var page = At<OrgPages.Curricula>(ctx, "/organization/curricula/new");
        // A step is added before the name is typed, and its select then lists the assignment.
        await Click(page, "Add assignment");
        await Change(page, ".form-card input.input", "Radar course");
        await Change(page, ".form-card select", assignment.Id.ToString());
        await Click(page, "Save curriculum");
        page.WaitForAssertion(() => Assert.Contains(page.FindAll(".list-row"), r => r.TextContent.Contains("Radar course")), Wait);
        lock (Store.Gate)
        {
            // The curriculum stores exactly the chosen assignment as its only step.
            Assert.Equal([assignment.Id], Store.Curricula.Single(c => c.Name == "Radar course").Assignments.Select(a => a.AssignmentId));
        }
    }

    [Fact]
    public async Task Curricula_refuse_an_empty_step()
    {
        await using var ctx = await SignedInAsync("orgadmin");
        var page = At<OrgPages.Curricula>(ctx, "/organization/curricula/new");
        await Change(page, ".form-card input.input", "Basics");
        // A step is added but no assignment is picked for it, so saving must show the form alert
        // instead.
        await Click(page, "Add assignment");
        await Click(page, "Save curriculum");
        page.WaitForAssertion(() => Assert.Contains("Pick an assignment for every step, or delete the empty ones.", page.Find(".form-alert").TextContent), Wait);
    }

    [Fact]
    public async Task J27_assignment_takes_a_scenario_and_its_config_overrides()
    {
        ScenarioDto scenario;
        lock (Store.Gate)
        {
            // Seeds a scenario for the first stored area. The form selects the id of the returned
            // DTO.
            scenario = Store.Kinds.Scenarios.Seed(new UpsertScenarioRequest(Store.Areas.Keys.First(), "Evening rush", 30, null, false, [], [], [], []));
        }
        await using var ctx = await SignedInAsync("orgadmin");
        var page = ctx.Render<OrgPages.Assignments>();
        // Waits until New assignment is enabled before clicking it.
        page.WaitForAssertion(() => Assert.False(page.FindAll("button").First(b => b.TextContent == "New assignment").HasAttribute("disabled")), Wait);
        await Click(page, "New assignment");
        await Change(page, ".form-card input.input", "Rush hour");
        await Click(page, "Add scenario");
        // Index 1 is the second select in the form, the scenario picker of the row just added.
        await Change(page, ".form-card select", scenario.Id.ToString(), 1);
        await Click(page, "Save assignment");
        page.WaitForAssertion(() => Assert.Contains("Rush hour", page.Find(".row-list").TextContent), Wait);

        await Act(() => page.FindAll(".list-row").First(r => r.TextContent.Contains("Rush hour")).QuerySelectorAll("button").First(b => b.TextContent == "Edit").ClickAsync(new()));
        await Click(page, "Settings");
        // The Wind speed field is found through the text of its form field rather than by a
        // selector.
        await Act(() => page.FindAll(".form-field").First(f => f.TextContent.Contains("Wind speed (kt)")).QuerySelector("input")!.ChangeAsync(new() { Value = "25" }));
        await Click(page, "Save Settings");
        page.WaitForAssertion(() =>
        {
            lock (Store.Gate)
            {
                var saved = Store.Assignments.Single(a => a.Name == "Rush hour");
                Assert.Equal(scenario.Id, saved.Scenarios.Single().ScenarioId);
                // The saved assignment's only scenario must carry config overrides with wind speed
                // 25.
                Assert.Equal(25, saved.Scenarios.Single().ConfigOverrides?.WindSpeedKt);
            }
        }, Wait);
    }
}
