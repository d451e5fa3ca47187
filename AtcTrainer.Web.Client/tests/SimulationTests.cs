/*
 * Tests simulation rules with in-memory doubles and simulation pages against the stub server.
 * SimulationRulesTests plugs RecordingHub, an ISimulationHub that records each invocation and
 * answers from a script, into ActiveSimulationService through a factory; HostedAsync connects as
 * host and selects DLH4AB, so command tests begin from a joined session with an aircraft chosen.
 * The same class checks static helpers for join links, throttle messages and capacity words
 * directly. SimulationPageTests renders real pages, giving each context a TestHubFactory with the
 * user's cookie so the service reaches the stub hub as that user, and stores a scenario through
 * the world editor API first.
 */
using System.Net.Http.Json;
using AtcTrainer.Contracts.Capacity;
using AtcTrainer.Contracts.Enums;
using AtcTrainer.Contracts.Ground;
using AtcTrainer.Contracts.Scenarios;
using AtcTrainer.Contracts.Simulation;
using AtcTrainer.Web.Client.Services;
using AtcTrainer.Web.Client.Services.Api;
using AtcTrainer.Web.Client.Shared.Simulator;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.SignalR;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;

namespace AtcTrainer.Web.Client.Tests;

/// <summary>The rules the simulation jobs rest on: command entry, join links, throttle, invites, asks, push-to-talk, capacity.</summary>
public class SimulationRulesTests
{
    /// <summary>A hub double: answers CreateSession with an empty session, records every call, and lets a test script the rest.</summary>
    private sealed class RecordingHub(Func<string, object?[], object?> answer) : ISimulationHub
    {
        /// <summary>
        /// Holds every invocation in order, including the CreateSession sent while connecting,
        /// which command tests filter out.
        /// </summary>
        public List<(string Method, object?[] Args)> Calls { get; } = [];
        /// <summary>
        /// Always reports Connected, whatever the service has done.
        /// </summary>
        public HubConnectionState State => HubConnectionState.Connected;
        /// <summary>
        /// Handlers are accepted but never called, so no server pushes reach the service under
        /// test.
        /// </summary>
        public IDisposable On<T>(string method, Action<T> handler) => new Nothing();
        public Task StartAsync(CancellationToken cancellationToken = default) => Task.CompletedTask;
        /// <summary>
        /// The non-generic and cancellable overloads both forward to the generic one, so each call
        /// is recorded once; the token is ignored.
        /// </summary>
        public Task InvokeAsync(string method, params object?[] args) => InvokeAsync<object?>(method, args);
        public Task<T> InvokeAsync<T>(string method, object?[] args, CancellationToken cancellationToken) => InvokeAsync<T>(method, args);
        public Task<T> InvokeAsync<T>(string method, params object?[] args)
        {
            Calls.Add((method, args));
            // CreateSession always gets an empty joined session, whatever the script says; every
            // other method is answered by the script, and a script that throws makes this method
            // throw to its caller.
            var result = method == "CreateSession" ? Joined() : answer(method, args);
            // A null answer casts to null for a reference T; a script must return an instance of
            // the type the caller asks for.
            return Task.FromResult((T)result!);
        }
        public ValueTask DisposeAsync() => ValueTask.CompletedTask;
#pragma warning disable CS0067
        public event Func<string?, Task>? Reconnected;
        public event Func<Exception?, Task>? Reconnecting;
        public event Func<Exception?, Task>? Closed;
#pragma warning restore CS0067
        private sealed class Nothing : IDisposable { public void Dispose() { } }

        /// <summary>
        /// Session code "ABC123" with empty seats, lists and snapshot, so a host starts with no
        /// aircraft and no other members.
        /// </summary>
        private static SessionJoinedDto Joined() => new(Guid.NewGuid(), "ABC123", Guid.NewGuid(),
            new SeatsDto([], []), new SessionSettingsDto(false), null!, false, true, [], [], [], [], [],
            new SimulationSnapshotDto(0, 0, [], []), [], [], [], Authority: new SessionAuthorityDto(true, true));
    }

    /// <summary>
    /// Hands out the same hub on every Create, so the test keeps a reference to the very double the
    /// service calls.
    /// </summary>
    private sealed class HubFactory(ISimulationHub hub) : ISimulationHubFactory
    {
        public ISimulationHub Create() => hub;
    }

