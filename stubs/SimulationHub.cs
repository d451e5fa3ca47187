// Stand-in server: the simulation hub. The product's simulation server is a game server; this
// stand-in keeps each session in memory (StubStore.Live), answers every hub method the client calls
// from what it is sent, and records each session in StubStore.Sessions. Speech recognition is not
// rebuilt here.
using System.Security.Cryptography;
using AtcTrainer.Contracts;
using AtcTrainer.Contracts.Capacity;
using AtcTrainer.Contracts.Enums;
using AtcTrainer.Contracts.Simulation;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.SignalR;
using C = AtcTrainer.Contracts.Simulation.HubClientMethods;

namespace AtcTrainer.Stubs;

[Authorize]
public sealed partial class SimulationHub(StubStore store) : Hub
{
    private SimulationLive Live => store.Live;
    private readonly List<(List<string> To, string Method, object? Arg)> outbox = [];

    private static HubException Error(string code, string text) => new(HubError.Format(code, text));

    private StubUser Me => store.CurrentUser(Context.User!) ?? throw Error(HubErrorCode.NotAuthenticated, "Sign in first.");

    /// <summary>Queues a push; pushes go out after the lock is released.</summary>
    private void Post(IEnumerable<string> to, string method, object? arg) => outbox.Add((to.ToList(), method, arg));

    private async Task FlushAsync()
    {
        foreach (var (to, method, arg) in outbox.Where(m => m.To.Count > 0))
            await Clients.Clients(to).SendAsync(method, arg);
        outbox.Clear();
    }

    private async Task<T> Run<T>(Func<T> work)
    {
        T result;
        lock (Live.Gate) { result = work(); }
        await FlushAsync();
        return result;
    }

    private Task Run(Action work) => Run(() => { work(); return true; });

    public override async Task OnConnectedAsync()
    {
        var sent = Context.GetHttpContext()?.Request.Query[SimulationProtocol.QueryParameter].ToString();
        if (sent != SimulationProtocol.Version.ToString(System.Globalization.CultureInfo.InvariantCulture))
            await Clients.Caller.SendAsync(C.ReceiveProtocolMismatch, SimulationProtocol.Version);
        await Clients.Caller.SendAsync(C.ReceiveCapacity, store.Capacity());
    }

    public override Task OnDisconnectedAsync(Exception? exception) => Run(() =>
    {
        foreach (var s in Live.Sessions)
        {
            s.Connections.Remove(Context.ConnectionId);
            foreach (var p in s.Pending.Where(p => p.Value.ConnectionId == Context.ConnectionId).ToList()) s.Pending.Remove(p.Key);
        }
    });

    // ---------------- sessions ----------------

    public Task<SessionJoinedDto> CreateSession(Guid scenarioId) => Host(scenarioId, null);

    public Task<SessionJoinedDto> CreateSessionFromAssignment(Guid scenarioId, Guid assignmentScenarioId) => Host(scenarioId, assignmentScenarioId);

    private Task<SessionJoinedDto> Host(Guid scenarioId, Guid? assignmentScenarioId) => Run(() =>
    {
        var me = Me;
        LeaveCurrent();
        if (store.Capacity().Level == CapacityLevel.Full)
            throw Error(HubErrorCode.CapacityFull, "Our servers are full.");
        var scenario = store.SimScenarioOf(scenarioId) ?? throw Error(HubErrorCode.NotFound, "No such scenario.");
        var record = new StubSessionRecord { OwnerId = me.Id, ScenarioId = scenarioId, ScenarioName = scenario.Name, AssignmentScenarioId = assignmentScenarioId };
        var icao = scenario.Runways.FirstOrDefault()?.AirportIcao ?? "";
        // The host's tier sets the ATIS ceiling; a tier that allows more than a fixed ATIS starts it rotating.
        var atisCapability = store.Tiers.FirstOrDefault(t => t.Id == me.TierId)?.AtisCapability ?? AtisCapability.Fixed;
        var s = new LiveSession
        {
            Record = record, Scenario = scenario, ConfigLocked = assignmentScenarioId is not null, OwnerOrganizationId = me.OrganizationId,
            Atis = new(icao, "A", 1013, 0, 10, DateTimeOffset.UtcNow, false, false, Mode: atisCapability == AtisCapability.Fixed ? AtisMode.Fixed : AtisMode.Rotating),
            HostAtisCapability = atisCapability,
        };
        store.Sessions.Add(record);
        Live.Sessions.Add(s);
        Enter(s, me);
        Post(Live.Sessions.SelectMany(x => x.Connections.Keys), C.ReceiveCapacity, store.Capacity());
        var joined = s.JoinedFor(me.Id);
        record.Map = (joined.Regions, joined.Waypoints, joined.Runways, joined.GroundLayouts);
        return joined;
    });

