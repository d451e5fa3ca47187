/*
 * Keeps one live simulation hub connection for the client and a local copy of the session state
 * the server sends over it. A page calls EnsureConnectedAsync or TryResumeAsync. Either one builds
 * a connection through CreateWiredHub, calls a create, join, redeem or resume method, and copies
 * the returned SessionJoinedDto into properties through ApplyJoined. After that, server pushes
 * overwrite single properties and raise Changed. When a code join needs host approval, the Ask
 * fields track a request exchange on that same connection until it is admitted, refused, expires
 * or is cancelled. Leaving, ending, cancelling, removal and a failed resume all clear the session
 * through Reset, which sets Hub to null and so makes IsActive false.
 */
using AtcTrainer.Contracts.Capacity;
using AtcTrainer.Contracts.Enums;
using AtcTrainer.Contracts.Simulation;
using Microsoft.AspNetCore.Components;
using HubState = Microsoft.AspNetCore.SignalR.Client.HubConnectionState;

namespace AtcTrainer.Web.Client.Services;

public class ActiveSimulationService
{
    /// <summary>
    /// Optional. When it is null, full refusals and capacity pushes are dropped through the
    /// null-conditional calls.
    /// </summary>
    private readonly CapacityService? capacityService;
    /// <summary>
    /// Defaults to a SignalR factory built from the NavigationManager, so the only required
    /// dependency is navigation.
    /// </summary>
    private readonly ISimulationHubFactory hubFactory;

    public ActiveSimulationService(
        NavigationManager nav,
        ISimulationHubFactory? hubFactory = null,
        CapacityService? capacity = null,
        TimeProvider? timeProvider = null)
    {
        capacityService = capacity;
        // Every deadline here reads this clock: the ask countdown and expiry, the join throttle
        // lock and the pending-request filter. A substituted TimeProvider therefore shifts all of
        // them together.
        Time = timeProvider ?? TimeProvider.System;
        this.hubFactory = hubFactory ?? new SignalRSimulationHubFactory(nav);
    }

    public TimeProvider Time { get; }

    /// <summary>
    /// ActiveRoute returns this path whenever a hub object exists, whether or not it is connected.
    /// </summary>
    public const string LiveRoute = "/simulator/live";
    /// <summary>
    /// The scenario id of the route that created the current session. MatchesRoute compares against
    /// it so revisiting that route does not create a second session. A failed create clears it, and
    /// so does Reset.
    /// </summary>
    private Guid? createdViaScenarioRouteId;
    /// <summary>
    /// The code the user entered with. For an invite, it is the session join code taken from the
    /// server reply, so a later visit to the plain code route still matches.
    /// </summary>
    private string? enteredViaCode;

    /// <summary>
    /// The two queue methods each fill one side: Code for a join, or ScenarioId with an optional
    /// assignment for hosting.
    /// </summary>
    public sealed record QueuedEntry(string? Code, Guid? ScenarioId, Guid? AssignmentScenarioId);

    /// <summary>
    /// A single slot, so a later QueueEntry or QueueHost overwrites an earlier one that was never
    /// taken.
    /// </summary>
    private QueuedEntry? queuedEntry;

    public void QueueEntry(string code) => queuedEntry = new QueuedEntry(code, null, null);
    public void QueueHost(Guid scenarioId, Guid? assignmentScenarioId) => queuedEntry = new QueuedEntry(null, scenarioId, assignmentScenarioId);
    /// <summary>
    /// Take-once: the entry is returned and cleared, so a second call returns null until something
    /// is queued again.
    /// </summary>
    public QueuedEntry? TakeQueuedEntry() { var q = queuedEntry; queuedEntry = null; return q; }

