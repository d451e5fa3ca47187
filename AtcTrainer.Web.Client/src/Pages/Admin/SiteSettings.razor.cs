/*
 * An admin page that loads the site-wide settings, copies them into editable form fields, tracks
 * unsaved changes, asks for confirmation before risky changes, and saves them back along with the
 * version that was loaded. Initialization checks permissions and fetches the settings once, then
 * persists both through PersistentComponentState so a later render can restore them instead of
 * fetching again. ApplyFromSettings copies the DTO into the fields, IsDirty compares the fields
 * with it, and SaveAsync builds a new DTO from them. A 30-second timer only triggers re-renders so
 * the sign-off countdown stays current. Dispose releases the timer and the persisting
 * subscription.
 */
using System.Collections.Generic;
using System.Net.Http.Json;
using AtcTrainer.Contracts.Admin;
using AtcTrainer.Web.Client.Services;
using AtcTrainer.Web.Client.Services.Api;
using AtcTrainer.Web.Client.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;

namespace AtcTrainer.Web.Client.Pages.Admin;

/// <summary>The global switches: registrations, payments, prices, sign-off.</summary>
[Authorize]
[Route("/admin/site-settings")]
public partial class SiteSettings : IDisposable
{
    /// <summary>
    /// PersistLoadedState and TryRestoreFromPersistedState share these keys, so they must stay
    /// identical in both.
    /// </summary>
    private const string StateKey = "settings";
    private const string AdminKey = "isAdmin";

    /// <summary>
    /// Kept so Dispose can unregister the persisting callback.
    /// </summary>
    private PersistingComponentStateSubscription persistingSubscription;

    [Inject] private IToastService Toasts { get; set; } = null!;
    [Inject] private PersistentComponentState ApplicationState { get; set; } = null!;
    [Inject] private IAdminApi AdminClient { get; set; } = null!;
    [Inject] private IAccountApi AccountClient { get; set; } = null!;
    [Inject] private TimeProvider Time { get; set; } = null!;

    private bool isAdmin;
    private SiteSettingsDto? settings;

    private bool signupsEnabled;
    private bool paymentsEnabled;
    private bool showPrices;
    private bool loginsEnabled;
    private bool allowButtonOnlyWhenBusy = true;
    private AtcTrainer.Contracts.Capacity.CapacityOverride capacityOverride
        = AtcTrainer.Contracts.Capacity.CapacityOverride.Auto;
    private int? maxActiveSessions;
    /// <summary>
    /// Holds UTC clock time with Kind Unspecified; SaveAsync and MinutesToSignOff read it as UTC.
    /// </summary>
    private DateTime? signOffAtLocalInput;
    private bool signOffTimerEnabled;
    /// <summary>
    /// Its callback does nothing but re-render.
    /// </summary>
    private System.Threading.Timer? countdownTimer;

    private string? saveError;
    private bool saving;
    private DateTimeOffset? savedAt;
    /// <summary>
    /// While true, the risk confirmation is shown instead of saving.
    /// </summary>
    private bool confirmRisky;

    protected override async Task OnInitializedAsync()
    {
        // Registered before any early return, so the admin flag is persisted for non-admins as
        // well.
        persistingSubscription = ApplicationState.RegisterOnPersisting(PersistLoadedState);

        // If restore fails (no persisted flag, or admin without settings), the permissions and
        // settings are fetched again below.
        if (TryRestoreFromPersistedState())
        {
            return;
        }

        try
        {
            // A null permission list becomes empty, so isAdmin ends up false.
            var permissions = await AccountClient.GetPermissionsAsync() ?? [];
            isAdmin = permissions.Contains("site_settings.manage");
        }
        catch (Exception)
        {
            // Any failure here treats the user as a non-admin, and nothing is loaded.
            isAdmin = false;
        }

        if (!isAdmin)
        {
            return;
        }

        try
        {
            // If this throws HttpRequestException, settings stays null: IsDirty is false and
            // RiskLines yields nothing. The timer still starts.
            settings = await AdminClient.GetSiteSettingsAsync();
            ApplyFromSettings();
        }
        catch (HttpRequestException)
        {
        }

        // The first tick comes after 30 seconds and then every 30 seconds. The callback runs on a
        // thread-pool thread, so InvokeAsync moves the re-render onto the component's dispatcher.
        countdownTimer = new System.Threading.Timer(
            _ => InvokeAsync(StateHasChanged),
            null,
            TimeSpan.FromSeconds(30),
            TimeSpan.FromSeconds(30));
    }