    public Task<SessionJoinedDto> JoinSession(string code) => Run(() =>
    {
        var me = Me;
        var s = Live.OfCode(code) ?? throw Error(HubErrorCode.NotFound, "No active session found for that code.");
        CheckBanned(s, me.Id);
        // Collaborators the host lets in without asking (the collaborators page) skip the request.
        if (store.AutoAdmits.Contains((s.OwnerId, me.Id))) s.Admitted.Add(me.Id);
        if (!s.Participants.ContainsKey(me.Id) && !s.Admitted.Contains(me.Id))
        {
            if (s.Audience != JoinAudience.Anyone && me.OrganizationId != s.OwnerOrganizationId)
                throw Error(HubErrorCode.Audience, "This session is limited to the host's organization.");
            if (s.Policy == JoinPolicy.Ask) throw Error(HubErrorCode.ApprovalRequired, "The host must admit you first.");
            if (s.Policy == JoinPolicy.Locked) throw Error(HubErrorCode.Locked, "This session is not taking new people.");
        }
        if (Live.OfConnection(Context.ConnectionId) != s) LeaveCurrent();
        Enter(s, me);
        return s.JoinedFor(me.Id);
    });

    public Task<SessionJoinedDto?> ResumeSessionAsync() => Run(() =>
    {
        var me = Me;
        var s = Live.Sessions.LastOrDefault(x => x.Participants.ContainsKey(me.Id));
        if (s is null) return null;
        s.Connections[Context.ConnectionId] = me.Id;
        return s.JoinedFor(me.Id);
    });

    public Task StopSession() => Run(LeaveCurrent);

    public Task<Guid?> EndSession() => Run(() =>
    {
        var (s, me) = Mine();
        if (!s.IsHost(me) && !s.Seats.ContainsValue(me))
            throw Error(HubErrorCode.Forbidden, "Only the host or a controller at a position can end the session.");
        End(s, me);
        return (Guid?)s.Id;
    });

    public Task SetRunning(bool running) => Run(() =>
    {
        var s = Rules();
        s.Running = running;
        Post(s.Connections.Keys, C.ReceiveRunningState, running);
    });

    private void Enter(LiveSession s, StubUser me)
    {
        s.Connections[Context.ConnectionId] = me.Id;
        if (!s.Participants.ContainsKey(me.Id)) s.Participants[me.Id] = (me.DisplayName, DateTimeOffset.UtcNow);
        if (!s.Record.ParticipantIds.Contains(me.Id)) s.Record.ParticipantIds.Add(me.Id);
        PushSeatsAndAccess(s);
    }

    /// <summary>Takes this connection out of its session; the last one out ends the session.</summary>
    private void LeaveCurrent()
    {
        if (Live.OfConnection(Context.ConnectionId) is not { } s) return;
        var me = s.Connections[Context.ConnectionId];
        s.Connections.Remove(Context.ConnectionId);
        if (s.ConnectionsOf(me).Any()) return;
        s.Participants.Remove(me);
        foreach (var seat in s.Seats.Where(x => x.Value == me).Select(x => x.Key).ToList()) s.Seats[seat] = null;
        if (s.Connections.Count == 0) End(s, me);
        else PushSeatsAndAccess(s);
    }

    private void End(LiveSession s, Guid by)
    {
        s.Record.EndedAt = DateTimeOffset.UtcNow;
        Live.Sessions.Remove(s);
        Post(s.Connections.Where(c => c.Value != by).Select(c => c.Key), C.ReceiveRemoved, new RemovedDto("The session has ended.", false));
        Post(Live.Sessions.SelectMany(x => x.Connections.Keys).Append(Context.ConnectionId), C.ReceiveCapacity, store.Capacity());
    }

    private (LiveSession Session, Guid UserId) Mine()
    {
        var s = Live.OfConnection(Context.ConnectionId) ?? throw Error(HubErrorCode.NotFound, "You are not in a session.");
        return (s, s.Connections[Context.ConnectionId]);
    }

    private LiveSession Rules()
    {
        var (s, me) = Mine();
        if (!s.AuthorityOf(me).CanSetRules)
            throw Error(HubErrorCode.Forbidden, s.ConfigLocked ? "Set by your instructor" : "Only the host can change this");
        return s;
    }

    private LiveSession Moderate()
    {
        var (s, me) = Mine();
        if (!s.AuthorityOf(me).CanModerate)
            throw Error(HubErrorCode.Forbidden, "Only the host or a supervisor can manage who is in the session.");
        return s;
    }

