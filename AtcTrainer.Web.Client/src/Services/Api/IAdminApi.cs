/*
 * Declares the admin calls, grouped by area. Most areas pair a typed list read with create, update
 * and delete calls that return the raw HttpResponseMessage for the caller to check. Writes are
 * generic over TRequest, so the request body type is picked at each call site. Some writes also
 * take an optional version string placed after the cancellation token, so a caller either passes
 * it by name or supplies the token first.
 */
using AtcTrainer.Contracts.Admin;
using AtcTrainer.Contracts.Feedback;
using AtcTrainer.Contracts.Notices;
using AtcTrainer.Contracts.Organizations;
using AtcTrainer.Contracts.RuleSets;
using AtcTrainer.Contracts.Tiers;
using AtcTrainer.Contracts.Voices;

namespace AtcTrainer.Web.Client.Services.Api;

/// <summary>Admin-only surface: organizations, tiers, TTS voices, rule sets/phraseology config,
/// site settings, users, notices, roadmap, feedback reports, roles & permissions, and logs.</summary>
public interface IAdminApi
{
    // Organizations.
    Task<List<OrganizationDto>> GetOrganizationsAsync(CancellationToken ct = default);

    /// <summary>
    /// Nothing here constrains TRequest; the body type is whatever the caller passes.
    /// </summary>
    Task<HttpResponseMessage> CreateOrganizationAsync<TRequest>(TRequest request, CancellationToken ct = default);

    /// <summary>
    /// The organization's id is passed separately from the request body.
    /// </summary>
    Task<HttpResponseMessage> UpdateOrganizationAsync<TRequest>(Guid id, TRequest request, CancellationToken ct = default);

    /// <summary>
    /// Id-only, with no body and no version argument.
    /// </summary>
    Task<HttpResponseMessage> DeleteOrganizationAsync(Guid id, CancellationToken ct = default);

    // Site settings.
    Task<SiteSettingsDto?> GetSiteSettingsAsync(CancellationToken ct = default);

    /// <summary>
    /// Unlike most writes here, the body is the same SiteSettingsDto the read returns, so a caller
    /// can read one object, edit it and send it back.
    /// </summary>
    Task<HttpResponseMessage> UpdateSiteSettingsAsync(SiteSettingsDto settings, CancellationToken ct = default,
        string? version = null);
    // Tiers.
    Task<List<TierDto>> GetTiersAsync(CancellationToken ct = default);

    /// <summary>
    /// Same generic create shape as organizations, with no version argument.
    /// </summary>
    Task<HttpResponseMessage> CreateTierAsync<TRequest>(TRequest request, CancellationToken ct = default);

    /// <summary>
    /// Takes no version, unlike the rule set update.
    /// </summary>
    Task<HttpResponseMessage> UpdateTierAsync<TRequest>(Guid id, TRequest request, CancellationToken ct = default);

    /// <summary>
    /// Takes only the tier's id; the response is all the caller gets back.
    /// </summary>
    Task<HttpResponseMessage> MakeTierDefaultAsync(Guid id, CancellationToken ct = default);

    /// <summary>
    /// Id-only delete with no version argument.
    /// </summary>
    Task<HttpResponseMessage> DeleteTierAsync(Guid id, CancellationToken ct = default);

    // Voices.
    Task<List<VoiceDto>> GetVoicesAsync(CancellationToken ct = default);

    /// <summary>
    /// Returns the raw response rather than the created voice.
    /// </summary>
    Task<HttpResponseMessage> CreateVoiceAsync<TRequest>(TRequest request, CancellationToken ct = default);

    /// <summary>
    /// Id-only, like the delete beside it.
    /// </summary>
    Task<HttpResponseMessage> RetryVoiceAsync(Guid id, CancellationToken ct = default);

    /// <summary>
    /// Id-only delete with no version argument.
    /// </summary>
    Task<HttpResponseMessage> DeleteVoiceAsync(Guid id, CancellationToken ct = default);

    // Phraseology configuration.
    Task<PhraseologyConfigDto?> GetPhraseologyConfigAsync(CancellationToken ct = default);

    /// <summary>
    /// The body is generic even though the read returns PhraseologyConfigDto; version is optional
    /// and follows the token.
    /// </summary>
    Task<HttpResponseMessage> UpdatePhraseologyConfigAsync<TRequest>(TRequest request, CancellationToken ct = default,
        string? version = null);
    // Rule sets.
    Task<List<RuleSetDto>> GetRuleSetsAsync(CancellationToken ct = default);

    /// <summary>
    /// Create takes no version; only update and delete accept one here.
    /// </summary>
    Task<HttpResponseMessage> CreateRuleSetAsync<TRequest>(TRequest request, CancellationToken ct = default);

    /// <summary>
    /// Rule sets accept a version on both update and delete, unlike organizations and tiers.
    /// </summary>
    Task<HttpResponseMessage> UpdateRuleSetAsync<TRequest>(Guid id, TRequest request, CancellationToken ct = default,
        string? version = null);