    private bool TryRestoreFromPersistedState()
    {
        // On a render with nothing persisted, this returns false and the caller fetches.
        if (!ApplicationState.TryTakeFromJson<bool>(AdminKey, out var restoredAdmin))
        {
            return false;
        }

        isAdmin = restoredAdmin;
        if (!isAdmin)
        {
            // For a non-admin the restored flag is enough; no settings are needed.
            return true;
        }

        // Returning false here makes the caller redo the permission check as well as the settings
        // fetch.
        if (!ApplicationState.TryTakeFromJson<SiteSettingsDto>(StateKey, out var restoredSettings)
            || restoredSettings is null)
        {
            return false;
        }

        settings = restoredSettings;
        ApplyFromSettings();

        countdownTimer = new System.Threading.Timer(
            _ => InvokeAsync(StateHasChanged),
            null,
            TimeSpan.FromSeconds(30),
            TimeSpan.FromSeconds(30));
        return true;
    }

    /// <summary>Copies the loaded settings into the form fields; the sign-off time is shown in UTC.</summary>
    private void ApplyFromSettings()
    {
        if (settings is null)
        {
            return;
        }

        signupsEnabled = settings.SignupsEnabled;
        paymentsEnabled = settings.PaymentsEnabled;
        showPrices = settings.ShowPrices;
        loginsEnabled = settings.LoginsEnabled;
        allowButtonOnlyWhenBusy = settings.AllowButtonOnlyWhenBusy;
        capacityOverride = settings.CapacityOverride;
        maxActiveSessions = settings.MaxActiveSessions;
        signOffTimerEnabled = settings.SignOffAtUtc is not null;
        // For example, 14:30+00:00 becomes 14:30 with Kind Unspecified, so the input shows UTC
        // wall-clock time.
        signOffAtLocalInput = settings.SignOffAtUtc is { } at ? DateTime.SpecifyKind(at.UtcDateTime, DateTimeKind.Unspecified) : null;
    }

    /// <summary>Null or below 1 means no concurrency cap.</summary>
    private static int? NormalizedMax(int? v)
        => v is >= 1 ? v : null;

    /// <summary>Seconds must not mark the form dirty.</summary>
    private static DateTime? TruncateToMinute(DateTime? v)
        => v is { } d ? new DateTime(d.Year, d.Month, d.Day, d.Hour, d.Minute, 0, DateTimeKind.Unspecified) : null;

    /// <summary>
    /// Compares normalized values, so a cap of 0 equals a stored null, and 14:30:45 equals 14:30.
    /// With the timer off, the sign-off side compares as null.
    /// </summary>
    private bool IsDirty => settings is not null
                            && (signupsEnabled != settings.SignupsEnabled
                                || paymentsEnabled != settings.PaymentsEnabled
                                || showPrices != settings.ShowPrices
                                || loginsEnabled != settings.LoginsEnabled
                                || allowButtonOnlyWhenBusy != settings.AllowButtonOnlyWhenBusy
                                || capacityOverride != settings.CapacityOverride
                                || NormalizedMax(maxActiveSessions) != settings.MaxActiveSessions
                                || TruncateToMinute(signOffTimerEnabled ? signOffAtLocalInput : null)
                                != TruncateToMinute(settings.SignOffAtUtc?.UtcDateTime));

    /// <summary>
    /// Any value not listed, including Auto, gets the "Auto" label.
    /// </summary>
    private static string OverrideLabel(AtcTrainer.Contracts.Capacity.CapacityOverride o)
        => o switch
        {
            AtcTrainer.Contracts.Capacity.CapacityOverride.ForceNormal => "Force normal",
            AtcTrainer.Contracts.Capacity.CapacityOverride.ForceButtonOnly => "Force button-only",
            AtcTrainer.Contracts.Capacity.CapacityOverride.ForceFull => "Force full",
            _ => "Auto",
        };

    /// <summary>Everything that would lock someone out or disable voice; confirmed before saving.</summary>
    private IEnumerable<string> RiskLines()
    {
        if (settings is null)
        {
            yield break;
        }

        // Each risk warns only when changing away from the loaded value, so re-saving an
        // already-risky setting asks for no confirmation.
        if (!loginsEnabled && settings.LoginsEnabled)
        {
            yield return "Allow logins off: everyone except administrators is blocked from signing in.";
        }

        if (capacityOverride == AtcTrainer.Contracts.Capacity.CapacityOverride.ForceFull
            && settings.CapacityOverride != AtcTrainer.Contracts.Capacity.CapacityOverride.ForceFull)
        {
            yield return "Force full: new simulation sessions are refused for everyone. Running sessions continue.";
        }

        if (capacityOverride == AtcTrainer.Contracts.Capacity.CapacityOverride.ForceButtonOnly
            && settings.CapacityOverride != AtcTrainer.Contracts.Capacity.CapacityOverride.ForceButtonOnly)
        {
            yield return "Force button-only: voice is switched off for everyone, sessions continue on the numpad.";
        }
    }

