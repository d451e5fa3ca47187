/*
 * Drives the member-facing pages (upgrade, dashboard, collaborators, blocked users, assignments,
 * the layout's mode switch, the tutorial and notice cards) through bUnit against one StubServer
 * shared by the class. Most tests create a fresh user with server.NewUser, seed StubStore under
 * its Gate lock, render a page in a context signed in as that user, and poll with WaitForAssertion
 * up to the ten-second Wait. Many tests then check the store or an API as well as the markup, so a
 * passing test shows the UI action reached the stub backend. Enrol builds the organization,
 * assignment, curriculum and class chain that the assignment and organization-mode tests rely on.
 */
using System.Net.Http.Json;
using System.Text.Json;
using AtcTrainer.Contracts.Areas;
using AtcTrainer.Contracts.Assignments;
using AtcTrainer.Contracts.Curricula;
using AtcTrainer.Contracts.Enums;
using AtcTrainer.Contracts.Notices;
using AtcTrainer.Contracts.Tiers;
using AtcTrainer.Stubs;
using AtcTrainer.Web.Client.Pages;
using AtcTrainer.Web.Client.Services;
using AtcTrainer.Web.Client.Services.Api;
using AtcTrainer.Web.Client.Shared;
using AtcTrainer.Web.Client.Tutorial;
using AtcTrainer.Web.Client.Layout;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;

namespace AtcTrainer.Web.Client.Tests;

/// <summary>
/// xUnit builds a single StubServer for every test in this class, so store rows written by one test
/// stay visible to the others.
/// </summary>
public class MemberTests(StubServer server) : IClassFixture<StubServer>
{
    /// <summary>
    /// Timeout for every WaitForAssertion here, which retries the assertion on each render until it
    /// passes or ten seconds run out.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

    /// <summary>
    /// Resolved from the server on each access; every write to it in this class is taken under
    /// Store.Gate.
    /// </summary>
    private StubStore Store => server.Services.GetRequiredService<StubStore>();

    /// <summary>
    /// For users made by NewUser, the string handed to the server's ContextAsync and ClientAsync is
    /// the user's password.
    /// </summary>
    private static string Login(StubUser u) => u.Password;

    /// <summary>
    /// The returned context is signed in as the user; each caller disposes it with await using.
    /// </summary>
    private Task<BunitContext> ContextAsync(StubUser u) => server.ContextAsync(Login(u));

    /// <summary>Makes the user a member of an active class of the school whose curriculum holds assignment "Week 1"; answers its scenario row.</summary>
    private AssignmentScenarioDto Enrol(StubUser u)
    {
        // Uses the first seeded organization, so the store must hold at least one.
        var org = Store.Organizations[0].Id;
        // J14 links a session to this row's Id through AssignmentScenarioId.
        var row = new AssignmentScenarioDto(Guid.NewGuid(), 0, Guid.NewGuid(), "", null);
        // The "Week 1" title is what the assignments page and the organization-mode dashboard are
        // expected to show.
        var assignment = new AssignmentDto(Guid.NewGuid(), org, "Week 1", null, DateTimeOffset.UtcNow, null, "", [row]);
        // The curriculum's single entry points at the assignment by its Id, which is how the class
        // reaches "Week 1".
        var curriculum = new CurriculumDto(Guid.NewGuid(), org, "Approach", "", DateTimeOffset.UtcNow, [new(0, assignment.Id, "")]);
        // The user's organization and the three new rows are all written under one hold of the
        // gate.
        lock (Store.Gate)
        {
            u.OrganizationId = org;
            Store.Assignments.Add(assignment);
            Store.Curricula.Add(curriculum);
            // The class is Active, follows the curriculum above and lists this user as its only
            // member; its name carries the display name so assertions can find it.
            Store.Classes.Add(new(Guid.NewGuid(), "Class " + u.DisplayName, "", DateOnly.FromDateTime(DateTime.UtcNow), AtcClassState.Active,
                curriculum.Id, null, [new(u.Id, u.DisplayName, u.Email)], DateTimeOffset.UtcNow));
        }
        // Returned so the caller can record attempts against the row.
        return row;
    }