    /// <summary>
    /// Returns true at once when a hub object already exists, without checking its state. Otherwise
    /// it starts a fresh wired connection and asks the server to resume. Hub is set before the
    /// start, so IsActive is already true while the attempt runs.
    /// </summary>
    public async Task<bool> TryResumeAsync()
    {
        if (Hub is not null) return true;
        var hub = CreateWiredHub();
        Hub = hub;
        try
        {
            await hub.StartAsync();
            var joined = await hub.InvokeAsync<SessionJoinedDto?>("ResumeSessionAsync");
            if (joined is { } j)
            {
                ApplyJoined(j);
                Changed?.Invoke();
                return true;
            }
        }
        catch (Exception)
        {
        }
        // A null resume reply and any exception both end here. State is cleared and the unused
        // connection is disposed, and a disposal error is ignored.
        Reset();
        await DisposeQuietlyAsync(hub);
        Changed?.Invoke();
        return false;
    }

    public ISimulationHub? Hub { get; private set; }

    public Guid? SessionId { get; private set; }
    public Guid? ScenarioId { get; private set; }

    public string? JoinCode { get; private set; }

    public bool IsHost { get; private set; }

    public DateTimeOffset? JoinLockedUntil { get; private set; }

    public SimulationSnapshotDto? LatestSnapshot { get; private set; }
    /// <summary>
    /// Replaced as a whole by each ReceiveSeats push or join reply, never merged.
    /// </summary>
    public Dictionary<string, Guid?> Seats { get; private set; } = new();
    public Dictionary<Guid, string> DisplayNames { get; private set; } = new();
    public List<SeatDefinitionDto> SeatDefinitions { get; private set; } = [];
    public SessionSettingsDto Settings { get; private set; } = new(false);
    public ViewPreferences View { get; private set; } = ViewPreferences.Default;

    /// <summary>
    /// Only local: nothing is sent to the server. Reset keeps these preferences except the active
    /// runway ids.
    /// </summary>
    public void SetView(ViewPreferences view)
    {
        View = view;
        Changed?.Invoke();
    }

    /// <summary>
    /// Both authority flags are false. It stands in when a join reply carries no authority, and
    /// after Reset.
    /// </summary>
    private static readonly SessionAuthorityDto NoAuthority = new(false, false);

    public SessionAuthorityDto Authority { get; private set; } = NoAuthority;
    public bool CanSetRules => Authority.CanSetRules;
    public bool CanModerate => Authority.CanModerate;

    public SessionAccessDto? Access { get; private set; }
    /// <summary>
    /// With no access data, this reports Anyone.
    /// </summary>
    public JoinAudience Audience => Access?.Audience ?? JoinAudience.Anyone;
    /// <summary>
    /// Requests whose ExpiresAt is not later than now are hidden but stay in Access.Pending. The
    /// rest come oldest first in a new list on each read, and the list is empty when Access is
    /// null.
    /// </summary>
    public IReadOnlyList<JoinRequestDto> PendingRequests => Access?.Pending.Where(r => r.ExpiresAt > Time.GetUtcNow()).OrderBy(r => r.RequestedAt).ToList() ?? [];

    public RemovedDto? Removed { get; private set; }

    /// <summary>
    /// None means no request. Waiting means a request is in flight. Banned, Failed, Denied and
    /// Expired are outcomes that FinishAskAsync leaves in place until ClearAsk runs.
    /// </summary>
    public AskPhase Ask { get; private set; } = AskPhase.None;

    public string? AskMessage { get; private set; }

    /// <summary>Client-clock deadline for the local countdown and expiry check.</summary>
    public DateTimeOffset? AskExpiresAt { get; private set; }

    /// <summary>
    /// BeginAskAsync sets AskExpiresAt to the current time plus this lifetime.
    /// </summary>
    public static readonly TimeSpan AskLifetime = TimeSpan.FromMinutes(2);

    /// <summary>
    /// Extra wait before CheckAskExpiryAsync gives up locally. The countdown reads 0 at the
    /// two-minute mark, but the local expiry only fires five seconds later.
    /// </summary>
    private static readonly TimeSpan AskExpiryGrace = TimeSpan.FromSeconds(5);

    public string? AskCode { get; private set; }

    public SimConfigDto Config { get; private set; } = DefaultConfig;

    private static readonly SimConfigDto DefaultConfig = new(
        40, 5,
        40, 5,
        40, 3, 40, 4, 60, 30, false,
        2.0, 1000, 3.0, 0.0, 10.0, 2500.0, 4.0, 2.0, 2000.0, 4.0, 4.0, 4.0);

