using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using AtcTrainer.Contracts.Simulation;
using AtcTrainer.Web.Client.Services;
using Microsoft.JSInterop;

namespace AtcTrainer.Web.Client.Shared.Simulator;

/// <summary>
/// The comms sub-component of the simulator's composition: direct-line + phone-call targeting
/// over the adjacency table, the open+peer-voice call lifecycle, PTT/comms recording submission,
/// announcements, the incoming-call chime. Shared <see cref="SimulatorUiState"/>.
/// </summary>
public sealed partial class SimulatorComms
{
    /// <summary>
    /// Positions each family can reach by comms; a family missing from the table reaches nothing,
    /// and targets naming one of the trainee's own families are removed in CommsTargets.
    /// </summary>
    private static readonly Dictionary<string, string[]> CommsAdjacencyTable = new()
    {
        ["Ground"] = ["Tower"],
        ["Tower"] = ["Ground", "Approach"],
        ["Approach"] = ["Tower", "Center", "Military"],
        ["Center"] = ["Approach", "Military"],
    };

    /// <summary>
    /// Ordered pairs, so directness is checked from the trainee's family toward the target;
    /// Approach to Center is a phone call even though the table links them.
    /// </summary>
    private static readonly HashSet<(string From, string To)> DirectEdges =
    [
        ("Ground", "Tower"), ("Tower", "Ground"), ("Tower", "Approach"), ("Approach", "Tower"),
    ];

    private SimulatorUiState _state;
    private CancellationTokenSource? _phoneCallCts;
    private readonly Dictionary<string, byte[]> _incomingCallGreetings = new();

    public SimulatorComms(SimulatorUiState state)
    {
        _state = state;
        IncomingCallTargets = new();
    }

    public string? SelectedChannel { get; private set; }
    public string? ActivePhoneCall { get; private set; }
    public bool PhoneCallConnected { get; private set; }
    public HashSet<string> IncomingCallTargets { get; }
    private Action? _peerVoiceChanged;

    /// <summary>Who holds the seat the comms panel shows as <paramref name="target"/> — another
    /// player (whose live voice a call routes to) rather than this browser. Each seat is matched
    /// through its definition's family, falling back to the seat name.</summary>
    public Guid? HumanHolderOf(string target)
    {
        // Without an available peer-voice service no seat counts as human-held, so every target
        // uses the automated pipeline.
        if (_state.PeerVoice is not { IsAvailable: true } pv) return null;
        foreach (var (seatName, holder) in _state.Sim.Seats)
        {
            // Empty seats, this user's own seat and peers already marked unreachable are skipped,
            // so a failed peer is never retried here.
            if (holder is not { } uid || uid == _state.MyUserId || pv.Unreachable.Contains(uid)) continue;
            var family = _state.Sim.SeatDefinitions.FirstOrDefault(s => s.SeatName == seatName)?.Family
                ?? seatName;
            if (family == target) return uid;
        }
        return null;
    }

    /// <summary>A person holds the seat <paramref name="target"/> names, so a call to it is live.</summary>
    public bool IsLive(string target) => HumanHolderOf(target) is not null;

    /// <summary>The selected channel goes to a peer's live voice rather than the automated
    /// pipeline.</summary>
    public bool IsPeerRoute => SelectedChannel is { } t && IsLive(t);

    /// <summary>Subscribes to peer-voice state changes so each change re-syncs the live-voice
    /// route; the subscription itself fires nothing.</summary>
    public void AttachPeerVoice()
    {
        if (_state.PeerVoice is { } pv)
        {
            // The handler is kept in a field so Dispose can unsubscribe the same delegate; the
            // sync is fire-and-forget.
            _peerVoiceChanged = () => _ = SyncPeerRouteAsync();
            pv.Changed += _peerVoiceChanged;
        }
    }

