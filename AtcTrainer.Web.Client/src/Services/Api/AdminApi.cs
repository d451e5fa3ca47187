/*
 * Wraps the admin endpoints under api/admin, with one typed method per operation. Each method
 * builds a relative URL and hands it to an ApiClientBase helper, which serializes with the shared
 * Json options. Reads deserialize the body and return it. Writes hand back the raw
 * HttpResponseMessage, so the caller checks the status and disposes it. Only the site settings,
 * phraseology and rule set writes accept a version, which the base class turns into an If-Match
 * header; every other write goes out without one. The log read puts its take count into the query
 * string as given, so 50 becomes api/admin/logs?take=50.
 */
using System.Net.Http;
using System.Net.Http.Json;
using AtcTrainer.Contracts.Admin;
using AtcTrainer.Contracts.Feedback;
using AtcTrainer.Contracts.Notices;
using AtcTrainer.Contracts.Organizations;
using AtcTrainer.Contracts.RuleSets;
using AtcTrainer.Contracts.Tiers;
using AtcTrainer.Contracts.Voices;

namespace AtcTrainer.Web.Client.Services.Api;

/// <summary>
/// The Get methods go through GetFromJsonAsync, which throws HttpRequestException on a non-success
/// status rather than returning a value, so callers must handle that. The write methods do not
/// throw on an error status and leave that check to the caller.
/// </summary>
public sealed class AdminApi : ApiClientBase, IAdminApi
{
    /// <summary>
    /// The HttpClient is stored by the base class. The relative api/admin paths only resolve if
    /// that client has a BaseAddress set.
    /// </summary>
    public AdminApi(HttpClient http) : base(http) { }

    // Organizations
    public Task<List<OrganizationDto>> GetOrganizationsAsync(CancellationToken ct = default) =>
        GetAsync<List<OrganizationDto>>("api/admin/organizations", ct);

    /// <summary>
    /// Generic over the request type, so any body shape can be posted. The response comes back
    /// undisposed, and the caller owns both the status check and disposal.
    /// </summary>
    public Task<HttpResponseMessage> CreateOrganizationAsync<TRequest>(TRequest request, CancellationToken ct = default) =>
        PostAsync("api/admin/organizations", request, ct);

    /// <summary>
    /// The id is written in Guid's default hyphenated form. No If-Match header is sent, so this
    /// update is not version-checked.
    /// </summary>
    public Task<HttpResponseMessage> UpdateOrganizationAsync<TRequest>(Guid id, TRequest request, CancellationToken ct = default) =>
        PutAsync($"api/admin/organizations/{id}", request, ct);

    public Task<HttpResponseMessage> DeleteOrganizationAsync(Guid id, CancellationToken ct = default) =>
        DeleteAsync($"api/admin/organizations/{id}", ct);

    // Site settings
    public Task<SiteSettingsDto?> GetSiteSettingsAsync(CancellationToken ct = default) =>
        GetAsync<SiteSettingsDto?>("api/admin/site-settings", ct);

    /// <summary>
    /// A non-null version makes the base class send If-Match with the value wrapped in quotes, so
    /// version abc gives If-Match: "abc". Because version sits after ct, a caller supplying it must
    /// pass ct positionally or name the argument.
    /// </summary>
    public Task<HttpResponseMessage> UpdateSiteSettingsAsync(SiteSettingsDto settings, CancellationToken ct = default, string? version = null) =>
        PutAsync("api/admin/site-settings", settings, ct, version);

    // Tiers
    public Task<List<TierDto>> GetTiersAsync(CancellationToken ct = default) =>
        GetAsync<List<TierDto>>("api/admin/tiers", ct);

    public Task<HttpResponseMessage> CreateTierAsync<TRequest>(TRequest request, CancellationToken ct = default) =>
        PostAsync("api/admin/tiers", request, ct);

    public Task<HttpResponseMessage> UpdateTierAsync<TRequest>(Guid id, TRequest request, CancellationToken ct = default) =>
        PutAsync($"api/admin/tiers/{id}", request, ct);

    /// <summary>
    /// Sends a POST with no content at all; the action is carried entirely by the path.
    /// </summary>
    public Task<HttpResponseMessage> MakeTierDefaultAsync(Guid id, CancellationToken ct = default) =>
        PostEmptyAsync($"api/admin/tiers/{id}/make-default", ct);