    private string RiskyMessage => "Saving applies immediately, to everyone:";

    private Task PersistLoadedState()
    {
        // Always written so that a restore can tell a non-admin from a missing entry.
        ApplicationState.PersistAsJson(AdminKey, isAdmin);
        if (isAdmin)
        {
            // May persist null if the fetch failed; restoring then returns false and fetches
            // again.
            ApplicationState.PersistAsJson(StateKey, settings);
        }

        return Task.CompletedTask;
    }

    private void OnSignOffTimerToggled(ChangeEventArgs e)
    {
        // Only a boolean true counts as on; any other value turns the timer off and clears the
        // time.
        signOffTimerEnabled = e.Value is true;
        if (!signOffTimerEnabled)
        {
            signOffAtLocalInput = null;
            return;
        }

        // An existing time is kept; otherwise it defaults to one hour after the current UTC time.
        signOffAtLocalInput ??= Time.GetUtcNow().UtcDateTime.AddHours(1);
    }

    private int? MinutesToSignOff
    {
        get
        {
            if (!signOffTimerEnabled || signOffAtLocalInput is null)
            {
                return null;
            }

            // For example, 10 min 30 s remaining rounds up to 11. A time that is now or in the
            // past yields null.
            var remaining = DateTime.SpecifyKind(signOffAtLocalInput.Value, DateTimeKind.Utc) - Time.GetUtcNow().UtcDateTime;
            return remaining <= TimeSpan.Zero ? null : (int)Math.Ceiling(remaining.TotalMinutes);
        }
    }

    public void Dispose()
    {
        countdownTimer?.Dispose();
        persistingSubscription.Dispose();
    }

    private async Task RequestSaveAsync()
    {
        // Risks are judged against the loaded settings; ConfirmRiskyAsync performs the save once
        // the user accepts.
        if (RiskLines().Any())
        {
            confirmRisky = true;
            return;
        }

        await SaveAsync();
    }

    private void CancelRisky() => confirmRisky = false;

    private async Task ConfirmRiskyAsync()
    {
        confirmRisky = false;
        await SaveAsync();
    }

    private Task DiscardAsync()
    {
        // Reverts the fields to the last loaded settings; when nothing was loaded, the fields stay
        // as they are.
        ApplyFromSettings();
        saveError = null;
        return Task.CompletedTask;
    }

    private async Task SaveAsync()
    {
        // The input is marked as UTC, so the DateTimeOffset gets offset zero.
        DateTimeOffset? signOff = signOffTimerEnabled && signOffAtLocalInput is { } local
            ? new DateTimeOffset(DateTime.SpecifyKind(local, DateTimeKind.Utc))
            : null;

        saving = true;
        saveError = null;

        try
        {
            var payload = new SiteSettingsDto(
                signupsEnabled,
                paymentsEnabled,
                showPrices,
                loginsEnabled,
                signOff,
                allowButtonOnlyWhenBusy,
                capacityOverride,
                NormalizedMax(maxActiveSessions));

            // Sends the loaded version with the update; it is null when no settings were loaded.
            var response = await AdminClient.UpdateSiteSettingsAsync(payload, version: settings?.Version);
            if (response.IsSuccessStatusCode)
            {
                // The server's copy replaces the loaded one, so after ApplyFromSettings IsDirty is
                // false.
                settings = await response.Content.ReadFromJsonAsync<SiteSettingsDto>();
                ApplyFromSettings();
                savedAt = Time.GetUtcNow();
                Toasts.Success("Site settings saved.");
                return;
            }

            // On a non-success response the edited fields are kept and only the error message is
            // shown.
            saveError = await ApiProblem.ReadMessageAsync(response);
        }
        catch (HttpRequestException)
        {
            saveError = "Could not reach the server. Your changes are still here; try again.";
        }
        finally
        {
            // Runs even when an exception other than HttpRequestException escapes, so the saving
            // flag always clears.
            saving = false;
        }
    }
}