    /// <summary>Keeps the open comms target on a peer's live voice while that peer is connected on
    /// the matching seat; otherwise falls back to the automated pipeline.</summary>
    public async Task SyncPeerRouteAsync()
    {
        // With no selected channel, or nobody human on it, route stays false and the script is
        // told to use the pipeline.
        var holder = SelectedChannel is { } t ? HumanHolderOf(t) : null;
        var route = false;
        if (holder is { } userId && _state.PeerVoice is { } pv)
        {
            try
            {
                await pv.CallAsync(userId);
                route = true;
            }
            catch (Exception)
            {
                // Mic refused / no STUN path / remote rejected — keep the pipeline so the call can
                // still be answered, and let the comms panel say why.
                _state.CommandError = "Live voice needs microphone access; using the automated pipeline instead.";
                // Marking the peer unreachable makes HumanHolderOf ignore it from now on, so the
                // next sync does not prompt for the microphone again.
                pv.Unreachable.Add(userId);
            }
        }

        if (_state.CommsModule is not null)
        {
            try { await _state.CommsModule.InvokeVoidAsync("setPeerRoute", route); }
            catch (Exception) { /* non-essential */ }
        }

        _state.NotifyChanged();
    }

    /// <summary>
    /// Union of the adjacent families of every held family, deduplicated and minus the held ones;
    /// e.g. holding Tower and Approach gives Ground, Center, Military.
    /// </summary>
    public List<string> CommsTargets =>
        _state.MyFamilies
            .SelectMany(p => CommsAdjacencyTable.GetValueOrDefault(p, Array.Empty<string>()))
            .Distinct()
            .Except(_state.MyFamilies)
            .ToList();

    public bool IsDirectTarget(string target) => _state.MyFamilies.Any(p => DirectEdges.Contains((p, target)));

    /// <summary>
    /// Null when no reachable target is a direct line, which clears the selection.
    /// </summary>
    private string? DefaultDirectChannel => CommsTargets.FirstOrDefault(IsDirectTarget);

    public bool IsPttAllowed() => _state.VoiceAvailable && _state.MyPositions.Count > 0;

    public string PttHintClass => _state.PttState switch
    {
        PttState.Recording => "ptt-hint-recording",
        PttState.Processing => "ptt-hint-processing",
        _ => ""
    };

    public string PttHintText => _state.PttState switch
    {
        PttState.Recording => "recording…",
        PttState.Processing => "processing…",
        _ => _state.VoiceAvailable ? "[SPACE] / HOLD — aircraft transmit" : "voice off — use the buttons"
    };

    /// <summary>"Voice is switched off while our servers are busy" is an expected outage, not an
    /// error — render it as a calm info line.</summary>
    private static string? VoiceUnavailableMessage(VoiceCommandResultDto result) =>
        result.ErrorCode == "voice_unavailable"
            ? result.ErrorMessage ?? "Voice is switched off while our servers are busy. Use the numpad and the buttons instead."
            : null;

    public void OnPttRecordingStarted()
    {
        _state.PttState = PttState.Recording;
        _state.NotifyChanged();
    }

    public async Task SubmitPttRecordingAsync(byte[] wavAudio)
    {
        // Leaves the state Idle without notifying, so a recording that can't be sent just drops.
        if (_state.Hub is not { } hub || !IsPttAllowed())
        {
            _state.PttState = PttState.Idle;
            return;
        }

        _state.PttState = PttState.Processing;
        _state.NotifyChanged();

        try
        {
            var result = await hub.InvokeAsync<VoiceCommandResultDto>("SubmitVoiceCommandAsync", [wavAudio]);

            if (result.Success)
            {
                _state.CommandError = null;
                if (result.Callsign is { } cs) _state.SelectAircraft(cs);

                if (_state.PttModule is not null && result.ReadbackAudioWav is not null)
                {
                    await _state.PttModule.InvokeVoidAsync("playAudio", result.ReadbackAudioWav);
                }
            }
            else
            {
                _state.CommandError = VoiceUnavailableMessage(result)
                    ?? result.ErrorMessage ?? $"Didn't understand: \"{result.Transcript}\"";
            }
        }
        catch (Exception ex)
        {
            _state.CommandError = SimulatorUiState.ExtractServerErrorMessage(ex);
        }
        finally
        {
            // Reset in finally so a thrown hub call never leaves PTT stuck in Processing.
            _state.PttState = PttState.Idle;
        }

        _state.NotifyChanged();
    }