    public bool ConfigLocked { get; private set; }
    /// <summary>
    /// Starts true and Reset sets it back to true. Only a join reply or a ReceiveRunningState push
    /// changes it.
    /// </summary>
    public bool IsRunning { get; private set; } = true;

    public string? SelectedCallsign { get; private set; }

    public List<RegionSnapshotDto> Regions { get; private set; } = [];

    public List<WaypointSnapshotDto> Waypoints { get; private set; } = [];

    public List<RunwaySnapshotDto> Runways { get; private set; } = [];

    public List<GroundLayoutSnapshotDto> GroundLayouts { get; private set; } = [];

    public List<RouteSummaryDto> Routes { get; private set; } = [];

    public List<string> ApproachRouteNames { get; private set; } = [];

    public List<AircraftTypePerformanceDto> AircraftTypes { get; private set; } = [];

    public AtisDto? Atis { get; private set; }

    public AtisCapability HostAtisCapability { get; private set; } = AtisCapability.Fixed;

    public List<AtisAirportOptionDto> TrafficAirports { get; private set; } = [];

    /// <summary>
    /// Tracks only whether a hub object exists. A reconnecting or closed connection still counts as
    /// active until Reset runs.
    /// </summary>
    public bool IsActive => Hub is not null;
    /// <summary>
    /// Set by the ReceiveProtocolMismatch push and cleared only by Reset.
    /// </summary>
    public bool ProtocolMismatch { get; private set; }
    public int? ServerProtocolVersion { get; private set; }

    public string? ActiveRoute => IsActive ? LiveRoute : null;

    /// <summary>
    /// Carries no payload, so subscribers re-read the properties. It is raised after almost every
    /// state change, pushes included.
    /// </summary>
    public event Action? Changed;

    /// <summary>Fired with each announcement pushed to this session.</summary>
    public event Action<AnnouncementDto>? AnnouncementReceived;

    /// <summary>Fired with each radio call pushed to this session.</summary>
    public event Action<IncomingCallDto>? IncomingCallReceived;

    /// <summary>Fired with each admission request pushed to the host.</summary>
    public event Action<JoinRequestDto>? JoinRequestReceived;

    /// <summary>Fired from the push handler when this client's own request is admitted.</summary>
    public event Action? Entered;

    /// <summary>
    /// Only a connected hub can match. A scenario route matches the scenario that created the
    /// session. A code route matches the session JoinCode, the code used to enter, or, while a
    /// request is Waiting, the code being asked for. For example, waiting on AskCode "ABC" with
    /// route code "ABC" returns true, so the pending request is not restarted.
    /// </summary>
    private bool MatchesRoute(Guid? routeScenarioId, string? routeJoinCode)
    {
        if (Hub is not null && Hub.State == HubState.Connected)
        {
            if (routeScenarioId.HasValue && createdViaScenarioRouteId == routeScenarioId) return true;
            if (routeJoinCode is not null && (JoinCode == routeJoinCode || enteredViaCode == routeJoinCode || (Ask == AskPhase.Waiting && AskCode == routeJoinCode))) return true;
        }
        return false;
    }