    /// <summary>
    /// version follows the token, so callers pass it by name.
    /// </summary>
    Task<HttpResponseMessage> DeleteRuleSetAsync(Guid id, CancellationToken ct = default, string? version = null);

    // Users.
    Task<List<UserSummaryDto>> GetUsersAsync(CancellationToken ct = default);

    /// <summary>
    /// Returns the raw response rather than the created user.
    /// </summary>
    Task<HttpResponseMessage> CreateUserAsync<TRequest>(TRequest request, CancellationToken ct = default);

    /// <summary>Country → international calling code, for the phone input.</summary>
    Task<Dictionary<string, int>> GetPhoneCallingCodesAsync(CancellationToken ct = default);

    /// <summary>Validates a phone number.</summary>
    Task<PhoneValidateResponse?> ValidatePhoneAsync(PhoneValidateRequest request, CancellationToken ct = default);

    /// <summary>
    /// Role, tier and organization changes are separate calls, each keyed by the user's id with its
    /// own body.
    /// </summary>
    Task<HttpResponseMessage> UpdateUserRoleAsync<TRequest>(Guid id, TRequest request, CancellationToken ct = default);

    /// <summary>
    /// Same shape as the role update: user id plus a generic body.
    /// </summary>
    Task<HttpResponseMessage> UpdateUserTierAsync<TRequest>(Guid id, TRequest request, CancellationToken ct = default);

    /// <summary>
    /// Same shape again: user id plus a generic body.
    /// </summary>
    Task<HttpResponseMessage> UpdateUserOrganizationAsync<TRequest>(Guid id, TRequest request, CancellationToken ct = default);

    /// <summary>
    /// Id-only, with no version argument.
    /// </summary>
    Task<HttpResponseMessage> DeleteUserAsync(Guid id, CancellationToken ct = default);

    // Notices.
    Task<List<NoticeDto>> GetNoticesAsync(CancellationToken ct = default);

    /// <summary>
    /// Generic create returning the raw response.
    /// </summary>
    Task<HttpResponseMessage> CreateNoticeAsync<TRequest>(TRequest request, CancellationToken ct = default);

    /// <summary>
    /// Keyed by the notice's id, with no version argument.
    /// </summary>
    Task<HttpResponseMessage> UpdateNoticeAsync<TRequest>(Guid id, TRequest request, CancellationToken ct = default);

    /// <summary>
    /// Id-only delete.
    /// </summary>
    Task<HttpResponseMessage> DeleteNoticeAsync(Guid id, CancellationToken ct = default);

    // Roadmap.
    Task<List<RoadmapItemDto>> GetRoadmapAsync(CancellationToken ct = default);

    /// <summary>
    /// Generic create returning the raw response.
    /// </summary>
    Task<HttpResponseMessage> CreateRoadmapItemAsync<TRequest>(TRequest request, CancellationToken ct = default);

    /// <summary>
    /// Keyed by the item's id, with no version argument.
    /// </summary>
    Task<HttpResponseMessage> UpdateRoadmapItemAsync<TRequest>(Guid id, TRequest request, CancellationToken ct = default);

    /// <summary>
    /// Id-only delete.
    /// </summary>
    Task<HttpResponseMessage> DeleteRoadmapItemAsync(Guid id, CancellationToken ct = default);

    // Feedback reports.
    Task<List<FeedbackReportDto>> GetFeedbackReportsAsync(CancellationToken ct = default);

    /// <summary>
    /// There is no create here; reports arrive through the account surface's feedback submit call.
    /// </summary>
    Task<HttpResponseMessage> UpdateFeedbackReportAsync<TRequest>(Guid id, TRequest request, CancellationToken ct = default);

    /// <summary>
    /// Id-only delete.
    /// </summary>
    Task<HttpResponseMessage> DeleteFeedbackReportAsync(Guid id, CancellationToken ct = default);

    // Roles & permissions.
    Task<List<RoleDto>> GetRolesAsync(CancellationToken ct = default);

    /// <summary>
    /// Returns plain strings, the same shape as the signed-in user's permission list on the account
    /// surface.
    /// </summary>
    Task<List<string>> GetAllPermissionsAsync(CancellationToken ct = default);

    /// <summary>
    /// Generic create returning the raw response.
    /// </summary>
    Task<HttpResponseMessage> CreateRoleAsync<TRequest>(TRequest request, CancellationToken ct = default);

    /// <summary>
    /// Renaming and setting permissions are separate calls, each keyed by the role's id.
    /// </summary>
    Task<HttpResponseMessage> RenameRoleAsync<TRequest>(Guid id, TRequest request, CancellationToken ct = default);

    /// <summary>
    /// The body's shape is left to the caller through TRequest.
    /// </summary>
    Task<HttpResponseMessage> SetRolePermissionsAsync<TRequest>(Guid id, TRequest request, CancellationToken ct = default);

    /// <summary>
    /// Id-only delete.
    /// </summary>
    Task<HttpResponseMessage> DeleteRoleAsync(Guid id, CancellationToken ct = default);

    // Logs.
    Task<List<LogEntryDto>> GetLogsAsync(int take, CancellationToken ct = default);
}