    private void CheckBanned(LiveSession s, Guid userId)
    {
        if (IsBanned(s, userId)) throw Error(HubErrorCode.Banned, "The host blocked you from this session.");
    }

    private bool IsBanned(LiveSession s, Guid userId) =>
        s.Banned.Contains(userId) || store.Blocks.Any(b => b.BlockerId == s.OwnerId && b.BlockedId == userId);

    private void PushSeatsAndAccess(LiveSession s)
    {
        Post(s.Connections.Keys, C.ReceiveSeats, s.SeatsDto());
        PushAccess(s);
    }

    private void PushAccess(LiveSession s)
    {
        foreach (var (connection, user) in s.Connections) Post([connection], C.ReceiveAccess, s.AccessFor(user));
    }

    // ---------------- access ----------------

    public Task SetJoinPolicy(JoinPolicy policy) => Run(() => { var s = Moderate(); s.Policy = policy; PushAccess(s); });

    public Task SetAudience(JoinAudience audience) => Run(() => { var s = Moderate(); s.Audience = audience; PushAccess(s); });

    public Task<string> RotateJoinCode() => Run(() =>
    {
        var s = Moderate();
        s.JoinCode = SimulationLive.NewCode();
        PushAccess(s);
        return s.JoinCode;
    });

    public Task<JoinDecisionDto> RequestJoin(string code) => Run(() =>
    {
        var me = Me;
        var s = Live.OfCode(code) ?? throw Error(HubErrorCode.NotFound, "No active session found for that code.");
        if (IsBanned(s, me.Id)) return new JoinDecisionDto(JoinDecisionStatus.Banned, "The host blocked you from this session.");
        if (s.Policy == JoinPolicy.Open || s.Admitted.Contains(me.Id) || s.Participants.ContainsKey(me.Id) || store.AutoAdmits.Contains((s.OwnerId, me.Id)))
            return new JoinDecisionDto(JoinDecisionStatus.Admitted, null);
        if (s.Policy == JoinPolicy.Locked) return new JoinDecisionDto(JoinDecisionStatus.Denied, "This session is not taking new people.");
        if (!s.Pending.ContainsKey(me.Id) && s.Pending.Count >= 10)
            throw Error(HubErrorCode.TooManyPending, "Too many people are waiting to join; try again later.");
        var now = DateTimeOffset.UtcNow;
        var request = new JoinRequestDto(me.Id, me.DisplayName, now, now.AddMinutes(2));
        s.Pending[me.Id] = (request, Context.ConnectionId);
        Post(s.ModeratorConnections, C.ReceiveJoinRequest, request);
        PushAccess(s);
        return new JoinDecisionDto(JoinDecisionStatus.Pending, null);
    });

    public Task CancelJoinRequest(string code) => Run(() =>
    {
        var me = Me;
        if (Live.OfCode(code) is { } s && s.Pending.Remove(me.Id)) PushAccess(s);
    });

    public Task ResolveJoinRequest(Guid userId, bool admit, bool alsoBlock) => Run(() =>
    {
        var s = Moderate();
        if (!s.Pending.Remove(userId, out var pending)) throw Error(HubErrorCode.NotFound, "That request is no longer waiting.");
        if (alsoBlock) s.Banned.Add(userId);
        else if (admit) s.Admitted.Add(userId);
        var decision = alsoBlock ? new JoinDecisionDto(JoinDecisionStatus.Banned, "The host blocked you from this session.")
            : admit ? new JoinDecisionDto(JoinDecisionStatus.Admitted, null)
            : new JoinDecisionDto(JoinDecisionStatus.Denied, "The host declined your request.");
        Post([pending.ConnectionId], C.ReceiveJoinDecision, decision);
        PushAccess(s);
    });

    public Task RemoveParticipant(Guid userId, bool ban) => Run(() =>
    {
        var s = Moderate();
        if (s.IsHost(userId)) throw Error(HubErrorCode.Invalid, "The host cannot be removed.");
        if (!s.Participants.Remove(userId)) throw Error(HubErrorCode.NotFound, "That person is not in the session.");
        foreach (var seat in s.Seats.Where(x => x.Value == userId).Select(x => x.Key).ToList()) s.Seats[seat] = null;
        var connections = s.ConnectionsOf(userId).ToList();
        foreach (var c in connections) s.Connections.Remove(c);
        s.Admitted.Remove(userId);
        if (ban) s.Banned.Add(userId);
        Post(connections, C.ReceiveRemoved, new RemovedDto(ban ? "The host removed you and blocked you from this session." : "The host removed you from the session.", ban));
        PushSeatsAndAccess(s);
    });

