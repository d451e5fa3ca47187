using AtcTrainer.Contracts.Reports;
using AtcTrainer.Contracts.RuleSets;
using AtcTrainer.Contracts.Sessions;

namespace AtcTrainer.Web.Client.Services.Api;

/// <summary>Trainee-side session history: list, replay, score breakdown, report, and delete.</summary>
public interface ISessionsApi
{
    // ---- Sessions (history) ---------------------------------------------------------------

    Task<List<SessionSummaryDto>?> GetSessionsAsync(CancellationToken ct = default);

    /// <summary>One page of the signed-in trainee's sessions.</summary>
    Task<List<SessionSummaryDto>?> GetSessionsPageAsync(int page, int pageSize, CancellationToken ct = default);

    /// <summary>
    /// Deletion returns the raw response so the history list can decide how to react to failure.
    /// </summary>
    Task<HttpResponseMessage> DeleteSessionAsync(Guid sessionId, CancellationToken ct = default);

    // ---- Session reports ------------------------------------------------------------------

    Task<SessionReplayDto?> GetReplayAsync(Guid sessionId, CancellationToken ct = default);
    /// <summary>
    /// The score is a separate fetch from the replay so each view loads only what it needs.
    /// </summary>
    Task<SessionScoreDto?> GetScoreAsync(Guid sessionId, CancellationToken ct = default);

    /// <summary>The session report, optionally scored against <paramref name="ruleSetId"/>.</summary>
    Task<SessionReportDto?> GetReportAsync(Guid sessionId, Guid? ruleSetId, CancellationToken ct = default);

    /// <summary>The report's PDF export as a browser-navigable download URL.</summary>
    string ReportPdfUrl(Guid sessionId, Guid? ruleSetId);

    /// <summary>Rule set summaries — the source of the rule set preview picker.</summary>
    Task<List<RuleSetSummaryDto>?> GetRuleSetSummariesAsync(CancellationToken ct = default);

    // ---- Session preview ------------------------------------------------------------------

    /// <summary>Starts a preview session.</summary>
    Task<HttpResponseMessage> PreviewAsync(SessionPreviewRequest request, CancellationToken ct = default);
}
