using AtcTrainer.Contracts.Simulation;
using AtcTrainer.Web.Client.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.JSInterop;

namespace AtcTrainer.Web.Client.Shared.Simulator;

/// <summary>
/// Per-page-instance UI state for <c>Simulators.razor</c>'s radar-panel region.
/// One live radar screen per page instance: the lone owner of every property
/// here. The Radar/Commands/Comms/Session seams hang off this class and
/// reach shared state through it.
/// </summary>
public sealed class SimulatorUiState
{
    // The reason string renders as the ATIS card's hover title; the
    // menu's denied empty state renders the same constant, so the
    // wording can't diverge.
    public const string AtisDeniedReason = "Only the host or a seated controller can change the ATIS. Take a seat in the Controller menu first.";

    // Scope range in NM.
    public double RangeNm { get; set; } = 60;

    /// <summary>
    /// The optional services default to null so test helpers can build the state with only the
    /// simulation service.
    /// </summary>
    public SimulatorUiState(
        ActiveSimulationService sim,
        CapacityService? capacity = null,
        ViewPreferencesStore? viewStore = null)
    {
        Sim = sim;
        Capacity = capacity;
        ViewStore = viewStore;
        // The four seams are built last, after Sim, Capacity and ViewStore are set, because each
        // one reaches shared state back through this instance.
        Radar = new SimulatorRadar(this);
        Commands = new SimulatorCommands(this);
        Comms = new SimulatorComms(this);
        Session = new SimulatorSession(this);
    }

    // The owner of the hub connection and the live screen's model: crew,
    // feed, ownership, clock, rules, traffic.
    public ActiveSimulationService Sim { get; }

    // Display-only view preferences (join-code reveal); never trusted for entitlement.
    public ViewPreferencesStore? ViewStore { get; }

    // Null under test helpers that don't build a Capacity service; treated
    // as "voice available".
    public CapacityService? Capacity { get; }

    /// <summary>True unless live voice is paused for a newly created session because
    /// our servers are busy. Default true so tests that don't wire up the
    /// Capacity service keep the existing voice behaviour.</summary>
    public bool VoiceAvailable => Capacity?.VoiceAvailable ?? true;

    // The radar-screen seam; read by the controller strip, the panel, and
    // the canvas through State.Radar.*.
    public SimulatorRadar Radar { get; }

    // The command-issue seam: tactical command dispatch and the command
    // draft that SelectAircraft resets.
    public SimulatorCommands Commands { get; }

    // The comms seam: PTT hint, the phone and direct-line buttons, and the
    // coordination channel.
    public SimulatorComms Comms { get; }

    // The session seam: join/create, seat claim and release, rules, ATIS
    // and the end-session flow.
    public SimulatorSession Session { get; }

    // Re-render request: a state change owned here is done, so the host
    // page re-renders for it.
    public event Action? Changed;
    /// <summary>
    /// Handlers run synchronously on the caller's thread; with no subscriber the call does nothing.
    /// </summary>
    public void NotifyChanged() => Changed?.Invoke();

    // JS modules and element references the page binds once rendered.
    public IJSObjectReference? RadarModule { get; set; }
    public IJSObjectReference? PttModule { get; set; }
    public IJSObjectReference? CommsModule { get; set; }
    public ElementReference CanvasElement { get; set; }
    public ElementReference ShellElement { get; set; }

    // The signed-in user's id; null while it is not known.
    public Guid? MyUserId { get; set; }

    public PeerVoiceService? PeerVoice { get; set; }

    public string? SelectedCallsign { get; private set; }

    // Start-up failure (connect/join/disabled): shown in a dialog with OK
    // (cleared on retry / next start). Distinct from the in-game clock banner.
    public string? StartError { get; set; }

    // Offers a "Retry" when an auto-reconnect was refused. Null until the
    // page wires it up.
    public Func<Task>? RetryConnect { get; set; }

    /// <summary>Whole seconds to keep the Join button disabled: the
    /// server's rejected-join throttle cooldown, off the client's own
    /// (clock-skew-proof) clock. 0 once it lapsed.</summary>
    public int JoinLockoutSeconds
    {
        get
        {
            if (Sim.JoinLockedUntil is not { } until) return 0;
            // Ceiling rounds a partial second up, so 0.2 s left still shows 1 and the button
            // unlocks only at 0; Max clamps a lapsed deadline to 0 instead of a negative count.
            return Math.Max(0, (int)Math.Ceiling((until - Sim.Time.GetUtcNow()).TotalSeconds));
        }
    }

    // Modeless notice (an invalid link, a refused readback) shown by the
    // shared hubMessage component.
    public string? CommandError { get; set; }
    /// <summary>
    /// A transient, positive outcome (e.g. a readback cancelled) shown by the
    /// same hubMessage component as CommandError.
    /// </summary>
    public string? CommandNotice { get; set; }

    // Two-stage End confirm (destructive): the first click arms it.
    public bool EndingSession { get; set; }