    public Task BlockUserPermanently(Guid userId) => Run(() =>
    {
        var s = Moderate();
        if (s.IsHost(userId)) throw Error(HubErrorCode.Invalid, "You cannot block yourself.");
        if (!store.Blocks.Any(b => b.BlockerId == s.OwnerId && b.BlockedId == userId))
            store.Blocks.Add((s.OwnerId, userId, DateTimeOffset.UtcNow));
        s.Banned.Add(userId);
    });

    public Task ReportParticipant(Guid userId, string? reason) => Run(() =>
    {
        var (s, me) = Mine();
        Moderate();
        store.ParticipantReports.Add((me, userId, s.Id, reason, DateTimeOffset.UtcNow));
    });

    public Task ReleaseSeatOf(Guid userId, string seatName) => Run(() =>
    {
        var s = Moderate();
        if (s.Seats.GetValueOrDefault(seatName) != userId) throw Error(HubErrorCode.NotFound, $"{seatName} is not held by that person.");
        s.Seats[seatName] = null;
        PushSeatsAndAccess(s);
    });

    public Task<SessionAccessDto> GetAccess() => Run(() =>
    {
        var (s, me) = Mine();
        var access = s.AccessFor(me);
        Post([Context.ConnectionId], C.ReceiveAccess, access);
        return access;
    });

    public Task<CreatedInviteDto> CreateInvite(int lifetimeMinutes) => Invite(lifetimeMinutes, null);

    public Task<CreatedInviteDto> CreateInviteForUser(int lifetimeMinutes, Guid userId) => Invite(lifetimeMinutes, userId);

    private Task<CreatedInviteDto> Invite(int lifetimeMinutes, Guid? userId) => Run(() =>
    {
        var s = Moderate();
        if (!SessionInviteRules.AllowedLifetimeMinutes.Contains(lifetimeMinutes))
            throw Error(HubErrorCode.Invalid, $"An invite lasts {string.Join(", ", SessionInviteRules.AllowedLifetimeMinutes)} minutes.");
        var now = DateTimeOffset.UtcNow;
        s.Invites.RemoveAll(i => i.Dto.ExpiresAt <= now);
        if (s.Invites.Count >= SessionInviteRules.MaxOpenInvites)
            throw Error(HubErrorCode.LimitReached, $"At most {SessionInviteRules.MaxOpenInvites} invites can be open.");
        // An invite bound to nobody carries no name, which the people dialog shows as "Anyone with the link".
        string? name = null;
        if (userId is { } id)
            name = store.Users.FirstOrDefault(u => u.Id == id)?.DisplayName ?? throw Error(HubErrorCode.NotFound, "No such user.");
        var token = Convert.ToBase64String(RandomNumberGenerator.GetBytes(24)).Replace('+', '-').Replace('/', '_');
        var invite = new LiveInvite(token, new SessionInviteDto(Guid.NewGuid(), now, now.AddMinutes(lifetimeMinutes), userId, name!));
        s.Invites.Add(invite);
        PushAccess(s);
        return new CreatedInviteDto(token, invite.Dto);
    });

    public Task RevokeInvite(Guid inviteId) => Run(() =>
    {
        var s = Moderate();
        if (s.Invites.RemoveAll(i => i.Dto.InviteId == inviteId) == 0) throw Error(HubErrorCode.NotFound, "That invite is gone already.");
        PushAccess(s);
    });

    public Task<int> RevokeAllInvites() => Run(() =>
    {
        var s = Moderate();
        var count = s.Invites.Count;
        s.Invites.Clear();
        PushAccess(s);
        return count;
    });

    public Task<SessionJoinedDto> RedeemInvite(string token) => Run(() =>
    {
        var me = Me;
        var s = Live.Sessions.FirstOrDefault(x => x.Invites.Any(i => i.Token == token))
            ?? throw Error(HubErrorCode.NotFound, "This invite link is not valid any more.");
        var invite = s.Invites.First(i => i.Token == token);
        if (invite.Dto.ExpiresAt <= DateTimeOffset.UtcNow)
        {
            s.Invites.Remove(invite);
            throw Error(HubErrorCode.NotFound, "This invite has expired.");
        }
        if (invite.Dto.BoundUserId is { } bound && bound != me.Id) throw Error(HubErrorCode.Forbidden, "This invite is for someone else.");
        CheckBanned(s, me.Id);
        s.Invites.Remove(invite);
        s.Admitted.Add(me.Id);
        if (Live.OfConnection(Context.ConnectionId) != s) LeaveCurrent();
        Enter(s, me);
        return s.JoinedFor(me.Id);
    });

