using AtcTrainer.Contracts.Simulation;
using Microsoft.JSInterop;

namespace AtcTrainer.Web.Client.Services;

/// <summary>
/// Connects each seat on a shared simulation to every other, with signals relayed through
/// the server's hub (ADR 0026).
/// </summary>
/// <remarks>
/// The WebRTC half lives in <c>wwwroot/js/peer-voice.js</c>; this class is the dotnet half —
/// it fetches ice servers, relays signals, and reports what was possible.
///
/// Disposed with the page, so leaving the simulation closes every link it opened.
/// </remarks>
public sealed class PeerVoiceService : IAsyncDisposable, IDisposable
{
    /// <summary>
    /// How often each client reports what its connections are actually doing.
    /// </summary>
    private static readonly TimeSpan ReportEvery = TimeSpan.FromSeconds(60);

    private readonly ActiveSimulationService _simulation;
    private readonly IJSRuntime _js;
    private IJSObjectReference? _module;
    private DotNetObjectReference<PeerVoiceService>? _self;
    private IDisposable? _subscription;
    private ISimulationHub? _hub;
    private Guid? _myUserId;
    private PeriodicTimer? _reportTimer;
    private bool _wired;

    public PeerVoiceService(ActiveSimulationService simulation, IJSRuntime js)
    {
        _simulation = simulation;
        _js = js;
        Unreachable = new HashSet<Guid>();
        Links = new Dictionary<Guid, string>();
    }

    /// <summary>Whether the browser supports WebRTC at all.</summary>
    public bool IsAvailable { get; private set; }

    /// <summary>Raised when a link's state changes or a peer turns out to be unreachable.</summary>
    public event Action? Changed;

    /// <summary>
    /// Peers the server would not carry a signal to.
    /// </summary>
    /// <remarks>
    /// These are not called again while they hold a seat, so no link is held open toward a
    /// peer that cannot answer.
    /// </remarks>
    public HashSet<Guid> Unreachable { get; }

    /// <summary>What each peer's link is currently doing.</summary>
    public Dictionary<Guid, string> Links { get; }

    /// <summary>
    /// Prepares the device to join the mesh for one simulation: sets up the player and the
    /// signalling channel.
    /// </summary>
    public async Task StartAsync(Guid? myUserId)
    {
        _myUserId = myUserId;
        var hub = _simulation.Hub;
        if (hub is null)
            return;
        try
        {
            // Resubscribes only when the hub instance changed, so a repeat start on the same
            // connection does not double every incoming signal.
            if (!ReferenceEquals(hub, _hub))
            {
                _subscription?.Dispose();
                _hub = hub;
                // Registered once per connection.
                _subscription = hub.On<VoiceSignalDto>("ReceiveVoiceSignal", signal => _ = HandleSignalAsync(signal));
            }
            // The module and object reference are created once and reused across hubs.
            _module ??= await _js.InvokeAsync<IJSObjectReference>("import", "./js/peer-voice.js");
            _self ??= DotNetObjectReference.Create(this);
            var servers = await hub.InvokeAsync<IceServerDto[]>("GetIceServers");
            await _module.InvokeVoidAsync(
                "init",
                _self,
                servers.Select(s => new { urls = s.Urls, username = s.Username, credential = s.Credential }),
                _myUserId?.ToString());
            IsAvailable = true;

            // Wired once: the seat-change handler and the report loop outlive a new connection.
            if (!_wired)
            {
                _wired = true;
                _simulation.Changed += HandleSimulationChanged;
                // Not awaited: the loop runs for the service's lifetime and ends when its timer is
                // disposed.
                ReportLoopAsync();
            }
        }
        catch (Exception)
        {
            // No microphone, or a browser without WebRTC: read-back remains available.
            IsAvailable = false;
        }
    }

    private async Task HandleSignalAsync(VoiceSignalDto signal)
    {
        // Signals arriving before init completes, or after it failed, are dropped.
        if (_module is null || !IsAvailable)
            return;
        await _module.InvokeVoidAsync("handleSignal", signal.FromUserId.ToString(), signal.Kind, signal.Payload);
    }