    /// <summary>
    /// The Upgrade page is expected to show three tier cards, the first marked as the user's plan,
    /// and the stub checkout to refuse payment.
    /// </summary>
    [Fact]
    public async Task J5_upgrade_lists_the_tiers_and_checkout_answers_unpaid()
    {
        var u = server.NewUser("upgrader");
        await using var ctx = await ContextAsync(u);
        var page = ctx.Render<Upgrade>();
        page.WaitForAssertion(() =>
        {
            Assert.Equal(3, page.FindAll(".tier-card").Count);
            Assert.Contains("Your Plan", page.FindAll(".tier-card")[0].TextContent);
            Assert.NotNull(page.FindAll(".tier-card")[1].QuerySelector("button.tier-cta"));
        }, Wait);
        // Clicks the call-to-action of the second card, the first card not taken by the current
        // plan.
        await Ui.Act(() => page.FindAll(".tier-card")[1].QuerySelector("button.tier-cta")!.ClickAsync(new()));
        page.WaitForAssertion(() => Assert.Contains("Payments are not available", page.Find(".tier-request-note").TextContent), Wait);
    }

    [Fact]
    public async Task J6_dashboard_shows_profile_notice_and_quota_and_sends_feedback()
    {
        // The dashboard is expected to show the quota list, a greeting, the seeded notice and the
        // Free tier, then accept a feedback report.
        var u = server.NewUser("member");
        // Set so the test user is not treated as a first visit, which the tutorial tests below
        // rely on to start the tour.
        u.HasSeenTutorial = true;
        var title = "Notice " + u.DisplayName;
        lock (Store.Gate) Store.Notices.Add(new(Guid.NewGuid(), title, "Body", NoticeType.Maintenance, "Admin", DateTimeOffset.UtcNow, true));

        await using var ctx = await ContextAsync(u);
        var page = ctx.Render<Dashboard>();
        page.WaitForAssertion(() =>
        {
            Assert.NotEmpty(page.FindAll(".home-quota-list li"));
            Assert.Contains("Welcome back, " + u.DisplayName, page.Markup);
            Assert.Contains(title, page.Find(".home-notices").TextContent);
            // A new user from NewUser is on the tier named "Free".
            Assert.Equal("Free", page.Find(".home-tier-name").TextContent);
        }, Wait);

        await Ui.Act(() => page.FindAll("button").Single(b => b.TextContent == "Send feedback").ClickAsync(new()));
        // Kept as a lambda so each call finds the button again after a re-render instead of
        // holding an element from an earlier render.
        var submit = () => page.FindAll("button").Single(b => b.TextContent == "Submit");
        await Ui.Act(() => page.Find("textarea").ChangeAsync(new() { Value = "The radar could show range rings." }));
        // With only the description filled in, Submit stays disabled; the title below is what
        // enables it.
        Assert.True(submit().HasAttribute("disabled"));
        await Ui.Act(() => page.Find("input.input").ChangeAsync(new() { Value = "Range rings" }));
        await Ui.Act(() => submit().ClickAsync(new()));
        // Once sent, the form closes, so no Submit text remains in the markup.
        page.WaitForAssertion(() => Assert.DoesNotContain("Submit", page.Markup), Wait);
        // The report must have reached the store with the title typed above and the sender's
        // display name.
        Assert.Contains(Store.FeedbackReports, f => f.Title == "Range rings" && f.SubmittedByDisplayName == u.DisplayName);
    }

    [Fact]
    public async Task J12_collaborators_lists_who_played_together_and_sets_auto_admit_and_blocks()
    {
        // A session listing both users as participants is what makes the peer appear as the host's
        // collaborator.
        var (host, peer) = (server.NewUser("host"), server.NewUser("peer"));
        var session = new StubSessionRecord { OwnerId = host.Id, ScenarioName = "Practice" };
        session.ParticipantIds.AddRange([host.Id, peer.Id]);
        lock (Store.Gate) Store.Sessions.Add(session);

        await using var ctx = await ContextAsync(host);
        var page = ctx.Render<Collaborators>();
        page.WaitForAssertion(() => Assert.Contains(peer.DisplayName, page.Find("[data-testid=collaborator-row]").TextContent), Wait);
        // Ticking auto-admit must add the (host, peer) pair to the store.
        await Ui.Act(() => page.Find("[data-testid=auto-admit]").ChangeAsync(new() { Value = true }));
        page.WaitForAssertion(() => Assert.Contains((host.Id, peer.Id), Store.AutoAdmits), Wait);
        // Block asks for confirmation; the single danger button confirms it.
        await Ui.Act(() => page.Find("[data-testid=block]").ClickAsync(new()));
        await Ui.Act(() => page.FindAll(".btn-danger-solid").Single().ClickAsync(new()));
        page.WaitForAssertion(() => Assert.Empty(page.FindAll("[data-testid=collaborator-row]")), Wait);
        Assert.Contains(Store.Blocks, b => b.BlockerId == host.Id && b.BlockedId == peer.Id);
        // Blocking the peer also removes the auto-admit pair set earlier.
        Assert.DoesNotContain((host.Id, peer.Id), Store.AutoAdmits);
    }

