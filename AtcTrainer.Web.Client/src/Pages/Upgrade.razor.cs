/*
 * Shows the upgrade page's plans, the signed-in account and the site settings, and lets the user
 * start a checkout or open the billing portal. On first render the page registers a persistence
 * callback. It then either restores those values from persisted component state or fetches them
 * all at once. When the URL carries a session_id, the checkout result becomes a success banner.
 * Checkout and portal actions call the account API and either send the browser to the returned URL
 * or record an error message for the page to show.
 */
using System.Net.Http.Json;
using AtcTrainer.Contracts.Billing;
using AtcTrainer.Contracts.Enums;
using AtcTrainer.Contracts.Me;
using AtcTrainer.Contracts.Tiers;
using AtcTrainer.Web.Client.Services.Api;
using AtcTrainer.Web.Client.Shared;
using Microsoft.AspNetCore.Components;

namespace AtcTrainer.Web.Client.Pages;

public partial class Upgrade : IDisposable
{
    private const string SupportEmail = "info@support.example";

    [Inject]
    private PersistentComponentState ApplicationState { get; set; } = default!;

    [Inject]
    private NavigationManager Nav { get; set; } = default!;

    [Inject]
    private IPublicApi PublicClient { get; set; } = default!;

    [Inject]
    private IAccountApi AccountClient { get; set; } = default!;

    private PersistingComponentStateSubscription persistingSubscription;

    private List<TierDto>? tiers;
    private MeDto? me;
    private AtcTrainer.Contracts.Admin.PublicSiteSettingsDto? settings;
    private string? loadError;
    private bool paymentsEnabled;
    private Guid? checkoutTierId;
    private string? checkoutError;
    private Guid? checkoutErrorTierId;
    private bool portalLoading;
    private string? portalError;
    private string? successBannerText;

    [SupplyParameterFromQuery(Name = "session_id")]
    public string? SessionId { get; set; }

    protected override async Task OnInitializedAsync()
    {
        // Registered before any loading, so whatever this render ends up holding is written out
        // when the host persists component state. Dispose removes the subscription.
        persistingSubscription = ApplicationState.RegisterOnPersisting(PersistLoadedState);

        // A successful restore skips every API call, including the checkout-session lookup. The
        // banner then comes only from persisted state.
        if (TryRestoreFromPersistedState())
        {
            return;
        }

        try
        {
            // All four requests start before any is awaited, so they run concurrently. If an
            // awaited task throws, the fields assigned after it stay unset and loadError is shown
            // instead.
            Task<List<TierDto>> tiersTask = PublicClient.GetTiersAsync();
            Task<MeDto?> meTask = AccountClient.GetMeAsync();
            Task<AtcTrainer.Contracts.Admin.PublicSiteSettingsDto?> settingsTask = PublicClient.GetSiteSettingsAsync();
            Task<CheckoutSessionResultDto?> checkoutResultTask = TryGetCheckoutResultAsync();

            tiers = await tiersTask;
            me = await meTask;
            settings = await settingsTask;
            // A missing settings object and a false or null flag both leave payments disabled.
            paymentsEnabled = settings?.PaymentsEnabled == true;

            // A failed session lookup yields null rather than an exception, so a bad session_id
            // hides the banner instead of failing the page.
            CheckoutSessionResultDto? checkoutResult = await checkoutResultTask;
            if (checkoutResult is not null)
            {
                successBannerText = $"You changed your Tier to: {checkoutResult.TierName}";
                // Replacing the history entry with the bare path drops session_id, so a reload
                // does not repeat the lookup.
                Nav.NavigateTo("/upgrade", forceLoad: false, replace: true);
            }
        }
        catch (Exception ex)
        {
            loadError = $"Could not load plans: {ApiProblem.Describe(ex)}";
        }
    }