    /// <summary>
    /// Without a script every non-CreateSession call answers null.
    /// </summary>
    private static async Task<(SimulatorUiState State, RecordingHub Hub)> HostedAsync(Func<string, object?[], object?>? answer = null)
    {
        var hub = new RecordingHub(answer ?? ((_, _) => null));
        var sim = new ActiveSimulationService(null!, new HubFactory(hub));
        // A scenario id with no join code takes the hosting path; the refusal tests show
        // CreateSession is then the only recorded call.
        await sim.EnsureConnectedAsync(Guid.NewGuid(), null);
        var state = new SimulatorUiState(sim);
        // DLH4AB is the callsign each command test expects as the first argument.
        state.SelectAircraft("DLH4AB");
        return (state, hub);
    }

    /// <summary>
    /// Rows trace the numpad: FL "120" becomes 12000 ft with False in the last argument, while FL
    /// "5000" is passed as 5000 with True; a tower handoff sends "Tower" and an empty third
    /// argument.
    /// </summary>
    [Theory]
    [InlineData("FL", "120", "SetTargetAltitude", "DLH4AB|12000|False")]
    [InlineData("FL", "5000", "SetTargetAltitude", "DLH4AB|5000|True")]
    [InlineData("HDG", "270", "SetTargetHeading", "DLH4AB|270")]
    [InlineData("SPD", "220", "SetTargetSpeed", "DLH4AB|220")]
    [InlineData("HO_TOWER", "", "SetController", "DLH4AB|Tower|")]
    public async Task Numpad_entries_reach_the_hub_as_commands(string action, string digits, string method, string args)
    {
        var (state, hub) = await HostedAsync();
        state.Commands.PressAction(action);
        foreach (var d in digits) state.Commands.PressDigit(d.ToString());
        await state.Commands.ExecuteAsync();

        Assert.Null(state.CommandError);
        var call = Assert.Single(hub.Calls, c => c.Method == method);
        // Arguments are joined with the invariant culture, so booleans appear as True or False and
        // numbers without separators.
        Assert.Equal(args, string.Join("|", call.Args.Select(a => Convert.ToString(a, System.Globalization.CultureInfo.InvariantCulture))));
        // A successful command clears the entry.
        Assert.Null(state.Commands.Action);
    }

    /// <summary>
    /// Range checks from the rows: heading 370 is over 360, speeds 99 and 80 are under 100, 260 is
    /// over 250, and FL "60001" is read as 60001 ft, over 60000.
    /// </summary>
    [Theory]
    [InlineData("HDG", "370", "Heading must be 0-360°")]
    [InlineData("SPD", "099", "Speed min 100")]
    [InlineData("SPD", "80", "Speed min 100")]
    [InlineData("SPD", "260", "Speed max 250")]
    [InlineData("FL", "60001", "Altitude max 60000 ft")]
    [InlineData("DIR", "1", "Select a command type first")]
    [InlineData("HDG", "", "Incomplete command")]
    public async Task Malformed_entries_are_refused_with_the_consoles_message(string action, string digits, string message)
    {
        var (state, hub) = await HostedAsync();
        state.Commands.PressAction(action);
        foreach (var d in digits) state.Commands.PressDigit(d.ToString());
        // Validation may already report while keys are pressed; ExecuteAsync is only run when no
        // error is showing yet.
        if (state.CommandError is null) await state.Commands.ExecuteAsync();

        Assert.Equal(message, state.CommandError);
        // A refused entry must send nothing to the hub beyond the session creation.
        Assert.DoesNotContain(hub.Calls, c => c.Method != "CreateSession");
    }

    [Fact]
    public async Task A_command_the_hub_refuses_keeps_the_entry_and_shows_the_servers_words()
    {
        // Refusals arrive as "code|text"; only the text after the bar is shown.
        var (state, _) = await HostedAsync((_, _) => throw new HubException("not_found|No aircraft DLH4AB."));
        state.Commands.PressAction("HDG");
        state.Commands.PressDigit("9");
        await state.Commands.ExecuteAsync();

        Assert.Equal("No aircraft DLH4AB.", state.CommandError);
        // The refused entry stays as typed so it can be corrected and sent again.
        Assert.Equal(("HDG", "9"), (state.Commands.Action, state.Commands.Value));
    }

