using AtcTrainer.Contracts.Enums;
using AtcTrainer.Contracts.Simulation;
using AtcTrainer.Web.Client.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.SignalR.Client;

namespace AtcTrainer.Web.Client.Shared.Simulator;

/// <summary>
/// Every hub command and persisted view preference the simulator screen can issue, kept as a plain
/// C# class so the screen only binds its markup and delegates each call here.
/// </summary>
public sealed class SimulatorSession
{
    public const string NotConnectedMessage =
        "Not connected to the simulation server right now. Wait for it to reconnect, then try again.";

    /// <summary>The longest report reason the server accepts.</summary>
    public const int ReportReasonMaxLength = 500;

    /// <summary>Shown when the hub refuses a block because the block limit is reached.</summary>
    public const string BlockLimitMessage = "You have blocked the maximum number of people.";

    /// <summary>Shown when the hub throttles a report.</summary>
    public const string ReportThrottledMessage = "You have sent too many reports in the last hour. Try again later.";

    /// <summary>Shown when an invite cannot be created because of the open-invite cap.</summary>
    public const string InviteLimitMessage = "You already have the maximum number of open invites. Revoke one first.";

    // The guard a command checks before it reaches the hub.
    private enum Guard { None, Rules, Atis, Moderate }

    private readonly SimulatorUiState _state;

    public SimulatorSession(SimulatorUiState state)
    {
        _state = state;
    }

    // ---------------- shared plumbing ----------------

    /// <summary>
    /// Runs a single hub call behind the guard configured for it, surfacing any failure through
    /// <see cref="SimulatorUiState.CommandError"/> instead of letting the circuit fault. Returns whether
    /// the call went through, for callers that only refresh on success.
    /// </summary>
    private async Task<bool> RunAsync(Func<ISimulationHub, Task> call, Guard guard = Guard.Rules)
    {
        // A missing hub returns false without setting CommandError, so the user sees no message in
        // that case.
        var hub = _state.Hub;
        if (hub is null)
            return false;

        // Guard.None skips the permission check entirely. Omitting the guard argument means
        // Guard.Rules, so a new command without an explicit guard is refused unless the user may
        // set the session rules.
        var refusal = guard switch
        {
            Guard.Rules when !_state.CanSetRules => _state.RulesDeniedReason,
            Guard.Atis when !_state.CanControlAtis =>
                "Only the host or a seated controller can change the ATIS. Take a seat in the Controller menu first.",
            Guard.Moderate when !_state.CanModerate => "Only the host or a supervisor can manage who is in the session.",
            _ => null
        };
        if (refusal is not null)
        {
            Fail(refusal);
            return false;
        }

        // The permission check runs before the connection check, so a user without rights sees the
        // permission message even while disconnected.
        if (hub.State != HubConnectionState.Connected)
        {
            Fail(NotConnectedMessage);
            return false;
        }

        try
        {
            await call(hub);
            return true;
        }
        catch (Exception ex)
        {
            Fail(SimulatorUiState.ExtractServerErrorMessage(ex));
            return false;
        }
    }

    /// <summary>
    /// Like <see cref="RunAsync"/> but returns the message to show instead of setting it, and surfaces a
    /// friendly message for an expected refusal instead of the raw server error.
    /// </summary>
    private async Task<string?> TryAsync(
        Func<ISimulationHub, Task> call, Guard guard, IReadOnlyDictionary<string, string> messages)
    {
        // Unlike RunAsync, a missing hub here returns the not-connected message, because callers
        // of TryAsync show whatever string comes back.
        var hub = _state.Hub;
        if (hub is null)
            return NotConnectedMessage;
        // Only Guard.Moderate is enforced here. Any other guard passed to TryAsync skips the
        // permission check and goes straight to the connection check.
        if (guard == Guard.Moderate && !_state.CanModerate)
            return "Only the host or a supervisor can manage who is in the session.";
        if (hub.State != HubConnectionState.Connected)
            return NotConnectedMessage;
        try
        {
            await call(hub);
            return null;
        }
        catch (Exception ex)
        {
            // Only the error code is used to look up a friendly message. A code missing from the
            // map, or an error without a code, falls back to the extracted server message.
            var (code, _) = HubError.Parse(ex.Message);
            return code is not null && messages.TryGetValue(code, out var friendly)
                ? friendly
                : SimulatorUiState.ExtractServerErrorMessage(ex);
        }
    }