    /// <summary>
    /// An invite always forces a new connection. Otherwise a matching route returns early, and any
    /// other existing hub is left through LeaveAsync, which sends StopSession, before a new one is
    /// started.
    /// </summary>
    public async Task EnsureConnectedAsync(Guid? routeScenarioId, string? routeJoinCode, Guid? assignmentScenarioId = null, string? inviteToken = null)
    {
        if (inviteToken is null && MatchesRoute(routeScenarioId, routeJoinCode))
            return;

        if (Hub is not null)
            await LeaveAsync();

        createdViaScenarioRouteId = routeScenarioId;
        // Clears the previous removal notice and ask outcome so they do not carry over into this
        // attempt.
        Removed = null;
        ClearAsk();

        var hub = CreateWiredHub();
        Hub = hub;
        // The start sits outside the try, so a start failure propagates without throttle or
        // capacity handling and leaves Hub set.
        await hub.StartAsync();

        SessionJoinedDto joined;
        try
        {
            // The server method is chosen by precedence: invite, then join code, then assignment,
            // then plain create. The last two need routeScenarioId to have a value.
            joined = inviteToken is not null ? await hub.InvokeAsync<SessionJoinedDto>("RedeemInvite", inviteToken)
                : routeJoinCode is not null ? await hub.InvokeAsync<SessionJoinedDto>("JoinSession", routeJoinCode)
                : assignmentScenarioId.HasValue ? await hub.InvokeAsync<SessionJoinedDto>("CreateSessionFromAssignment", routeScenarioId!.Value, assignmentScenarioId.Value)
                : await hub.InvokeAsync<SessionJoinedDto>("CreateSession", routeScenarioId!.Value);
        }
        catch (Exception ex) when (routeJoinCode is not null && HubError.Parse(ex.Message).Code == "approval_required")
        {
            // Only code joins can switch to approval. The request runs on this same connection,
            // and the method returns without throwing.
            await BeginAskAsync(hub, routeJoinCode);
            return;
        }
        catch (Exception ex)
        {
            // Throttle refusals carry their own wait; surface it locally for
            // the countdown.
            NoteJoinThrottle(ex.Message);
            // A refusal because the service is full is passed to the capacity service.
            if (CapacityText.IsFullRefusal(ex.Message))
                capacityService?.NoteFull();
            // On failure Hub stays set to the started connection; callers see the exception. The
            // route id is dropped, so a retry for the same scenario creates the session again.
            createdViaScenarioRouteId = null;
            throw;
        }

        ApplyJoined(joined);
        // True only for the two create paths, never for a code join or an invite.
        IsHost = routeJoinCode is null && inviteToken is null;
        enteredViaCode = inviteToken is not null ? joined.JoinCode : routeJoinCode;
        Changed?.Invoke();
    }

    /// <summary>The hub connection with every client-side subscription wired: snapshot pushes land in shared state, the rest reach the page via events.</summary>
    private ISimulationHub CreateWiredHub()
    {
        // Each push handler writes into this service's properties or raises one of its events. The
        // connection lifecycle events re-resume the session after a reconnect.
        var hub = hubFactory.Create();
        hub.On<SimulationSnapshotDto>("ReceiveSnapshot", snapshot =>
        {
            LatestSnapshot = snapshot;
            Changed?.Invoke();
        });
        hub.On<SeatsDto>("ReceiveSeats", dto =>
        {
            Seats = dto.Seats;
            DisplayNames = dto.DisplayNames;
            Changed?.Invoke();
        });
        hub.On<SessionSettingsDto>("ReceiveSessionSettings", dto =>
        {
            Settings = dto;
            Changed?.Invoke();
        });
        hub.On<SimConfigDto>("ReceiveSimConfig", dto =>
        {
            Config = dto;
            Changed?.Invoke();
        });
        hub.On<bool>("ReceiveRunningState", running =>
        {
            IsRunning = running;
            Changed?.Invoke();
        });
        hub.On<AtisDto>("ReceiveAtis", dto =>
        {
            Atis = dto;
            Changed?.Invoke();
        });

        // Admission-control pushes.
        hub.On<SessionAccessDto>("ReceiveAccess", dto =>
        {
            Access = dto;
            // An empty code in the push keeps the JoinCode already known.
            if (!string.IsNullOrEmpty(dto.JoinCode)) JoinCode = dto.JoinCode;
            Changed?.Invoke();
        });
        hub.On<JoinRequestDto>("ReceiveJoinRequest", dto =>
        {
            // Merge this request into the existing roster, replacing any
            // earlier one from the same user.
            var access = Access ?? new SessionAccessDto(JoinPolicy.Ask, JoinCode ?? "", [], [], JoinAudience.Anyone);
            Access = access with
            {
                Pending = new List<JoinRequestDto>(access.Pending.Where(r => r.UserId != dto.UserId)) { dto }
            };
            JoinRequestReceived?.Invoke(dto);
            Changed?.Invoke();
        });
        // Not awaited. The captured hub lets ApplyDecisionAsync ignore decisions that arrive on a
        // connection that has since been replaced.
        hub.On<JoinDecisionDto>("ReceiveJoinDecision", dto => _ = ApplyDecisionAsync(hub, dto, fromPush: true));
        hub.On<RemovedDto>("ReceiveRemoved", dto => _ = ApplyRemovedAsync(hub, dto));
        hub.On<SessionAuthorityDto>("ReceiveAuthority", dto =>
        {
            Authority = dto;
            Changed?.Invoke();
        });
        // Capacity pushes go only to the capacity service and do not raise Changed here.
        hub.On<CapacityStatusDto>("ReceiveCapacity", dto => capacityService?.Apply(dto));
        hub.On<AnnouncementDto>("ReceiveAnnouncement", dto =>
        {
            AnnouncementReceived?.Invoke(dto);
        });
        hub.On<IncomingCallDto>("ReceiveIncomingCall", dto =>
        {
            IncomingCallReceived?.Invoke(dto);
        });
        hub.On<int>("ReceiveProtocolMismatch", serverVersion =>
        {
            ProtocolMismatch = true;
            ServerProtocolVersion = serverVersion;
            Changed?.Invoke();
        });
        // While a request is Waiting there is no session to resume, so only a redraw is signalled.
        // Otherwise a null resume reply means the session is gone: state is reset and this
        // connection is disposed.
        hub.Reconnected += async _ =>
        {
            if (Ask == AskPhase.Waiting)
            {
                Changed?.Invoke();
                return;
            }
            var joined = await hub.InvokeAsync<SessionJoinedDto?>("ResumeSessionAsync");
            if (joined is null)
            {
                Reset();
                await hub.DisposeAsync();
            }
            else
            {
                ApplyJoined(joined);
            }
            Changed?.Invoke();
        };
        hub.Reconnecting += _ =>
        {
            Changed?.Invoke();
            return Task.CompletedTask;
        };
        hub.Closed += _ =>
        {
            Changed?.Invoke();
            return Task.CompletedTask;
        };
        return hub;
    }