    public bool IsFullscreen { get; set; }

    public PttState PttState { get; set; }

    // The toolbar menu that is open, or null; opening one closes any other.
    public string? OpenToolbarMenu { get; set; }

    public void ToggleToolbarMenu(string name)
    {
        // Clicking the open menu's name closes it; any other name replaces it, so at most one menu
        // is open.
        OpenToolbarMenu = OpenToolbarMenu == name ? null : name;
    }

    public string? ActiveTool { get; set; }

    // The radar view's centre.
    public double CenterLat { get; set; }
    public double CenterLon { get; set; }

    // The seated sim page still reaches the hub through this facade property.
    public ISimulationHub Hub => Sim.Hub;
    /// <summary>
    /// A null hub compares as not equal to Connected, so this is false before a connection exists.
    /// </summary>
    public bool IsConnected => Hub?.State == HubConnectionState.Connected;

    // The callsigns this client has claimed (empty == spectating), one
    // per held seat; mirrored from the sim's callsign->owner map.
    public List<string> MyPositions => MyUserId is { } myId
        ? [.. Sim.Seats
            .Where(kv => kv.Value == myId)
            .Select(kv => kv.Key)]
        : [];

    // The families of the held seats; a seat without a definition counts as
    // its own family.
    public List<string> MyFamilies => [.. MyPositions
        .Select(p => Sim.SeatDefinitions.FirstOrDefault(s => s.SeatName == p)?.Family ?? p)
        .Distinct()];

    // Rules are sim-wide (not seat ownership); the simulation decides who may set them.
    public bool CanSetRules => Sim.CanSetRules;

    // Moderation: kicking, proxy students, and instructing a seat they don't hold.
    public bool CanModerate => Sim.CanModerate;

    // The ATIS may be changed by anyone who may set rules or moderate, or by
    // anyone sitting at a position.
    public bool CanControlAtis => Sim.CanSetRules || Sim.CanModerate || MyPositions.Count > 0;

    /// <summary>
    /// A locked config names the instructor as the reason; otherwise the host is named.
    /// </summary>
    public string RulesDeniedReason => Sim.ConfigLocked
        ? "Set by your instructor"
        : "Only the host can change this";

    // Hover reason for the rules filter when denied.
    public string? RulesTitle => CanSetRules ? null : RulesDeniedReason;

    // Empty while allowed; the tab renders truthy titles with the
    // cursor-help affordance.
    public string? AtisTitle => CanControlAtis ? null : AtisDeniedReason;

    // The host or anyone holding a position may end the session.
    // Non-holders get the button disabled with this hover reason.
    public bool CanEndSession => Sim.IsHost || MyPositions.Count > 0;

    // Hover reason for the end-session button when denied - empty while
    // allowed.
    public string? EndSessionTitle => CanEndSession
        ? null
        : "Only the host can end this session.";

    public bool PeopleOpen { get; set; }

    // The selected aircraft in the latest snapshot, or null.
    public AircraftSnapshotDto? SelectedAircraft =>
        Sim.LatestSnapshot?.Aircraft.FirstOrDefault(a => a.Callsign == SelectedCallsign);

    // The selected aircraft type's top speed; 250 kt when it is unknown.
    public double SelectedAircraftMaxSpeedKt =>
        Sim.AircraftTypes.FirstOrDefault(t => t.Code == SelectedAircraft?.AircraftType)?.MaxSpeedKt ?? 250;

    /// <summary>The user's gesture selects a new target: reset the command draft,
    /// and only that - every unrelated in-progress panel state keeps its own
    /// values across the change.</summary>
    public void SelectAircraft(string callsign)
    {
        // The local selection is set before the sim is told and the draft cleared, so the
        // re-render sees the new target with an empty draft.
        SelectedCallsign = callsign;
        Sim.SetSelectedAircraft(callsign);
        Commands.Clear();
        NotifyChanged();
    }

    // A hub refusal reaching a client surfaces as a HubException whose
    // message embeds the server text; that text is shown. Other client
    // errors show their raw message as-is.
    public static string ExtractServerErrorMessage(Exception ex)
    {
        // The capacity refusal is checked first so it wins over any parsed hub reason.
        if (CapacityText.IsFullRefusal(ex.Message))
            return "Our servers are full. Please come back in a few minutes; sessions already running are not affected.";
        var (reason, text) = HubError.Parse(ex.Message);
        if (reason == "audience")
            // This browser's audience does not match the session; say so.
            return AudienceRefusalText(text);
        // A parsed reason or a HubException marker means the message carries server text, which is
        // shown; only other errors keep the raw message.
        if (reason != null || ex.Message.Contains("HubException: ", StringComparison.Ordinal))
            return text;
        return ex.Message;
    }

    // The one wording for an audience refusal. The server's own text wins when it sends one.
    public static string AudienceRefusalText(string? serverText)
        => string.IsNullOrWhiteSpace(serverText)
            ? "This session is limited to a group you are not part of."
            : serverText;
}