    public async Task EnsureChannelSelectedAsync()
    {
        await EnsureChannelSelectedCoreAsync();
        // Runs after the default direct line is picked and re-asserts the live-voice route.
        await SyncPeerRouteAsync();
    }

    private async Task EnsureChannelSelectedCoreAsync()
    {
        // An open phone call owns the channel; the default direct line must not override it.
        if (ActivePhoneCall is not null) return;

        var target = DefaultDirectChannel;
        // No-op when unchanged, avoiding a redundant script call and re-render.
        if (target == SelectedChannel) return;

        SelectedChannel = target;
        if (_state.CommsModule is not null)
        {
            await _state.CommsModule.InvokeVoidAsync("setSelectedChannel", target);
        }
        _state.NotifyChanged();
    }

    public async Task OnAnnouncementAsync(AnnouncementDto announcement)
    {
        if (_state.PttModule is null || !_state.MyPositions.Contains(announcement.ListenerPosition))
        {
            return;
        }
        await _state.PttModule.InvokeVoidAsync("playAudio", announcement.AudioWav);
    }

    public async Task OnIncomingCallAsync(IncomingCallDto call)
    {
        // Calls are shown only if at least one listener position is held here.
        if (!call.ListenerPositions.Any(_state.MyPositions.Contains)) return;

        IncomingCallTargets.Add(call.FromLabel);
        // The latest greeting per caller replaces an older one; it is consumed when the call is
        // answered.
        _incomingCallGreetings[call.FromLabel] = call.GreetingAudioWav;
        _state.NotifyChanged();

        if (_state.CommsModule is not null)
        {
            await _state.CommsModule.InvokeVoidAsync("playChime");
        }
    }

    public async Task SelectDirectLineAsync(string target)
    {
        // Not reverting avoids selecting the default line and syncing the route only to overwrite
        // both immediately.
        if (ActivePhoneCall is not null) await HangUpPhoneAsync(revertToDefault: false);
        SelectedChannel = target;
        if (_state.CommsModule is not null)
        {
            await _state.CommsModule.InvokeVoidAsync("setSelectedChannel", target);
        }
        _state.NotifyChanged();
        // Direct lines aren't phone calls, so HangUpPhoneAsync's revert-on-false doesn't cover
        // ending one: the route sync keeps a peer's audio leg in step with the selected line.
        await SyncPeerRouteAsync();
    }