    /// <summary>
    /// The Waiting phase and its two-minute deadline are set before RequestJoin is sent, so the
    /// countdown shows at once. An error with the code "banned" ends in Banned, and any other error
    /// ends in Failed.
    /// </summary>
    private async Task BeginAskAsync(ISimulationHub hub, string code)
    {
        Ask = AskPhase.Waiting;
        AskCode = code;
        AskMessage = null;
        AskExpiresAt = Time.GetUtcNow().Add(AskLifetime);
        Changed?.Invoke();

        JoinDecisionDto decision;
        try
        {
            decision = await hub.InvokeAsync<JoinDecisionDto>("RequestJoin", code);
        }
        catch (Exception ex)
        {
            NoteJoinThrottle(ex.Message);
            var error = HubError.Parse(ex.Message);
            await FinishAskAsync(hub, error.Code == "banned" ? AskPhase.Banned : AskPhase.Failed, error.Message);
            return;
        }

        // The direct reply goes through the same path as a pushed decision. fromPush is false, so
        // Entered is not raised for it.
        await ApplyDecisionAsync(hub, decision, fromPush: false);
    }

    /// <summary>
    /// Decisions from a replaced connection, or arriving after the request has ended, are dropped.
    /// "pending" only redraws. Any status other than the listed ones counts as a denial. An
    /// exception during entry ends the request as Failed.
    /// </summary>
    private async Task ApplyDecisionAsync(ISimulationHub hub, JoinDecisionDto decision, bool fromPush)
    {
        if (hub != Hub || Ask != AskPhase.Waiting) return;
        try
        {
            switch (decision.Status)
            {
                case "pending":
                    Changed?.Invoke();
                    break;
                case "admitted":
                    await EnterAfterAdmitAsync(hub, fromPush);
                    break;
                case "banned":
                    await FinishAskAsync(hub, AskPhase.Banned, decision.Message ?? "The host blocked you from this session.");
                    break;
                case "expired":
                    await FinishAskAsync(hub, AskPhase.Expired, decision.Message ?? "Nobody answered your request in time.");
                    break;
                default:
                    await FinishAskAsync(hub, AskPhase.Denied, decision.Message ?? "The host declined your request.");
                    break;
            }
        }
        catch (Exception ex)
        {
            await FinishAskAsync(hub, AskPhase.Failed, HubError.Parse(ex.Message).Message);
        }
    }

