/*
 * Declares the signed-in account calls. Reads come back as typed contract objects, while each
 * action returns the raw HttpResponseMessage, so the caller checks the status and reads any body
 * itself.
 */
using AtcTrainer.Contracts.Billing;
using AtcTrainer.Contracts.Classes;
using AtcTrainer.Contracts.Feedback;
using AtcTrainer.Contracts.Me;

namespace AtcTrainer.Web.Client.Services.Api;

/// <summary>Signed-in account surface: profile, permissions, quota usage, class assignments,
/// blocked users, tutorial/notice flags, billing, and feedback.</summary>
public interface IAccountApi
{
    /// <summary>
    /// The result is nullable, so a caller must handle getting no profile back.
    /// </summary>
    Task<MeDto?> GetMeAsync(CancellationToken ct = default);

    /// <summary>The signed-in user's permission slugs.</summary>
    Task<List<string>> GetPermissionsAsync(CancellationToken ct = default);
    Task<List<QuotaUsageDto>> GetQuotaAsync(CancellationToken ct = default);
    Task<List<MyClassAssignmentsDto>> GetMyAssignmentsAsync(CancellationToken ct = default);
    Task<List<BlockedUserDto>> GetBlockedUsersAsync(CancellationToken ct = default);
    /// <summary>
    /// Takes only the user's id and sends no request body.
    /// </summary>
    Task<HttpResponseMessage> UnblockUserAsync(Guid userId, CancellationToken ct = default);
    Task<HttpResponseMessage> ConsumeModeSwitchNoticeAsync(CancellationToken ct = default);
    Task<HttpResponseMessage> SetModeAsync(SetModeRequest request, CancellationToken ct = default);
    Task<HttpResponseMessage> MarkTutorialSeenAsync(CancellationToken ct = default);
    /// <summary>
    /// Looks up a checkout by its session id string; the result is nullable, so callers handle
    /// null.
    /// </summary>
    Task<CheckoutSessionResultDto?> GetCheckoutSessionAsync(string sessionId, CancellationToken ct = default);
    /// <summary>
    /// Neither this call nor the billing portal call returns a typed result, so whatever the
    /// response carries is read by the caller.
    /// </summary>
    Task<HttpResponseMessage> StartCheckoutAsync(CreateCheckoutRequest request, CancellationToken ct = default);
    Task<HttpResponseMessage> OpenBillingPortalAsync(CancellationToken ct = default);

    /// <summary>Sends a feedback report.</summary>
    Task<HttpResponseMessage> SubmitFeedbackReportAsync<TRequest>(TRequest request, CancellationToken ct = default);
}