    public Task<bool> TakePosition(string position) => Run(() =>
    {
        var (s, me) = Mine();
        if (!s.Seats.TryGetValue(position, out var holder)) throw Error(HubErrorCode.Invalid, $"No position named {position}.");
        if (holder is { } other && other != me) return false;
        s.Seats[position] = me;
        PushSeatsAndAccess(s);
        return true;
    });

    public Task ReleasePosition(string position) => Run(() =>
    {
        var (s, me) = Mine();
        if (s.Seats.GetValueOrDefault(position) == me) s.Seats[position] = null;
        PushSeatsAndAccess(s);
    });

    // ---------------- ATIS, config, settings ----------------

    private LiveSession Atis()
    {
        var (s, me) = Mine();
        if (!s.AuthorityOf(me).CanSetRules && !s.AuthorityOf(me).CanModerate && !s.Seats.ContainsValue(me))
            throw Error(HubErrorCode.Forbidden, "Take a position to run the ATIS.");
        return s;
    }

    private void PushAtis(LiveSession s, AtisDto atis)
    {
        s.Atis = atis with { InfoLetter = NextLetter(s.Atis.InfoLetter), GeneratedAtUtc = DateTimeOffset.UtcNow };
        Post(s.Connections.Keys, C.ReceiveAtis, s.Atis);
    }

    public static string NextLetter(string letter) => letter is { Length: 1 } && letter[0] is >= 'A' and < 'Z' ? ((char)(letter[0] + 1)).ToString() : "A";

    public Task SetAtisMode(AtisMode mode) => Run(() =>
    {
        var s = Atis();
        if (mode == AtisMode.Real) throw Error(HubErrorCode.Invalid, "Real weather is not available here.");
        PushAtis(s, s.Atis with { Mode = mode });
    });

    public Task SetAtisAirport(string icao) => Run(() =>
    {
        var s = Atis();
        if (!s.Scenario.Runways.Any(r => r.AirportIcao == icao)) throw Error(HubErrorCode.Invalid, $"{icao} is not an airport of this scenario.");
        PushAtis(s, s.Atis with { AirportIcao = icao });
    });

    public Task SetAtisRotationMinutes(int minutes) => Run(() =>
    {
        var s = Atis();
        if (minutes < 1) throw Error(HubErrorCode.Invalid, "The rotation must be at least one minute.");
        PushAtis(s, s.Atis with { RotationMinutes = minutes });
    });

    public Task UpdateSimConfig(SimConfigDto config) => Run(() =>
    {
        var s = Rules();
        s.Config = config;
        s.Atis = s.Atis with { WindDirectionDeg = config.WindDirectionDeg, WindSpeedKt = config.WindSpeedKt };
        Post(s.Connections.Keys, C.ReceiveSimConfig, config);
        Post(s.Connections.Keys, C.ReceiveAtis, s.Atis);
    });

    public Task UpdateSessionSettings(SessionSettingsDto settings) => Run(() =>
    {
        var s = Rules();
        s.Settings = settings;
        Post(s.Connections.Keys, C.ReceiveSessionSettings, settings);
    });

    // ---------------- voice ----------------

    public Task RelayVoiceSignal(Guid targetUserId, string kind, string payload) => Run(() =>
    {
        var (s, me) = Mine();
        if (!VoiceSignalKinds.IsValid(kind)) throw Error(HubErrorCode.Invalid, $"Unknown voice signal '{kind}'.");
        Post(s.ConnectionsOf(targetUserId), C.ReceiveVoiceSignal, new VoiceSignalDto(me, kind, payload));
    });

    public IceServerDto[] GetIceServers() => [];

    public Task ReportPeerVoice(PeerVoiceReportDto report) => Run(() =>
    {
        var (s, me) = Mine();
        s.VoiceReports.Add((me, report));
    });

    private static VoiceCommandResultDto VoiceUnavailable() =>
        new(false, "", "Voice commands are not available here. Use the numpad and the buttons instead.", "", null!, null, "voice_unavailable");

    public VoiceCommandResultDto SubmitVoiceCommandAsync(byte[] wavAudio) => VoiceUnavailable();

    public VoiceCommandResultDto SubmitCommsTransmissionAsync(string targetPosition, byte[] wavAudio) => VoiceUnavailable();

    public VoiceCommandResultDto AnswerPhoneCallAsync(string targetPosition) =>
        new(true, "", "", $"{targetPosition}, go ahead.", null!);
}