    /// <summary>Calls another seat's user.</summary>
    public async Task CallAsync(Guid userId)
    {
        // Gated on ready, as the receive side is in HandleSignalAsync.
        if (_module is null || !IsAvailable || Unreachable.Contains(userId))
            return;
        await _module.InvokeVoidAsync("call", userId.ToString());
    }

    [JSInvokable]
    public async Task CallSeatAsync(string seatName)
    {
        // A seat with no user, or an unknown seat name, places no call.
        if (_simulation.Seats.TryGetValue(seatName, out var userId) && userId.HasValue)
            await CallAsync(userId.Value);
    }

    /// <summary>Hangs up every link this device has open.</summary>
    public async Task HangupAllAsync()
    {
        // The module may never have been imported; hanging up nothing is simply done.
        if (_module is not null)
        {
            try
            {
                await _module.InvokeVoidAsync("hangupAll");
            }
            catch (JSDisconnectedException)
            {
                // The circuit is gone: there is no peer connection left to close.
            }
        }
        Links.Clear();
    }

    [JSInvokable]
    public async Task SendSignalAsync(string userId, string kind, string payload)
    {
        if (_hub is null || !Guid.TryParse(userId, out var target))
            return;
        try
        {
            await _hub.InvokeAsync("RelayVoiceSignal", target, kind, payload);
        }
        catch (Exception) when (kind != "hangup")
        {
            // The server will not carry this signal: mark the peer and drop
            // the link locally, without sending a hangup.
            Unreachable.Add(target);
            if (_module is not null)
                await _module.InvokeVoidAsync("hangup", userId, false);
            Changed?.Invoke();
        }
        catch (Exception)
        {
            // A hangup that fails is not actionable: there is no connection left to carry it.
        }
    }

    [JSInvokable]
    public Task OnLinkStateAsync(string userId, string state)
    {
        if (Guid.TryParse(userId, out var id))
        {
            Links[id] = state;
            // The state is written before the check, so a closed link ends absent from Links.
            if (state == "closed")
                Links.Remove(id);
        }
        Changed?.Invoke();
        return Task.CompletedTask;
    }

    private void HandleSimulationChanged()
    {
        if (!_simulation.IsActive)
        {
            // Not awaited: this handler is synchronous, and any failure of the hangup goes
            // unobserved.
            HangupAllAsync();
            return;
        }

        // A seat emptied while someone was connected to it: that link would otherwise sit idle,
        // holding an open peer connection (ADR 0023).
        var holders = _simulation.Seats.Values.Where(v => v.HasValue).Select(v => v!.Value).ToHashSet();
        // Only peers still holding a seat stay marked unreachable.
        Unreachable.IntersectWith(holders);
        // Copied to a list first because the loop removes from Links.
        var idle = Links.Keys.Where(id => !holders.Contains(id)).ToList();
        foreach (var id in idle)
        {
            // True here, unlike the relay-failure path, so the peer is told the link is closing.
            _module?.InvokeVoidAsync("hangup", id.ToString(), true);
            Links.Remove(id);
        }
    }

    private async Task ReportLoopAsync()
    {
        _reportTimer = new PeriodicTimer(ReportEvery);
        try
        {
            while (await _reportTimer.WaitForNextTickAsync())
            {
                // Nothing to report until a link exists.
                if (_module is null || _hub is null || !IsAvailable || Links.Count == 0)
                    continue;
                var report = await _module.InvokeAsync<PeerVoiceReportDto>("collectReport");
                // Links that have carried nothing yet are not worth a write.
                if (report.DirectLinks + report.RelayLinks == 0 && report.RelayBytesReceived == 0)
                    continue;
                await _hub.InvokeAsync("ReportPeerVoice", report);
            }
        }
        catch (Exception)
        {
            // The diagnostic path never takes the connection out from under the student.
        }
    }

    public void Dispose()
    {
        _simulation.Changed -= HandleSimulationChanged;
        _reportTimer?.Dispose();
        _subscription?.Dispose();
        _self?.Dispose();
    }

    public async ValueTask DisposeAsync()
    {
        // Hangup runs before Dispose releases the object reference the module calls back through.
        await HangupAllAsync();
        Dispose();
        if (_module is not null)
        {
            try
            {
                await _module.DisposeAsync();
            }
            catch (JSDisconnectedException)
            {
                // A disposed circuit already released the module reference.
            }
        }
    }
}