    /// <summary>
    /// After admission, the same code is sent to JoinSession on the same connection. Only when that
    /// succeeds are the ask fields cleared and the session applied as a non-host.
    /// </summary>
    private async Task EnterAfterAdmitAsync(ISimulationHub hub, bool fromPush)
    {
        var code = AskCode!;
        SessionJoinedDto joined;
        try
        {
            joined = await hub.InvokeAsync<SessionJoinedDto>("JoinSession", code);
        }
        catch (Exception ex)
        {
            NoteJoinThrottle(ex.Message);
            await FinishAskAsync(hub, AskPhase.Failed, HubError.Parse(ex.Message).Message);
            return;
        }

        ClearAsk();
        ApplyJoined(joined);
        IsHost = false;
        enteredViaCode = code;
        Changed?.Invoke();
        if (fromPush) Entered?.Invoke();
    }

    /// <summary>Ends the request exchange, keeping its outcome, message and code, and disposes its connection.</summary>
    private async Task FinishAskAsync(ISimulationHub hub, AskPhase phase, string? message)
    {
        var code = AskCode;
        // Session state is reset only when this connection is still current, so a stale connection
        // that finishes does not wipe a newer session.
        if (hub == Hub) Reset();
        Ask = phase;
        AskMessage = message;
        AskCode = code;
        // A null deadline makes AskRemainingSeconds read 0 and stops CheckAskExpiryAsync from
        // firing again.
        AskExpiresAt = null;
        await DisposeQuietlyAsync(hub);
        Changed?.Invoke();
    }

    private void ClearAsk()
    {
        Ask = AskPhase.None;
        AskMessage = null;
        AskCode = null;
        AskExpiresAt = null;
    }

    /// <summary>
    /// Rounds up. With 10.2 seconds left it shows 11, and past the deadline it shows 0.
    /// </summary>
    public int AskRemainingSeconds
        => Ask == AskPhase.Waiting && AskExpiresAt is { } at
            ? Math.Max(0, (int)Math.Ceiling((at - Time.GetUtcNow()).TotalSeconds))
            : 0;

    /// <summary>Client-clock nudge: if the host's 120s timer plus grace has passed, stop waiting locally.</summary>
    public async Task CheckAskExpiryAsync()
    {
        // A request started at time t has its deadline at t+120 s and is abandoned locally at or
        // after t+125 s.
        if (Ask == AskPhase.Waiting && Hub is { } hub && AskExpiresAt is { } at
            && Time.GetUtcNow() >= at + AskExpiryGrace)
        {
            await FinishAskAsync(hub, AskPhase.Expired, "Nobody answered your request in time.");
        }
    }

    /// <summary>Withdraws the pending request and tears down its connection.</summary>
    public async Task CancelAskAsync()
    {
        // Does nothing unless a request is Waiting on a live hub object. Unlike FinishAskAsync, it
        // returns the phase to None instead of keeping an outcome.
        if (Ask != AskPhase.Waiting || Hub is not { } hub) return;
        try { await hub.InvokeAsync("CancelJoinRequest", AskCode!); }
        catch { /* connection may already be gone */ }
        Reset();
        ClearAsk();
        await DisposeQuietlyAsync(hub);
        Changed?.Invoke();
    }

    private async Task ApplyRemovedAsync(ISimulationHub hub, RemovedDto dto)
    {
        // A removal from a replaced connection is ignored. Removed is set after Reset, so the
        // notice outlives the cleared session until the next EnsureConnectedAsync.
        if (hub != Hub) return;
        Reset();
        ClearAsk();
        Removed = dto;
        await DisposeQuietlyAsync(hub);
        Changed?.Invoke();
    }