    private void Fail(string message)
    {
        // CommandError holds only the latest failure, and each new failure overwrites the previous
        // message.
        _state.CommandError = message;
        _state.NotifyChanged();
    }

    /// <summary>
    /// Persists one view-preference change and applies it to the live session immediately. Without a
    /// store the change is kept in memory but nothing is written.
    /// </summary>
    private async Task UpdateView(Func<ViewPreferences, ViewPreferences> apply)
    {
        // The new view is applied to the live session before the write, so the screen updates even
        // if saving is slow.
        var updated = apply(_state.Sim.View);
        _state.Sim.SetView(updated);
        if (_state.ViewStore is not null)
            await _state.ViewStore.SaveAsync(_state.MyUserId, updated);
    }

    /// <summary>
    /// Toggles one position in the persisted set of active (subscribed) runways.
    /// </summary>
    public Task ToggleRunwayActiveAsync(Guid runwayId) => UpdateView(v =>
    {
        // Toggling removes the id when present and appends it otherwise. For example, toggling B
        // on [A, B] gives [A], and toggling C gives [A, B, C].
        return v with
        {
            ActiveRunwayIds = v.ActiveRunwayIds.Contains(runwayId)
                ? v.ActiveRunwayIds.Where(id => id != runwayId).ToList()
                : [.. v.ActiveRunwayIds, runwayId]
        };
    });

    // ---------------- position ----------------

    public async Task TogglePositionAsync(string position) => await RunAsync(async hub =>
    {
        // Release when you already hold this seat; otherwise take it.
        if (_state.Sim.Seats.GetValueOrDefault(position) is { } occupant && occupant == _state.MyUserId)
            await hub.InvokeAsync("ReleasePosition", position);
        else
            if (!await hub.InvokeAsync<bool>("TakePosition", position))
                Fail($"{position} is already taken.");
    }, Guard.None);

    /// <summary>
    /// Starts or pauses the running clock; refused unless you may set the session rules.
    /// </summary>
    public Task TogglePlayPauseAsync() =>
        RunAsync(hub => hub.InvokeAsync("SetRunning", !_state.Sim.IsRunning));

    private Task UpdateSettingsAsync(Func<SessionSettingsDto, SessionSettingsDto> apply) =>
        RunAsync(hub => hub.InvokeAsync("UpdateSessionSettings", apply(_state.Sim.Settings)));

    public Task OnAllowMultiSeatChangedAsync(ChangeEventArgs e)
    {
        // Any value that is not a boolean true, including null or a string, is read as false.
        var value = e.Value is bool b && b;
        return UpdateSettingsAsync(s => s with { AllowMultiSeatPerPosition = value });
    }

    public Task OnDisplayRouteOnSelectChangedAsync(ChangeEventArgs e)
    {
        var value = e.Value is bool b && b;
        return UpdateView(v => v with { DisplayRouteOnSelect = value });
    }

    public Task OnAllowMousePanChangedAsync(ChangeEventArgs e)
    {
        var value = e.Value is bool b && b;
        return UpdateView(v => v with { AllowMousePan = value });
    }

    public Task OnLabelFontSizeChangedAsync(ChangeEventArgs e)
    {
        // Input that does not parse is ignored and nothing is saved, so the previous font size
        // stays.
        if (!int.TryParse(e.Value?.ToString(), System.Globalization.NumberStyles.Integer,
                System.Globalization.CultureInfo.InvariantCulture, out var value))
            return Task.CompletedTask;
        return UpdateView(v => v with { LabelFontSizePx = value });
    }

    public Task OnShowHistoryDotsChangedAsync(ChangeEventArgs e)
    {
        var value = e.Value is bool b && b;
        return UpdateView(v => v with { ShowHistoryDots = value });
    }

    public Task OnAlwaysShowJoinCodeChangedAsync(ChangeEventArgs e)
    {
        var value = e.Value is bool b && b;
        return UpdateView(v => v with { AlwaysShowJoinCode = value });
    }

    public Task OnHistoryDotSpanChangedAsync(ChangeEventArgs e)
    {
        // Spans under 5 seconds are dropped silently. For example, "3" or "abc" leaves the span
        // unchanged, while "5" is saved.
        if (!int.TryParse(e.Value?.ToString(), System.Globalization.NumberStyles.Integer,
                System.Globalization.CultureInfo.InvariantCulture, out var value) || value < 5)
            return Task.CompletedTask;
        return UpdateView(v => v with { HistoryDotSpanSec = value });
    }