    public Task<HttpResponseMessage> DeleteTierAsync(Guid id, CancellationToken ct = default) =>
        DeleteAsync($"api/admin/tiers/{id}", ct);

    // Voices
    public Task<List<VoiceDto>> GetVoicesAsync(CancellationToken ct = default) =>
        GetAsync<List<VoiceDto>>("api/admin/voices", ct);

    public Task<HttpResponseMessage> CreateVoiceAsync<TRequest>(TRequest request, CancellationToken ct = default) =>
        PostAsync("api/admin/voices", request, ct);

    /// <summary>
    /// Also a bodyless POST. Calling it twice sends two separate requests, since nothing here
    /// suppresses repeats.
    /// </summary>
    public Task<HttpResponseMessage> RetryVoiceAsync(Guid id, CancellationToken ct = default) =>
        PostEmptyAsync($"api/admin/voices/{id}/retry", ct);

    public Task<HttpResponseMessage> DeleteVoiceAsync(Guid id, CancellationToken ct = default) =>
        DeleteAsync($"api/admin/voices/{id}", ct);

    // Phraseology
    public Task<PhraseologyConfigDto?> GetPhraseologyConfigAsync(CancellationToken ct = default) =>
        GetAsync<PhraseologyConfigDto?>("api/admin/phraseology", ct);

    /// <summary>
    /// Uses the same optional If-Match handling as the site settings update. With version null, a
    /// plain PutAsJsonAsync is used instead.
    /// </summary>
    public Task<HttpResponseMessage> UpdatePhraseologyConfigAsync<TRequest>(TRequest request, CancellationToken ct = default, string? version = null) =>
        PutAsync("api/admin/phraseology", request, ct, version);

    // Rule sets
    public Task<List<RuleSetDto>> GetRuleSetsAsync(CancellationToken ct = default) =>
        GetAsync<List<RuleSetDto>>("api/admin/rulesets", ct);

    public Task<HttpResponseMessage> CreateRuleSetAsync<TRequest>(TRequest request, CancellationToken ct = default) =>
        PostAsync("api/admin/rulesets", request, ct);

    public Task<HttpResponseMessage> UpdateRuleSetAsync<TRequest>(Guid id, TRequest request, CancellationToken ct = default, string? version = null) =>
        PutAsync($"api/admin/rulesets/{id}", request, ct, version);

    /// <summary>
    /// A DELETE carries no body, so the version is the only extra data. When given, it is added to
    /// a hand-built HttpRequestMessage sent through SendAsync.
    /// </summary>
    public Task<HttpResponseMessage> DeleteRuleSetAsync(Guid id, CancellationToken ct = default, string? version = null) =>
        DeleteAsync($"api/admin/rulesets/{id}", ct, version);

    // Users
    public Task<List<UserSummaryDto>> GetUsersAsync(CancellationToken ct = default) =>
        GetAsync<List<UserSummaryDto>>("api/admin/users", ct);

    public Task<HttpResponseMessage> CreateUserAsync<TRequest>(TRequest request, CancellationToken ct = default) =>
        PostAsync("api/admin/users", request, ct);

    public Task<Dictionary<string, int>?> GetPhoneCallingCodesAsync(CancellationToken ct = default) =>
        GetAsync<Dictionary<string, int>?>("api/admin/users/phone-calling-codes", ct);

    /// <summary>
    /// Unlike the other writes, this method consumes the response itself and returns the parsed
    /// result. A non-success status yields null, so callers cannot tell which error occurred.
    /// </summary>
    public async Task<PhoneValidateResponse?> ValidatePhoneAsync(PhoneValidateRequest request, CancellationToken ct = default)
    {
        // The using disposes the response once the body has been read, which is why a DTO is
        // returned instead of the message.
        using var response = await PostAsync("api/admin/users/phone-validate", request, ct);
        return response.IsSuccessStatusCode
            ? await response.Content.ReadFromJsonAsync<PhoneValidateResponse>(Json, ct)
            : null;
    }

    /// <summary>
    /// Role, tier and organization each have their own sub-path, so changing several of a user's
    /// fields takes several calls with no shared version check.
    /// </summary>
    public Task<HttpResponseMessage> UpdateUserRoleAsync<TRequest>(Guid id, TRequest request, CancellationToken ct = default) =>
        PutAsync($"api/admin/users/{id}/role", request, ct);