    [Fact]
    public async Task J13_blocked_users_lists_the_blocks_and_unblocks()
    {
        var (blocker, blocked) = (server.NewUser("blocker"), server.NewUser("blocked"));
        // Seeds the block directly so the page has one row to show.
        lock (Store.Gate) Store.Blocks.Add((blocker.Id, blocked.Id, DateTimeOffset.UtcNow));

        await using var ctx = await ContextAsync(blocker);
        var page = ctx.Render<BlockedUsers>();
        page.WaitForAssertion(() => Assert.Contains(blocked.DisplayName, page.Find("[data-testid=blocked-row]").TextContent), Wait);
        await Ui.Act(() => page.Find("[data-testid=unblock]").ClickAsync(new()));
        // The primary button confirms the unblock.
        await Ui.Act(() => page.Find(".btn-primary").ClickAsync(new()));
        page.WaitForAssertion(() => Assert.Contains("You have not blocked anyone", page.Markup), Wait);
        // Checked through the account API as well, so the block is gone server-side and not only
        // from the page.
        Assert.Empty(await ctx.Services.GetRequiredService<IAccountApi>().GetBlockedUsersAsync());
    }

    [Fact]
    public async Task J14_assignments_shows_the_trainees_class_assignments_and_attempts()
    {
        var u = server.NewUser("student");
        var row = Enrol(u);
        // One session tied to the enrolled row, which the page must count as "1 attempt".
        lock (Store.Gate) Store.Sessions.Add(new StubSessionRecord { OwnerId = u.Id, AssignmentScenarioId = row.Id, ScenarioName = "Arrivals" });

        await using var ctx = await ContextAsync(u);
        var page = ctx.Render<Assignments>();
        page.WaitForAssertion(() =>
        {
            Assert.Contains("Class " + u.DisplayName, page.Find(".class-section-title").TextContent);
            Assert.Contains("Week 1", page.Markup);
            Assert.Contains("1 attempt", page.Find(".list-row-sub").TextContent);
        }, Wait);
    }

    [Fact]
    public async Task The_top_bar_switches_a_class_member_to_organization_mode_where_home_shows_the_class_assignment()
    {
        var u = server.NewUser("switcher");
        u.HasSeenTutorial = true;
        Enrol(u);
        await using var ctx = await ContextAsync(u);
        // The layout is rendered with an empty Body because only its top bar is needed.
        var layout = ctx.Render<MainLayout>(p => p.Add(l => l.Body, _ => { }));
        // The button labelled "Personal mode" is the switch; pressing it must store the
        // organization-mode preference on the user.
        await Ui.Act(() => layout.FindAll("button").Single(b => b.TextContent.Trim() == "Personal mode").ClickAsync(new()));
        Assert.True(u.PreferOrganizationMode);

        var home = ctx.Render<Dashboard>();
        // In organization mode the dashboard's next-up item is the class assignment from Enrol.
        home.WaitForAssertion(() => Assert.Equal("Week 1", home.Find(".next-up-title").TextContent), Wait);
    }

    [Fact]
    public async Task Tutorial_starts_on_first_visit_walks_its_steps_and_is_recorded_when_skipped()
    {
        var u = server.NewUser("newcomer");
        await using var ctx = await ContextAsync(u);
        // The overlay is rendered before the dashboard and the navigation, so it is present when
        // /home is reached on the user's first visit.
        var overlay = ctx.Render<TutorialOverlay>();
        ctx.Render<Dashboard>();
        var nav = ctx.Services.GetRequiredService<NavigationManager>();
        nav.NavigateTo("/home");

        overlay.WaitForAssertion(() => Assert.Contains("Step 1 of", overlay.Markup), Wait);
        await Ui.Act(() => overlay.FindAll("button").Single(b => b.TextContent.Contains("Next")).ClickAsync(new()));
        // The Home step stays on the dashboard, which is where it points.
        overlay.WaitForAssertion(() => Assert.Contains("Step 2 of", overlay.Markup), Wait);
        // Advancing to step 2 leaves the address on /home.
        Assert.EndsWith("/home", nav.Uri);
        await Ui.Act(() => overlay.FindAll("button").Single(b => b.TextContent == "Skip").ClickAsync(new()));
        // After Skip the overlay renders nothing, and the tutorial is recorded on the user as
        // seen.
        overlay.WaitForAssertion(() => Assert.Empty(overlay.Markup.Trim()), Wait);
        overlay.WaitForAssertion(() => Assert.True(u.HasSeenTutorial), Wait);
    }