    private static async Task DisposeQuietlyAsync(ISimulationHub hub)
    {
        try { await hub.DisposeAsync(); }
        catch { /* connection already closed */ }
    }

    /// <summary>Records the wait a throttle refusal carries so the client can show the same wait.</summary>
    private void NoteJoinThrottle(string serverMessage)
    {
        // A message that carries 30 seconds locks joining until the current time plus 30 s. Reset
        // does not clear this lock.
        if (JoinThrottle.TryParseSeconds(serverMessage) is { } seconds)
            JoinLockedUntil = Time.GetUtcNow().AddSeconds(seconds);
    }

    /// <summary>
    /// Overwrites every session property from the join reply. It does not set Hub, IsHost or
    /// enteredViaCode, which each caller sets itself. Null TrafficAirports and Authority fall back
    /// to empty and NoAuthority.
    /// </summary>
    private void ApplyJoined(SessionJoinedDto joined)
    {
        SessionId = joined.SessionId;
        ScenarioId = joined.ScenarioId;
        JoinCode = joined.JoinCode;
        Seats = joined.SeatRoster.Seats;
        DisplayNames = joined.SeatRoster.DisplayNames;
        Settings = joined.Settings;
        Config = joined.Config;
        ConfigLocked = joined.ConfigLocked;
        IsRunning = joined.Running;
        Regions = joined.Regions;
        Waypoints = joined.Waypoints;
        Runways = joined.Runways;
        Routes = joined.Routes;
        ApproachRouteNames = joined.ApproachRouteNames;
        AircraftTypes = joined.AircraftTypes;
        GroundLayouts = joined.GroundLayouts;
        SeatDefinitions = joined.SeatDefinitions;
        LatestSnapshot = joined.Snapshot;
        Atis = joined.Atis;
        HostAtisCapability = joined.HostAtisCapability;
        TrafficAirports = joined.TrafficAirports ?? [];
        Authority = joined.Authority ?? NoAuthority;
        Access = joined.Access;
    }

    public void SetSelectedAircraft(string? callsign)
    {
        SelectedCallsign = callsign;
        Changed?.Invoke();
    }

    public async Task LeaveAsync()
    {
        if (Hub is null) return;
        // A failed StopSession is ignored. The connection is still disposed and the state reset.
        try { await Hub.InvokeAsync("StopSession"); }
        catch { /* best-effort; the connection will drop anyway */ }
        await Hub.DisposeAsync();
        Reset();
        Changed?.Invoke();
    }

    /// <summary>Ends the hosted session and returns the id the server reports. Does nothing without a connection.</summary>
    public async Task<Guid?> EndSessionAsync()
    {
        if (Hub is null) return null;
        var endedId = await Hub.InvokeAsync<Guid?>("EndSession");
        await Hub.DisposeAsync();
        Reset();
        Changed?.Invoke();
        return endedId;
    }

    /// <summary>
    /// Clears the connection and all session data. It leaves the Ask fields, Removed,
    /// JoinLockedUntil, the queued entry and the rest of View untouched, so callers that need the
    /// request cleared also call ClearAsk.
    /// </summary>
    private void Reset()
    {
        Hub = null;
        SessionId = null;
        ScenarioId = null;
        JoinCode = null;
        createdViaScenarioRouteId = null;
        ProtocolMismatch = false;
        ServerProtocolVersion = null;
        IsHost = false;
        enteredViaCode = null;
        Authority = NoAuthority;
        Access = null;
        LatestSnapshot = null;
        Seats = new();
        DisplayNames = new();
        Settings = new SessionSettingsDto(false);
        View = View with { ActiveRunwayIds = [] };
        Config = DefaultConfig;
        ConfigLocked = false;
        IsRunning = true;
        SelectedCallsign = null;
        Regions = [];
        Waypoints = [];
        Runways = [];
        Routes = [];
        ApproachRouteNames = [];
        AircraftTypes = [];
        GroundLayouts = [];
        Atis = null;
        HostAtisCapability = AtisCapability.Fixed;
        TrafficAirports = [];
    }
}