    public Task<HttpResponseMessage> UpdateUserTierAsync<TRequest>(Guid id, TRequest request, CancellationToken ct = default) =>
        PutAsync($"api/admin/users/{id}/tier", request, ct);

    public Task<HttpResponseMessage> UpdateUserOrganizationAsync<TRequest>(Guid id, TRequest request, CancellationToken ct = default) =>
        PutAsync($"api/admin/users/{id}/organization", request, ct);

    public Task<HttpResponseMessage> DeleteUserAsync(Guid id, CancellationToken ct = default) =>
        DeleteAsync($"api/admin/users/{id}", ct);

    // Notices
    public Task<List<NoticeDto>> GetNoticesAsync(CancellationToken ct = default) =>
        GetAsync<List<NoticeDto>>("api/admin/notices", ct);

    public Task<HttpResponseMessage> CreateNoticeAsync<TRequest>(TRequest request, CancellationToken ct = default) =>
        PostAsync("api/admin/notices", request, ct);

    public Task<HttpResponseMessage> UpdateNoticeAsync<TRequest>(Guid id, TRequest request, CancellationToken ct = default) =>
        PutAsync($"api/admin/notices/{id}", request, ct);

    public Task<HttpResponseMessage> DeleteNoticeAsync(Guid id, CancellationToken ct = default) =>
        DeleteAsync($"api/admin/notices/{id}", ct);

    // Roadmap
    public Task<List<RoadmapItemDto>> GetRoadmapAsync(CancellationToken ct = default) =>
        GetAsync<List<RoadmapItemDto>>("api/admin/roadmap", ct);

    public Task<HttpResponseMessage> CreateRoadmapItemAsync<TRequest>(TRequest request, CancellationToken ct = default) =>
        PostAsync("api/admin/roadmap", request, ct);

    public Task<HttpResponseMessage> UpdateRoadmapItemAsync<TRequest>(Guid id, TRequest request, CancellationToken ct = default) =>
        PutAsync($"api/admin/roadmap/{id}", request, ct);

    public Task<HttpResponseMessage> DeleteRoadmapItemAsync(Guid id, CancellationToken ct = default) =>
        DeleteAsync($"api/admin/roadmap/{id}", ct);

    // Feedback reports
    public Task<List<FeedbackReportDto>> GetFeedbackReportsAsync(CancellationToken ct = default) =>
        GetAsync<List<FeedbackReportDto>>("api/admin/feedback-reports", ct);

    public Task<HttpResponseMessage> UpdateFeedbackReportAsync<TRequest>(Guid id, TRequest request, CancellationToken ct = default) =>
        PutAsync($"api/admin/feedback-reports/{id}", request, ct);

    public Task<HttpResponseMessage> DeleteFeedbackReportAsync(Guid id, CancellationToken ct = default) =>
        DeleteAsync($"api/admin/feedback-reports/{id}", ct);

    // Roles
    public Task<List<RoleDto>> GetRolesAsync(CancellationToken ct = default) =>
        GetAsync<List<RoleDto>>("api/admin/roles", ct);

    public Task<List<string>> GetAllPermissionsAsync(CancellationToken ct = default) =>
        GetAsync<List<string>>("api/admin/roles/permissions", ct);

    public Task<HttpResponseMessage> CreateRoleAsync<TRequest>(TRequest request, CancellationToken ct = default) =>
        PostAsync("api/admin/roles", request, ct);

    /// <summary>
    /// Renaming and permission changes are separate PUTs on the same role id: one to the role path
    /// and one to its permissions sub-path.
    /// </summary>
    public Task<HttpResponseMessage> RenameRoleAsync<TRequest>(Guid id, TRequest request, CancellationToken ct = default) =>
        PutAsync($"api/admin/roles/{id}", request, ct);

    public Task<HttpResponseMessage> SetRolePermissionsAsync<TRequest>(Guid id, TRequest request, CancellationToken ct = default) =>
        PutAsync($"api/admin/roles/{id}/permissions", request, ct);

    public Task<HttpResponseMessage> DeleteRoleAsync(Guid id, CancellationToken ct = default) =>
        DeleteAsync($"api/admin/roles/{id}", ct);

    // Logs
    public Task<List<LogEntryDto>> GetLogsAsync(int take, CancellationToken ct = default) =>
        GetAsync<List<LogEntryDto>>($"api/admin/logs?take={take}", ct);
}