    // ---------------- join policy ----------------

    public Task SetJoinPolicyAsync(JoinPolicy policy) =>
        RunAsync(hub => hub.InvokeAsync("SetJoinPolicy", policy), Guard.Moderate);

    /// <summary>
    /// The new code returned by the hub is discarded. The screen only learns the rotated code
    /// through its live session state.
    /// </summary>
    public Task RotateJoinCodeAsync() =>
        RunAsync(hub => hub.InvokeAsync<string>("RotateJoinCode"), Guard.Moderate);

    /// <summary>Returns whether the hub accepted the call.</summary>
    public Task<bool> ResolveJoinRequestAsync(Guid userId, bool admit, bool alsoBlock) =>
        RunAsync(hub => hub.InvokeAsync("ResolveJoinRequest", userId, admit, alsoBlock), Guard.Moderate);

    public Task<bool> RemoveParticipantAsync(Guid userId, bool ban) =>
        RunAsync(hub => hub.InvokeAsync("RemoveParticipant", userId, ban), Guard.Moderate);

    public Task SetAudienceAsync(JoinAudience audience) =>
        RunAsync(hub => hub.InvokeAsync("SetAudience", audience), Guard.Moderate);

    /// <summary>Returns the friendly refusal message to show, or <c>null</c> when the block succeeded.</summary>
    public Task<string?> BlockUserPermanentlyAsync(Guid userId) =>
        TryAsync(hub => hub.InvokeAsync("BlockUserPermanently", userId), Guard.Moderate,
            new Dictionary<string, string> { ["limit_reached"] = BlockLimitMessage });

    /// <summary>
    /// Returns the friendly message to show — including the throttle message — or <c>null</c> when the
    /// report was accepted. The reason is trimmed and blanked out when empty, and rejected locally when
    /// over the limit so no doomed call is made.
    /// </summary>
    public Task<string?> ReportParticipantAsync(Guid userId, string? reason)
    {
        // Whitespace-only or null reasons are sent as null. The length limit applies after
        // trimming, so 490 characters padded with 20 spaces is accepted.
        var trimmed = string.IsNullOrWhiteSpace(reason) ? null : reason.Trim();
        // Over-long reasons are refused locally, with no hub call and no connection or permission
        // check.
        return trimmed is { Length: > ReportReasonMaxLength }
            ? Task.FromResult<string?>($"The reason can be at most {ReportReasonMaxLength} characters.")
            : TryAsync(hub => hub.InvokeAsync("ReportParticipant", userId, trimmed), Guard.Moderate,
                new Dictionary<string, string> { ["throttled"] = ReportThrottledMessage });
    }

    public async Task<(CreatedInviteDto? Invite, string? Error)> CreateInviteAsync(
        int lifetimeMinutes, Guid? boundUserId = null)
    {
        // The invite is captured from inside the call, so it stays null whenever the call fails or
        // is refused.
        CreatedInviteDto? created = null;
        var error = await TryAsync(async hub =>
        {
            created = boundUserId is { } id
                ? await hub.InvokeAsync<CreatedInviteDto>("CreateInviteForUser", lifetimeMinutes, id)
                : await hub.InvokeAsync<CreatedInviteDto>("CreateInvite", lifetimeMinutes);
        }, Guard.Moderate, new Dictionary<string, string> { ["limit_reached"] = InviteLimitMessage });
        // Exactly one side is meaningful: an invite with a null error on success, or a null invite
        // with a message on failure.
        return (created, error);
    }

    /// <summary>
    /// The empty map means every failure shows the extracted server message rather than a friendly
    /// one.
    /// </summary>
    public Task<string?> RevokeInviteAsync(Guid inviteId) =>
        TryAsync(hub => hub.InvokeAsync("RevokeInvite", inviteId), Guard.Moderate,
            new Dictionary<string, string>());

    /// <summary>Returns the message to show, or <c>null</c> when the invites were revoked.</summary>
    public Task<string?> RevokeAllInvitesAsync() =>
        TryAsync(hub => hub.InvokeAsync<int>("RevokeAllInvites"), Guard.Moderate,
            new Dictionary<string, string>());