    /// <summary>Toggles a phone call. Ringing → answer: a greeting from the other station plays
    /// before the channel is selected.</summary>
    public async Task TogglePhoneCallAsync(string target)
    {
        if (ActivePhoneCall == target)
        {
            await HangUpPhoneAsync(revertToDefault: true);
            return;
        }

        // Answering a ringing call connects at once, with no dial delay and no hub call.
        if (IncomingCallTargets.Remove(target))
        {
            // Cancels any outgoing dial still in its delay so it cannot later mark its own target
            // connected.
            _phoneCallCts?.Cancel();
            ActivePhoneCall = target;
            PhoneCallConnected = true;
            SelectedChannel = target;
            _state.NotifyChanged();

            if (_state.CommsModule is not null)
            {
                // Remove hands over the greeting once, so a later call from the same label can't
                // replay it.
                if (_incomingCallGreetings.Remove(target, out var greeting))
                {
                    await _state.CommsModule.InvokeVoidAsync("playAudio", greeting);
                }
                await _state.CommsModule.InvokeVoidAsync("setSelectedChannel", target);
            }
            await SyncPeerRouteAsync();
            return;
        }

        // An open player position: the call is live — connect instantly (no AI line to answer it).
        if (IsLive(target))
        {
            _phoneCallCts?.Cancel();
            ActivePhoneCall = target;
            PhoneCallConnected = true;
            SelectedChannel = target;
            if (_state.CommsModule is not null)
            {
                await _state.CommsModule.InvokeVoidAsync("setSelectedChannel", target);
            }
            _state.NotifyChanged();
            // Route after the live flag is set.
            await SyncPeerRouteAsync();
            return;
        }

        _phoneCallCts?.Cancel();
        // A fresh token per dial; a newer dial or hang-up cancels this one, ending the wait below.
        _phoneCallCts = new CancellationTokenSource();
        var ct = _phoneCallCts.Token;

        ActivePhoneCall = target;
        PhoneCallConnected = false;
        _state.NotifyChanged();

        // The 1.5 s wait stands in for ringing before the automated line picks up.
        try { await Task.Delay(TimeSpan.FromSeconds(1.5), ct); }
        catch (TaskCanceledException) { return; }
        // Guards against the call having been switched while waiting without cancellation reaching
        // here.
        if (ActivePhoneCall != target) return;

        PhoneCallConnected = true;
        SelectedChannel = target;
        if (_state.CommsModule is not null)
        {
            await _state.CommsModule.InvokeVoidAsync("setSelectedChannel", target);
        }
        _state.NotifyChanged();
        await SyncPeerRouteAsync();

        // The call is answered → the directed AI's pickup greeting plays.
        if (_state.Hub is not { } hub) return;
        try
        {
            var result = await hub.InvokeAsync<VoiceCommandResultDto>(
                "AnswerPhoneCallAsync", [target], ct);
            // The call may have been hung up or retargeted while the server answered.
            if (ActivePhoneCall != target || _state.CommsModule is null)
            {
                return; // call dropped, or no audible module — skip the audio
            }
            if (result.ReadbackAudioWav is not null)
            {
                await _state.CommsModule.InvokeVoidAsync("playAudio", result.ReadbackAudioWav);
            }
        }
        catch (Exception) { /* server doesn't answer (or the call dropped) — no greeting */ }
    }

    private async Task HangUpPhoneAsync(bool revertToDefault = true)
    {
        // Cancelling first stops a pending dial from reconnecting after the call is cleared.
        _phoneCallCts?.Cancel();
        ActivePhoneCall = null;
        PhoneCallConnected = false;
        // Without the revert the selected channel stays on the call target until the caller sets a
        // new one.
        if (revertToDefault)
        {
            SelectedChannel = DefaultDirectChannel;
            if (_state.CommsModule is not null)
            {
                await _state.CommsModule.InvokeVoidAsync("setSelectedChannel", SelectedChannel);
            }
        }
        _state.NotifyChanged();
        // The connected call's remote party may be a human: drop the route (hang-up revert only —
        // a retarget syncs the route itself).
        if (revertToDefault)
        {
            await SyncPeerRouteAsync();
        }
    }

    public async Task SubmitCommsRecordingAsync(string targetPosition, byte[] wavAudio)
    {
        if (_state.Hub is not { } hub) return;

        try
        {
            var result = await hub.InvokeAsync<VoiceCommandResultDto>(
                "SubmitCommsTransmissionAsync", [targetPosition, wavAudio]);

            if (result.Success)
            {
                _state.CommandError = null;
                if (_state.CommsModule is not null && result.ReadbackAudioWav is not null)
                {
                    await _state.CommsModule.InvokeVoidAsync("playAudio", result.ReadbackAudioWav);
                }
            }
            else
            {
                _state.CommandError = VoiceUnavailableMessage(result)
                    ?? result.ErrorMessage ?? $"Didn't understand transmission to {targetPosition}.";
            }
        }
        catch (Exception ex)
        {
            _state.CommandError = SimulatorUiState.ExtractServerErrorMessage(ex);
        }

        _state.NotifyChanged();
    }

    public void Dispose()
    {
        _phoneCallCts?.Cancel();
        // Unsubscribes only if AttachPeerVoice subscribed; PeerVoice must still be the same
        // instance for this to take effect.
        if (_peerVoiceChanged is not null && _state.PeerVoice is { } pv) pv.Changed -= _peerVoiceChanged;
    }
}