    /// <summary>
    /// Rows trace the join fragment: the key matches in any case, percent-decoded spaces around the
    /// code are trimmed, a hyphen (also as %2D) is rejected, and empty, other-key and 33-character
    /// codes all fail.
    /// </summary>
    [Theory]
    [InlineData("#join=AB12", true, "AB12")]
    [InlineData("#JOIN=ab12", true, "ab12")]
    [InlineData("#join=%20AB12%20", true, "AB12")]
    [InlineData("#join=AB-12", false, "")]
    [InlineData("#join=%41B%2D1", false, "")]
    [InlineData("#join=", false, "")]
    [InlineData("#invite=AB12", false, "")]
    [InlineData("#join=ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456", false, "")]
    public void Join_fragments_yield_only_plain_codes(string fragment, bool ok, string code)
    {
        Assert.Equal((ok, code), (JoinFragment.TryRead(fragment, out var read), read));
    }

    [Fact]
    public void A_join_link_reads_back_to_its_code()
    {
        using var ctx = new Bunit.BunitContext();
        // A bUnit navigation manager supplies the base address the link is built on.
        var nav = new Bunit.TestDoubles.BunitNavigationManager(ctx);
        var link = JoinFragment.BuildLink(nav, "Q7X2");
        // Uri.Fragment keeps the leading "#", which TryRead accepts.
        Assert.True(JoinFragment.TryRead(new Uri(link).Fragment, out var code));
        Assert.Equal("Q7X2", code);
    }

    /// <summary>
    /// The wait is read from the sentence whether or not a code prefix precedes it, and the
    /// singular "second" is accepted; a number too large for int, an unrelated message or null
    /// gives null.
    /// </summary>
    [Theory]
    [InlineData("Too many failed attempts. Try again in 30 seconds.", 30)]
    [InlineData("Too many failed attempts. Try again in 1 second.", 1)]
    [InlineData("HubException: throttled|Too many failed attempts. Try again in 5 seconds.", 5)]
    [InlineData("Too many failed attempts. Try again in 99999999999 seconds.", null)]
    [InlineData("Wrong code.", null)]
    [InlineData(null, null)]
    public void The_join_throttle_wait_is_read_from_the_servers_words(string? message, int? seconds)
    {
        Assert.Equal(seconds, JoinThrottle.TryParseSeconds(message));
    }

    /// <summary>
    /// Success returns an invite and no message; a limit_reached refusal is replaced by the fixed
    /// InviteLimitMessage, and any other refusal shows the server's text.
    /// </summary>
    [Theory]
    [InlineData(null, null)]
    [InlineData("limit_reached|10 open invites", SimulatorSession.InviteLimitMessage)]
    [InlineData("forbidden|Only the host may invite.", "Only the host may invite.")]
    public async Task Invites_are_created_with_a_preset_lifetime_and_the_limit_is_told_plainly(string? refusal, string? error)
    {
        var (state, hub) = await HostedAsync((method, _) => refusal is null
            ? new CreatedInviteDto("t0k3n", null!)
            : throw new HubException(refusal));

        var (invite, message) = await state.Session.CreateInviteAsync(SessionInviteRules.DefaultLifetimeMinutes);

        Assert.Equal(error, message);
        Assert.Equal(refusal is null, invite is not null);
        // The chosen lifetime is sent as the first argument of CreateInvite.
        Assert.Equal(SessionInviteRules.DefaultLifetimeMinutes, hub.Calls.Single(c => c.Method == "CreateInvite").Args[0]);
    }

    /// <summary>
    /// Joining by code is refused with approval_required, so the service asks with RequestJoin;
    /// each reply status maps to a phase, a banned refusal to Banned and a too_many_pending refusal
    /// to Failed.
    /// </summary>
    [Theory]
    [InlineData("pending", null, AskPhase.Waiting)]
    [InlineData("denied", null, AskPhase.Denied)]
    [InlineData("banned", null, AskPhase.Banned)]
    [InlineData("expired", null, AskPhase.Expired)]
    [InlineData(null, "banned|You were blocked.", AskPhase.Banned)]
    [InlineData(null, "too_many_pending|Too many people are waiting.", AskPhase.Failed)]
    public async Task A_join_that_needs_approval_asks_and_ends_in_the_hosts_decision(string? status, string? refusal, AskPhase phase)
    {
        var hub = new RecordingHub((method, _) => method switch
        {
            "JoinSession" => throw new HubException("approval_required|The host admits newcomers."),
            "RequestJoin" when refusal is not null => throw new HubException(refusal),
            "RequestJoin" => new JoinDecisionDto(status!, null),
            _ => null,
        });
        var sim = new ActiveSimulationService(null!, new HubFactory(hub));

        await sim.EnsureConnectedAsync(null, "ABC123");

        Assert.Equal(phase, sim.Ask);
        // The connection is only kept while the ask is still waiting.
        Assert.Equal(phase == AskPhase.Waiting, sim.Hub is not null);
        Assert.Equal("ABC123", sim.AskCode);
    }

