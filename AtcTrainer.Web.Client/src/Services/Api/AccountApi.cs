using AtcTrainer.Contracts.Billing;
using AtcTrainer.Contracts.Classes;
using AtcTrainer.Contracts.Me;

namespace AtcTrainer.Web.Client.Services.Api;

/// <summary>
/// Account / billing / current-user endpoints: everything "per me" that the controller or the
/// shell components call.
/// </summary>
public sealed class AccountApi(HttpClient http) : ApiClientBase(http), IAccountApi
{
    /// <summary>
    /// A null result comes from the shared base helper, not from this endpoint, so callers must
    /// handle a missing user.
    /// </summary>
    public Task<MeDto?> GetMeAsync(CancellationToken ct = default) => GetAsync<MeDto>("api/me", ct);
    public Task<List<string>?> GetPermissionsAsync(CancellationToken ct = default) => GetAsync<List<string>>("api/me/permissions", ct);

    /// <summary>This account's quota counters, one per metered operation.</summary>
    public Task<List<QuotaUsageDto>?> GetQuotaAsync(CancellationToken ct = default) =>
        GetAsync<List<QuotaUsageDto>>("api/me/quota", ct);

    /// <summary>The class assignments the signed-in user is enrolled in.</summary>
    public Task<List<MyClassAssignmentsDto>?> GetMyAssignmentsAsync(CancellationToken ct = default) =>
        GetAsync<List<MyClassAssignmentsDto>>("api/me/assignments", ct);

    /// <summary>
    /// A null result means the list could not be read, which is distinct from an empty list of
    /// blocked users.
    /// </summary>
    public Task<List<BlockedUserDto>?> GetBlockedUsersAsync(CancellationToken ct = default) =>
        GetAsync<List<BlockedUserDto>>("api/me/blocked-users", ct);

    /// <summary>
    /// Returns the raw response, so the caller reads the status code and owns disposing it.
    /// </summary>
    public Task<HttpResponseMessage> UnblockUserAsync(Guid userId, CancellationToken ct = default) =>
        DeleteAsync($"api/me/blocked-users/{userId}", ct);

    /// <summary>Acknowledges the add-on mode switch.</summary>
    public Task<HttpResponseMessage> ConsumeModeSwitchNoticeAsync(CancellationToken ct = default) =>
        PostEmptyAsync("api/me/mode-switch-notice/consume", ct);

    /// <summary>Switches the viewer between Personal and Organization mode.</summary>
    public Task<HttpResponseMessage> SetModeAsync(SetModeRequest request, CancellationToken ct = default) =>
        PutAsync("api/me/mode", request, ct);

    /// <summary>Records that the viewer has seen the How-it-works tutorial.</summary>
    public Task<HttpResponseMessage> MarkTutorialSeenAsync(CancellationToken ct = default) =>
        PostEmptyAsync("api/me/tutorial-seen", ct);

    /// <summary>
    /// The session id is escaped so a slash or query character in it stays inside one path segment.
    /// </summary>
    public Task<CheckoutSessionResultDto?> GetCheckoutSessionAsync(string sessionId, CancellationToken ct = default) =>
        GetAsync<CheckoutSessionResultDto>($"api/billing/checkout-session/{Uri.EscapeDataString(sessionId)}", ct);

    /// <summary>
    /// Hands back the raw response; success and any redirect data are read by the caller.
    /// </summary>
    public Task<HttpResponseMessage> StartCheckoutAsync(CreateCheckoutRequest request, CancellationToken ct = default) =>
        PostAsync("api/billing/checkout", request, ct);

    /// <summary>
    /// Posts an empty body; the caller reads the portal destination from the returned response.
    /// </summary>
    public Task<HttpResponseMessage> OpenBillingPortalAsync(CancellationToken ct = default) =>
        PostEmptyAsync("api/billing/portal", ct);

    /// <summary>ATC bug / unusual-traffic report submission.</summary>
    public Task<HttpResponseMessage> SubmitFeedbackReportAsync<TRequest>(TRequest request, CancellationToken ct = default) =>
        PostAsync("api/feedback-reports", request, ct);
}
