using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

using AtcTrainer.Contracts.Reports;
using AtcTrainer.Contracts.RuleSets;
using AtcTrainer.Contracts.Sessions;

namespace AtcTrainer.Web.Client.Services.Api;

/// <summary>Session list, replay, score, report, rule sets, and PDF URL.</summary>
public sealed class SessionsApi : ApiClientBase, ISessionsApi
{

  /// <summary>Creates the sessions API client.</summary>
  public SessionsApi(HttpClient http) : base(http) { }

  /// <summary>All sessions, newest first.</summary>
  public Task<List<SessionSummaryDto>?> GetSessionsAsync(CancellationToken ct = default)
    => GetAsync<List<SessionSummaryDto>>("api/sessions", ct);

  /// <summary>Paged sessions, newest first.</summary>
  public Task<List<SessionSummaryDto>?> GetSessionsPageAsync(int page, int pageSize, CancellationToken ct = default)
    => GetAsync<List<SessionSummaryDto>>($"api/sessions?page={page}&pageSize={pageSize}", ct);

  /// <summary>Delete a session.</summary>
  public Task<HttpResponseMessage> DeleteSessionAsync(Guid sessionId, CancellationToken ct = default)
    => DeleteAsync($"api/sessions/{sessionId}", ct, null);

  /// <summary>The replay timeline for a session.</summary>
  public Task<SessionReplayDto?> GetReplayAsync(Guid sessionId, CancellationToken ct = default)
    => GetAsync<SessionReplayDto>($"api/sessions/{sessionId}/replay", ct);

  /// <summary>The score for a session.</summary>
  public Task<SessionScoreDto?> GetScoreAsync(Guid sessionId, CancellationToken ct = default)
    => GetAsync<SessionScoreDto>($"api/sessions/{sessionId}/score", ct);

  /// <summary>The report for a session, optionally against a rule set.</summary>
  public Task<SessionReportDto?> GetReportAsync(Guid sessionId, Guid? ruleSetId, CancellationToken ct = default)
    => GetAsync<SessionReportDto>(
        ruleSetId is { } id ? $"api/sessions/{sessionId}/report?ruleSetId={id}" : $"api/sessions/{sessionId}/report",
        ct);

  /// <summary>Path of the downloadable PDF report.</summary>
  public string ReportPdfUrl(Guid sessionId, Guid? ruleSetId)
    => ruleSetId is { } id ? $"api/sessions/{sessionId}/report/pdf?ruleSetId={id}" : $"api/sessions/{sessionId}/report/pdf";

  /// <summary>Summaries of every rule set.</summary>
  public Task<List<RuleSetSummaryDto>?> GetRuleSetSummariesAsync(CancellationToken ct = default)
    => GetAsync<List<RuleSetSummaryDto>>("api/rulesets", ct);

  /// <summary>Deterministically preview (and optionally save) a new session.</summary>
  public Task<HttpResponseMessage> PreviewAsync(SessionPreviewRequest request, CancellationToken ct = default)
    => PostAsync("api/sessions/preview", request, ct);
}