    [Fact]
    public async Task A_host_that_failed_is_created_again_when_the_same_scenario_is_retried()
    {
        // Every scripted call throws, so the assignment-based host creation fails on both
        // attempts.
        var hub = new RecordingHub((_, _) => throw new HubException("not_found|No such scenario."));
        var sim = new ActiveSimulationService(null!, new HubFactory(hub));
        var scenarioId = Guid.NewGuid();

        for (var attempt = 0; attempt < 2; attempt++)
            await Assert.ThrowsAsync<HubException>(() => sim.EnsureConnectedAsync(scenarioId, null, Guid.NewGuid()));
        // Two attempts must make two creation calls: a failed host attempt is not reused for the
        // same scenario.
        Assert.Equal(2, hub.Calls.Count(c => c.Method == "CreateSessionFromAssignment"));
    }

    /// <summary>
    /// Idle shows a keyboard hint when voice is available and a button hint when it is not;
    /// recording and processing get their own class and text.
    /// </summary>
    [Theory]
    [InlineData(PttState.Idle, true, "", "[SPACE] / HOLD — aircraft transmit")]
    [InlineData(PttState.Idle, false, "", "voice off — use the buttons")]
    [InlineData(PttState.Recording, true, "ptt-hint-recording", "recording…")]
    [InlineData(PttState.Processing, true, "ptt-hint-processing", "processing…")]
    public void The_push_to_talk_hint_follows_its_state(PttState ptt, bool voice, string cssClass, string text)
    {
        var capacity = new CapacityService(null!);
        // A ButtonOnly level is what turns voice off for the hint.
        if (!voice) capacity.Apply(new CapacityStatusDto(CapacityLevel.ButtonOnly, [], DateTimeOffset.UtcNow, true));
        // The factory holds no hub because nothing here connects.
        var state = new SimulatorUiState(new ActiveSimulationService(null!, new HubFactory(null!)), capacity) { PttState = ptt };

        Assert.Equal((cssClass, text), (state.Comms.PttHintClass, state.Comms.PttHintText));
    }

    /// <summary>
    /// Each level maps to its words, and an unavailable service shows the unavailability text even
    /// at Normal.
    /// </summary>
    [Theory]
    [InlineData(CapacityLevel.Normal, true, null)]
    [InlineData(CapacityLevel.ButtonOnly, true, CapacityText.ButtonOnly)]
    [InlineData(CapacityLevel.Full, true, CapacityText.Full)]
    [InlineData(CapacityLevel.Normal, false, CapacityText.SimulationUnavailable)]
    public void Capacity_words_follow_the_level_with_unavailability_first(CapacityLevel level, bool available, string? words)
    {
        Assert.Equal(words, CapacityText.For(new CapacityStatusDto(level, [], DateTimeOffset.UtcNow, available)));
    }

    /// <summary>
    /// Only the capacity_full code counts, even behind a "HubException: " prefix; the word
    /// "capacity" in another refusal does not.
    /// </summary>
    [Theory]
    [InlineData("HubException: capacity_full|Our servers are full.", true)]
    [InlineData("limit_reached|capacity is fine", false)]
    [InlineData(null, false)]
    public void A_full_refusal_is_known_by_its_code(string? message, bool full)
    {
        Assert.Equal(full, CapacityText.IsFullRefusal(message));
    }
}

/// <summary>Jobs J7–J9 through their pages, the program's own services and the stand-in hub.</summary>
public class SimulationPageTests(StubServer server) : IClassFixture<StubServer>
{
    /// <summary>
    /// The play page must list a stored scenario, show its single flow and link to hosting it by
    /// id.
    /// </summary>
    [Fact]
    public async Task J7_play_lists_a_stored_scenario_with_its_details_and_offers_to_host_it()
    {
        await using var ctx = await ContextAsync("trainee");
        var scenario = await StoreScenarioAsync(ctx, "Play test arrivals");

        var page = ctx.Render<Pages.Simulation>();
        page.WaitForAssertion(() => Assert.Contains("Play test arrivals", page.Markup), TimeSpan.FromSeconds(10));
        await Ui.Act(() => page.FindAll("button.list-row").Single(b => b.TextContent.Contains("Play test arrivals")).ClickAsync(new()));

        page.WaitForAssertion(() =>
        {
            Assert.Contains("1 flow", page.Find(".detail-grid").TextContent);
            Assert.Equal($"/simulator/host/{scenario.Id}", page.Find(".detail-actions a").GetAttribute("href"));
        }, TimeSpan.FromSeconds(10));
    }

