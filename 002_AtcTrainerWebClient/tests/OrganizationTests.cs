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

    private StubStore Store => server.Services.GetRequiredService<StubStore>();

    /// <summary>A page context signed in as the user; the pages keep their prerender hand-off in persistent state.</summary>
    private async Task<BunitContext> SignedInAsync(string user)
    {
        var ctx = await server.ContextAsync(user);
        ctx.AddBunitPersistentComponentState();
        return ctx;
    }

    /// <summary>A user of its own (password = name), so each test sees only its own sessions.</summary>
    private StubUser NewUser(string name, Guid? organizationId = null)
    {
        var user = new StubUser { Email = name + "@example.test", DisplayName = name, Password = name, OrganizationId = organizationId };
        lock (Store.Gate) { Store.Users.Add(user); }
        return user;
    }

    /// <summary>A played session as the stand-in hub records it: two aircraft, one of them given a command.</summary>
    private StubSessionRecord Played(StubUser owner, string scenario, int minutesAgo = 30, Guid? assignmentScenarioId = null)
    {
        var start = DateTimeOffset.UtcNow.AddMinutes(-minutesAgo);
        var rec = new StubSessionRecord { OwnerId = owner.Id, ScenarioName = scenario, StartedAt = start, EndedAt = start.AddMinutes(20), AssignmentScenarioId = assignmentScenarioId };
        rec.ParticipantIds.Add(owner.Id);
        rec.Callsigns.AddRange(["KLM123", "DLH4"]);
        rec.Commands.Add((start.AddSeconds(90), owner.Id, "KLM123", "ClimbTo", "FL120"));
        lock (Store.Gate) { Store.Sessions.Add(rec); }
        return rec;
    }

    [Fact]
    public async Task J10_history_lists_a_played_session_opens_its_report_and_deletes_it()
    {
        var user = NewUser("historian");
        var rec = Played(user, "Schiphol arrivals");
        await using var ctx = await SignedInAsync(user.Password);
        var page = ctx.Render<SimulationHistory>();
        page.WaitForAssertion(() => Assert.Contains("Schiphol arrivals", page.Markup), Wait);
        // One aircraft handled (+10), one never given a command (-10).
        Assert.Equal("0", page.Find(".list-row-meta").TextContent.Trim());

        page.FindAll("button").First(b => b.TextContent == "Report").Click();
        page.WaitForAssertion(() => Assert.Contains("DLH4 never given a command (-10)", page.Markup), Wait);

        page.Find(".row-menu-panel button").Click();
        page.FindAll("button").First(b => b.TextContent.StartsWith("Delete replay")).Click();
        page.WaitForAssertion(() => Assert.Contains("No sessions yet", page.Markup), Wait);
        lock (Store.Gate) { Assert.DoesNotContain(rec, Store.Sessions); }
    }

    [Fact]
    public async Task J11_replay_shows_the_sessions_commands_and_score()
    {
        var user = NewUser("replayer");
        var rec = Played(user, "Night departures");
        await using var ctx = await SignedInAsync(user.Password);
        var page = ctx.Render<Replay>(p => p.Add(r => r.SessionId, rec.Id));
        page.WaitForAssertion(() =>
        {
            Assert.Contains("KLM123: ClimbTo FL120", page.Find(".event-wheel").TextContent);
            Assert.Equal("0", page.Find(".score-total").TextContent);
            Assert.Contains("KLM123 handled", page.Markup);
        }, Wait);
        Assert.Equal("1 / 2", page.Find(".scrub-label").TextContent.Trim());
    }

    [Theory]
    [InlineData(30, "", 25, "Page 1 of 2")]
    [InlineData(30, "  PATTERN 1 ", 11, "Page 1 of 1")] // "Pattern 1", "Pattern 10" … "Pattern 19"
    [InlineData(3, "nothing like it", 0, null)]
    public async Task History_filters_by_scenario_name_and_pages_by_25(int played, string filter, int rows, string? pager)
    {
        var user = NewUser("filter" + Guid.NewGuid().ToString("N")[..8]);
        for (var i = 0; i < played; i++) Played(user, $"Pattern {i}", minutesAgo: 100 + i);
        await using var ctx = await SignedInAsync(user.Password);
        var page = ctx.Render<SimulationHistory>();
        page.WaitForAssertion(() => Assert.Contains("Pattern 0", page.Markup), Wait);
        page.Find("input.filter-input").Input(filter);
        Assert.Equal(rows, page.FindAll(".list-row").Count);
        if (pager is null) Assert.Contains("No sessions match", page.Markup);
        else Assert.Contains(pager, page.Markup);
    }
}