    private bool TryRestoreFromPersistedState()
    {
        // All three keys must be present and tiers must be non-null. A persisted null for me or
        // settings still counts as restored.
        if (!ApplicationState.TryTakeFromJson("tiers", out List<TierDto>? persistedTiers) ||
            !ApplicationState.TryTakeFromJson("me", out MeDto? persistedMe) ||
            !ApplicationState.TryTakeFromJson("settings", out AtcTrainer.Contracts.Admin.PublicSiteSettingsDto? persistedSettings) ||
            persistedTiers is null)
        {
            return false;
        }

        tiers = persistedTiers;
        me = persistedMe;
        settings = persistedSettings;
        paymentsEnabled = settings?.PaymentsEnabled == true;

        if (!string.IsNullOrWhiteSpace(SessionId))
        {
            // With a session_id in the URL, restoring also needs the banner saved under that id.
            // Without it the page falls back to fetching.
            if (!ApplicationState.TryTakeFromJson($"successBannerText:{SessionId}", out string? persistedBanner))
            {
                return false;
            }

            successBannerText = persistedBanner;
        }

        return true;
    }

    private Task PersistLoadedState()
    {
        ApplicationState.PersistAsJson("tiers", tiers);
        ApplicationState.PersistAsJson("me", me);
        ApplicationState.PersistAsJson("settings", settings);

        if (!string.IsNullOrWhiteSpace(SessionId))
        {
            // The key carries the session id, so session "abc" stores under
            // "successBannerText:abc" and is only restored for that same query value.
            ApplicationState.PersistAsJson($"successBannerText:{SessionId}", successBannerText);
        }

        return Task.CompletedTask;
    }

    public void Dispose()
    {
        // Stops the persistence callback from running for a component that is gone.
        persistingSubscription.Dispose();
    }

    private async Task<CheckoutSessionResultDto?> TryGetCheckoutResultAsync()
    {
        if (string.IsNullOrWhiteSpace(SessionId))
        {
            return null;
        }

        try
        {
            return await AccountClient.GetCheckoutSessionAsync(SessionId);
        }
        catch (HttpRequestException)
        {
            return null;
        }
    }

    private async Task StartCheckoutAsync(TierDto t)
    {
        // checkoutTierId marks the tier whose request is in flight. On failure the error is tied
        // to that tier and the marker is cleared. On success it stays set while the browser
        // leaves.
        checkoutTierId = t.Id;
        checkoutError = null;
        checkoutErrorTierId = null;
        try
        {
            var request = new CreateCheckoutRequest(t.Id);
            var response = await AccountClient.StartCheckoutAsync(request);
            if (!response.IsSuccessStatusCode)
            {
                checkoutError = await ApiProblem.ReadMessageAsync(response);
                checkoutErrorTierId = t.Id;
                checkoutTierId = null;
                return;
            }

            var session = await response.Content.ReadFromJsonAsync<CheckoutSessionDto>();
            // forceLoad makes the browser do a full navigation to the API-supplied URL instead of
            // routing inside the app.
            Nav.NavigateTo(session!.Url, forceLoad: true);
        }
        catch (Exception ex)
        {
            checkoutError = ApiProblem.Describe(ex);
            checkoutErrorTierId = t.Id;
            checkoutTierId = null;
        }
    }

    private async Task StartPortalAsync()
    {
        // portalLoading is reset only on failure. On success the page is left while still showing
        // the loading state.
        portalLoading = true;
        portalError = null;
        try
        {
            var response = await AccountClient.OpenBillingPortalAsync();
            if (!response.IsSuccessStatusCode)
            {
                portalError = await ApiProblem.ReadMessageAsync(response);
                portalLoading = false;
                return;
            }

            var session = await response.Content.ReadFromJsonAsync<CheckoutSessionDto>();
            Nav.NavigateTo(session!.Url, forceLoad: true);
        }
        catch (Exception ex)
        {
            portalError = ApiProblem.Describe(ex);
            portalLoading = false;
        }
    }

    private string RequestTierMailto(TierDto t)
    {
        // Escaping keeps spaces, quotes and newlines intact in the mailto query. If me is null,
        // the account email line is left empty.
        string subject = Uri.EscapeDataString("ATC Trainer Request - Tier Change");
        string body = Uri.EscapeDataString(
            $"I'd like to request a change to the \"{t.Name}\" tier.\n\n" +
            $"Account email: {me?.Email}");
        return $"mailto:{SupportEmail}?subject={subject}&body={body}";
    }
}