    [Fact]
    public async Task J8_the_simulator_hosts_the_scenario_and_a_numpad_climb_shows_in_the_next_snapshots()
    {
        await using var ctx = await ContextAsync("admin");
        var scenario = await StoreScenarioAsync(ctx, "Simulator test arrivals");
        var nav = ctx.Services.GetRequiredService<NavigationManager>();
        var sim = ctx.Services.GetRequiredService<ActiveSimulationService>();

        // Rendering the simulator for a scenario moves the address to the live route straight
        // away.
        var page = ctx.Render<Pages.Simulator>(p => p.Add(s => s.ScenarioId, scenario.Id));
        Assert.EndsWith(ActiveSimulationService.LiveRoute, nav.Uri);
        // Polls until the stub hub's snapshot holds an aircraft; that aircraft is the one
        // commanded below.
        var first = await StubServer.UntilAsync(() => sim.LatestSnapshot?.Aircraft.FirstOrDefault());

        await Ui.Act(() => page.FindAll(".sim-toolbar button").Single(b => b.TextContent.Trim() == "Controller").ClickAsync(new()));
        await Ui.Act(() => page.FindAll("button.position-btn").Single(b => b.TextContent == "Approach").ClickAsync(new()));
        // Taking the Approach seat removes the banner that the numpad shows without a seat.
        page.WaitForAssertion(() => Assert.Empty(page.FindAll(".numpad-seat-banner")), TimeSpan.FromSeconds(10));
        await page.InvokeAsync(() => page.Instance.OnAircraftClicked(first.Callsign));
        page.WaitForAssertion(() => Assert.Contains(first.Callsign, page.Find(".flight-plan-header").TextContent), TimeSpan.FromSeconds(10));
        Assert.Contains("INFO A", page.Find(".atis-panel").TextContent);
        // FL then 1, 5, 0 then EXE should set a target of 15000 ft, which the next snapshots must
        // show.
        await Ui.Act(() => page.FindAll(".numpad-actions button").First(b => b.TextContent.Trim() == "FL").ClickAsync(new()));
        foreach (var digit in "150") await Ui.Act(() => page.FindAll("button.numpad-digit").Single(b => b.TextContent.Trim() == digit.ToString()).ClickAsync(new()));
        await Ui.Act(() => page.FindAll(".numpad-footer button").Single(b => b.TextContent.Trim() == "EXE").ClickAsync(new()));

        var climbing = await StubServer.UntilAsync(() => sim.LatestSnapshot?.Aircraft.FirstOrDefault(a => a.Callsign == first.Callsign && a.TargetAltitude == 15000));
        Assert.Null(page.FindAll(".form-alert.alert-error").FirstOrDefault());
        // Ending the session navigates to a replay page and drops the hub connection.
        await Ui.Act(() => page.FindAll("button").Single(b => b.TextContent.Contains("End Session")).ClickAsync(new()));
        await StubServer.UntilAsync(() => nav.Uri.Contains("/replay/") ? nav.Uri : null);
        Assert.Null(sim.Hub);
    }

    [Fact]
    public async Task A_session_on_an_airport_with_a_ground_layout_offers_the_tower_seat()
    {
        // The Tower seat is expected to be enabled once the scenario's airport has a ground
        // layout, here a three-point pavement shape beside the airport.
        await using var ctx = await ContextAsync("admin");
        var scenario = await StoreScenarioAsync(ctx, "Tower test arrivals");
        var world = ctx.Services.GetRequiredService<IWorldEditorApi>();
        var airport = (await world.GetAirportsAsync())!.First(a => a.AreaId == scenario.AreaId);
        using var layout = await world.CreateAsync("api/ground-layouts", new UpsertGroundLayoutRequest(airport.Id, "Apron", [new(GroundShapeKind.Pavement, "Apron 1", "", "#888888", 40,
            [new(airport.Latitude, airport.Longitude), new(airport.Latitude + .001, airport.Longitude), new(airport.Latitude, airport.Longitude + .001)])], false));
        layout.EnsureSuccessStatusCode();

        var page = ctx.Render<Pages.Simulator>(p => p.Add(s => s.ScenarioId, scenario.Id));
        await Ui.Act(() => page.FindAll(".sim-toolbar button").Single(b => b.TextContent.Trim() == "Controller").ClickAsync(new()));
        page.WaitForAssertion(() => Assert.False(page.FindAll("button.position-btn").Single(b => b.TextContent == "Tower").HasAttribute("disabled")), TimeSpan.FromSeconds(10));
        // Ends the session the page opened.
        await ctx.Services.GetRequiredService<ActiveSimulationService>().EndSessionAsync();
    }