    public Task ReleaseSeatOfAsync(Guid userId, string seatName) =>
        RunAsync(hub => hub.InvokeAsync("ReleaseSeatOf", userId, seatName), Guard.Moderate);

    /// <summary>Changes which field's ATIS you broadcast.</summary>
    public Task SetAtisAirportAsync(string icao) =>
        RunAsync(hub => hub.InvokeAsync("SetAtisAirport", icao), Guard.Atis);

    public Task OnAtisRotationMinutesChangedAsync(ChangeEventArgs e)
    {
        if (!int.TryParse(e.Value?.ToString(), System.Globalization.NumberStyles.Integer,
                System.Globalization.CultureInfo.InvariantCulture, out var value))
            return Task.CompletedTask;
        // Rotation minutes are sent as typed. Apart from parsing, no range is checked on the
        // client.
        return RunAsync(hub => hub.InvokeAsync("SetAtisRotationMinutes", value), Guard.Atis);
    }

    public Task OnAtisModeChangedAsync(ChangeEventArgs e)
    {
        // Enum.TryParse here is case-sensitive and also accepts numeric strings. An unparseable
        // value leaves the mode unchanged without calling the hub.
        if (!Enum.TryParse<AtisMode>(e.Value?.ToString(), out var mode))
            return Task.CompletedTask;
        return RunAsync(hub => hub.InvokeAsync("SetAtisMode", mode), Guard.Atis);
    }

    public Task UpdateConfigIntAsync(ChangeEventArgs e, Func<SimConfigDto, int, SimConfigDto> apply)
    {
        if (!int.TryParse(e.Value?.ToString(), System.Globalization.NumberStyles.Integer,
                System.Globalization.CultureInfo.InvariantCulture, out var value))
            return Task.CompletedTask;

        return RunAsync(async hub =>
        {
            // The whole config is sent, built from the current local snapshot with the one value
            // changed by the caller's apply function.
            await hub.InvokeAsync("UpdateSimConfig", apply(_state.Sim.Config, value));
        });
    }

    /// <summary>
    /// Parses a decimal field (invariant culture) and sends the config with the new value applied.
    /// </summary>
    public Task UpdateConfigDoubleAsync(ChangeEventArgs e, Func<SimConfigDto, double, SimConfigDto> apply)
    {
        // Invariant culture means "2.5" parses but "2,5" does not, whatever the browser locale.
        if (!double.TryParse(e.Value?.ToString(), System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.InvariantCulture, out var value))
            return Task.CompletedTask;

        return RunAsync(hub => hub.InvokeAsync("UpdateSimConfig", apply(_state.Sim.Config, value)));
    }

    public Task UpdateConfigBoolAsync(ChangeEventArgs e, Func<SimConfigDto, bool, SimConfigDto> apply)
    {
        var value = e.Value is bool b && b;
        return RunAsync(hub => hub.InvokeAsync("UpdateSimConfig", apply(_state.Sim.Config, value)));
    }

    // ---------------- session ----------------

    /// <summary>
    /// Ends the session for everyone (host only). The host is then taken to the just-finalised
    /// replay. A second press while ending is ignored.
    /// </summary>
    public async Task EndSessionAsync(NavigationManager nav)
    {
        // EndingSession acts as the re-entry flag, so a second press during the await returns at
        // once. A missing hub also returns silently.
        if (_state.Hub is null || _state.EndingSession)
            return;

        // The host check comes after the re-entry check, so repeated presses during an end in
        // progress never show this message.
        if (!_state.CanEndSession)
        {
            Fail("Only the host can end this session.");
            return;
        }

        // The flag is set before the await so a second press is ignored while the server finalises
        // the replay.
        _state.EndingSession = true;
        // An earlier error is cleared so that a stale message is not shown while ending.
        _state.CommandError = null;

        try
        {
            // EndSessionAsync throws when the server refuses, so reaching here means the session ended.
            if (await _state.Sim.EndSessionAsync() is { } replayId)
                nav.NavigateTo($"/replay/{replayId}");
        }
        catch (Exception ex)
        {
            _state.CommandError = SimulatorUiState.ExtractServerErrorMessage(ex);
            // The flag is reset only on failure, which lets the host try again. On success it
            // stays set as the page navigates away.
            _state.EndingSession = false;
        }

        // Notify on both paths so the screen reflects either the cleared error and ending state or
        // the new error message.
        _state.NotifyChanged();
    }
}