    [Fact]
    public async Task Tutorial_skips_a_step_already_done_but_waits_on_it_when_gone_back_to()
    {
        var u = server.NewUser("walker");
        await using var ctx = await ContextAsync(u);
        var tutorial = ctx.Services.GetRequiredService<TutorialService>();
        // Step "b" reports itself complete, so moving forward from "a" passes over it.
        await tutorial.StartAsync([new("a", "A", ""), new("b", "B", "", IsComplete: _ => true), new("c", "C", "")]);

        // From "a", NextAsync lands on "c" because "b" is already done.
        await tutorial.NextAsync();
        Assert.Equal("c", tutorial.CurrentStep?.Key);
        // Going back stops on "b" even though it is complete, and the tour then waits for a manual
        // advance.
        await tutorial.PreviousAsync();
        Assert.Equal("b", tutorial.CurrentStep?.Key);
        Assert.True(tutorial.AwaitingManualAdvance);
    }

    [Fact]
    public void The_approach_step_waits_for_the_seat_and_not_for_a_selected_aircraft()
    {
        // Built with a null dependency; only aircraft selection and the step's IsComplete check
        // are exercised.
        var sim = new ActiveSimulationService(null!);
        sim.SetSelectedAircraft("DLH4AB");
        var step = TutorialContent.BuildSteps(false, false).Single(s => s.Key == "take-approach-seat");
        // An aircraft is selected but no seat is held, so the seat step must still be incomplete.
        Assert.False(step.IsComplete!(sim));
    }

    /// <summary>
    /// Rows trace the quota display: no limit with 1 owned shows "1" and "Unlimited"; limit 0 shows
    /// "0/0", reached; 2 of 4 is not reached; 3 of 4 is almost reached with a warning badge.
    /// </summary>
    [Theory]
    [InlineData(null, 1, "1", "Unlimited", "badge-success")]
    [InlineData(0, 0, "0/0", "Quota reached", "badge-danger")]
    [InlineData(4, 2, "2/4", "Quota not reached", "badge-success")]
    [InlineData(4, 3, "3/4", "Quota almost reached", "badge-warning")]
    public async Task Dashboard_shows_each_quota_against_its_tier_limit(int? limit, int owned, string count, string text, string badge)
    {
        // Tier limits are a JSON object keyed by resource name; a null value is the unlimited
        // case.
        var limits = JsonSerializer.SerializeToElement(new Dictionary<string, int?> { ["Area"] = limit });
        var tier = new TierDto(Guid.NewGuid(), "Test tier", false, false, false, "", 9, limits, [], "price_test");
        lock (Store.Gate) Store.Tiers.Add(tier);
        // The user is placed on the test tier so the dashboard measures areas against its limit.
        var u = server.NewUser("quota", tierId: tier.Id);
        u.HasSeenTutorial = true;
        // Areas are created through the HTTP API as the user, so the server counts them as owned.
        var http = await server.ClientAsync(Login(u));
        for (var i = 0; i < owned; i++)
        {
            (await http.PostAsJsonAsync("api/areas", new UpsertAreaRequest("Area " + i, false), ApiClientBase.Json)).EnsureSuccessStatusCode();
        }

        await using var ctx = await ContextAsync(u);
        var page = ctx.Render<Dashboard>();
        page.WaitForAssertion(() =>
        {
            // Picks the quota row whose text mentions Areas; Single fails if none or several
            // match.
            var area = page.FindAll(".home-quota-list li").Single(li => li.TextContent.Contains("Areas"));
            Assert.Equal(count, area.QuerySelector(".home-quota-count")!.TextContent);
            Assert.Equal(text, area.QuerySelector("." + badge)!.TextContent);
        }, Wait);
    }

    /// <summary>
    /// Each notice type maps to its own icon, and the card's CSS class is "notice-card-" plus the
    /// type in lower case, e.g. Maintenance gives notice-card-maintenance.
    /// </summary>
    [Theory]
    [InlineData(NoticeType.Information, "ℹ️")]
    [InlineData(NoticeType.Maintenance, "🔧")]
    [InlineData(NoticeType.Warning, "⚠️")]
    [InlineData(NoticeType.Disruption, "🚨")]
    public async Task A_notice_shows_the_icon_and_style_of_its_type(NoticeType type, string icon)
    {
        // A plain context is enough: the card is rendered from a DTO with no server behind it.
        await using var ctx = new BunitContext();
        var card = ctx.Render<NoticeCard>(p => p.Add(c => c.Notice,
            new NoticeDto(Guid.NewGuid(), "Title", "Body", type, "Admin", DateTimeOffset.UtcNow, true)));
        Assert.Equal(icon, card.Find(".notice-card-icon").TextContent);
        Assert.Contains("notice-card-" + type.ToString().ToLowerInvariant(), card.Find(".notice-card").ClassName);
    }
}