    [Fact]
    public async Task A_client_on_another_protocol_is_told_the_servers_version()
    {
        await using var ctx = await ContextAsync("orgadmin");
        var scenario = await StoreScenarioAsync(ctx, "Protocol test arrivals");
        // A factory that connects one protocol version behind the server's.
        var sim = new ActiveSimulationService(null!, new TestHubFactory(server, await server.CookieAsync("orgadmin"), SimulationProtocol.Version - 1));
        await sim.EnsureConnectedAsync(scenario.Id, null);

        // The mismatch is reported after connecting, so the test polls for it rather than
        // expecting it at once.
        await StubServer.UntilAsync(() => sim.ProtocolMismatch ? "" : null);
        Assert.Equal(SimulationProtocol.Version, sim.ServerProtocolVersion);
        // Leaves so the session does not stay open.
        await sim.LeaveAsync();
    }

    [Fact]
    public async Task J9_an_invite_link_joins_the_second_user_into_the_hosts_session()
    {
        await using var host = await ContextAsync("orgadmin");
        var scenario = await StoreScenarioAsync(host, "Invite test arrivals");
        var hostSim = host.Services.GetRequiredService<ActiveSimulationService>();
        await hostSim.EnsureConnectedAsync(scenario.Id, null);
        // The host creates an invite with the default lifetime; its token goes in the guest's
        // address fragment.
        var invite = await hostSim.Hub!.InvokeAsync<CreatedInviteDto>("CreateInvite", SessionInviteRules.DefaultLifetimeMinutes);

        await using var guest = await ContextAsync("trainee");
        var nav = guest.Services.GetRequiredService<NavigationManager>();
        nav.NavigateTo("/simulator/join-invite#" + invite.Token);
        var page = guest.Render<Pages.JoinInvite>();
        // The primary button accepts the invite, after which the guest's service must hold the
        // host's session.
        await Ui.Act(() => page.Find("button.btn-primary").ClickAsync(new()));

        await StubServer.UntilAsync(() => nav.Uri.EndsWith(ActiveSimulationService.LiveRoute) ? nav.Uri : null);
        Assert.Equal(hostSim.SessionId, guest.Services.GetRequiredService<ActiveSimulationService>().SessionId);
        // The host ends the session after the check.
        await hostSim.EndSessionAsync();
    }

    /// <summary>A signed-in page context whose simulation service reaches the stand-in hub as the same user.</summary>
    private async Task<BunitContext> ContextAsync(string user)
    {
        // The cookie lets the hub connection authenticate as the same user as the page context.
        var ctx = await server.ContextAsync(user);
        var cookie = await server.CookieAsync(user);
        // Registered after the server's own services; the DI container resolves the last
        // registration, so this factory is the one used.
        ctx.Services.AddScoped<ISimulationHubFactory>(_ => new TestHubFactory(server, cookie));
        return ctx;
    }

    /// <summary>Stores a one-flow arrival scenario over the seeded area and route through the world editor's API.</summary>
    private static async Task<ScenarioDto> StoreScenarioAsync(BunitContext ctx, string name)
    {
        var world = ctx.Services.GetRequiredService<IWorldEditorApi>();
        // Uses the first seeded area and the first route in it.
        var area = (await world.GetAreasAsync())!.First();
        var route = (await world.GetRoutesAsync())!.First(r => r.AreaId == area.Id);
        using var created = await world.CreateAsync("api/scenarios", new UpsertScenarioRequest(area.Id, name, 30, 1, false, [], [], [],
            [new UpsertSpawnFlowRequest(route.Id, "Arrivals", FlowType.Arrival, 60, 2, 0)], []));
        created.EnsureSuccessStatusCode();
        // Read with the contracts' wire JSON options, the same ones the stored DTOs are written
        // with.
        return (await created.Content.ReadFromJsonAsync<ScenarioDto>(AtcTrainer.Contracts.Json.WireJson.Create()))!;
    }
}
