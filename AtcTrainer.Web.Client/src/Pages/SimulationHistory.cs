/*
 * Shows the signed-in user's past simulation sessions as a filterable, paged list, each row
 * offering a replay link, a score report dialog and a confirmed delete. On initialisation it
 * either takes the sessions and rulesets saved during prerendering or fetches both from the
 * sessions API in parallel, and it registers a callback that saves them again for the next pass.
 * The hand-built render tree reads shared fields (the two lists, filter and paging values,
 * report-dialog fields and the pending delete), and event handlers change those fields, after
 * which Blazor re-renders. The report dialog opens through ViewReportAsync, reloads when its
 * ruleset select changes, and is reset by CloseReport.
 */
using AtcTrainer.Contracts.Reports;
using AtcTrainer.Contracts.RuleSets;
using AtcTrainer.Contracts.Sessions;
using AtcTrainer.Web.Client.Services.Api;
using AtcTrainer.Web.Client.Services;
using AtcTrainer.Web.Client.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace AtcTrainer.Web.Client.Pages;

[Authorize]
[Route("/simulation/history")]
[SimulationHistory.InteractiveWebAssemblyRenderMode]
public class SimulationHistory : ComponentBase, IDisposable
{
    /// <summary>
    /// Null means not yet loaded and shows the skeleton; an empty list means loaded with nothing. A
    /// failed load leaves it null, so the skeleton stays under the error banner.
    /// </summary>
    private List<SessionSummaryDto>? sessions;
    /// <summary>
    /// When null, the report picker offers only its Default option.
    /// </summary>
    private List<RuleSetSummaryDto>? ruleSets;
    /// <summary>
    /// One banner shared by session-load, ruleset-load and delete failures; whichever failure is
    /// written last supplies the text.
    /// </summary>
    private string? loadError;

    // Filter + pagination.
    private string filterText = "";
    /// <summary>
    /// Page numbers are 1-based: page 3 with a page size of 25 skips 50 entries and shows entries
    /// 51 to 75.
    /// </summary>
    private int page = 1;
    private int pageSize = 25;

    // Currently-open score-breakdown report dialog.
    private Guid? reportForSessionId;
    private string? reportSessionName;
    /// <summary>
    /// Null while a report is being fetched; together with reportLoadError it decides which body
    /// the dialog shows.
    /// </summary>
    private SessionReportDto? currentReport;
    private string? reportLoadError;
    /// <summary>
    /// Null asks the server for its default ruleset; the value is sent both to GetReportAsync and
    /// to the PDF URL.
    /// </summary>
    private Guid? reportRuleSetId;

    // Prerender hand-off: the SSR pass persists the fetched data and
    // the WASM pass takes it, so the list renders on first paint.
    private PersistingComponentStateSubscription persistingSubscription;

    /// <summary>
    /// The integer arguments are Blazor sequence numbers: each call site keeps its own constant so
    /// the diff can match frames between renders, and a new call needs a fresh number rather than a
    /// renumbering of the others.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddMarkupContent(2, "History — Simulator")));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\n\n");

        builder.OpenComponent<PageHeader>(4);
        builder.AddComponentParameter(5, "Title", "History");
        builder.AddComponentParameter(6, "Subtitle", "Every session you've run, with its score. Replay scrubs back through exactly what happened.");
        builder.AddComponentParameter(7, "TutorialId", "simulation-history-heading");
        builder.AddComponentParameter(8, "HelpSlug", "simulation");
        builder.AddComponentParameter(9, "Crumbs", NavSections.Simulator.Crumbs("History", Array.Empty<Crumb>()));
        builder.AddAttribute(10, "ChildContent", (RenderFragment)(header =>
            header.AddMarkupContent(11, "<a class=\"btn\" href=\"/simulation\">&larr; Back to Play</a>")));
        builder.CloseComponent();

        // Rendered outside the list container, so the banner can sit above the skeleton, the empty
        // state or the rows.
        if (loadError != null)
        {
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "alert alert-error");
            builder.AddAttribute(14, "role", "alert");
            builder.AddContent(15, loadError);
            builder.CloseElement();
        }

        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "data-tutorial-id", "simulation-history");
        // Three states: still loading, loaded but empty, or loaded with rows.
        if (sessions == null)
        {
            builder.OpenComponent<ListSkeleton>(18);
            builder.AddComponentParameter(19, "Rows", 6);
            builder.AddComponentParameter(20, "Label", "Loading past sessions…");
            builder.CloseComponent();
        }
        else if (sessions.Count == 0)
        {
            builder.OpenComponent<EmptyState>(21);
            builder.AddComponentParameter(22, "Title", "No sessions yet");
            builder.AddComponentParameter(23, "Body", "Host a scenario and click End Session when you're done — your run, its score and a replay will show up here.");
            builder.AddAttribute(24, "ChildContent", (RenderFragment)(empty =>
                empty.AddMarkupContent(25, "<a class=\"btn btn-primary\" href=\"/simulation\">Go to Play</a>")));
            builder.CloseComponent();
        }
        else
        {
            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "toolbar");
            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", "toolbar-filters");
            builder.OpenElement(30, "input");
            builder.AddAttribute(31, "class", "filter-input");
            builder.AddAttribute(32, "aria-label", "Filter sessions by scenario name");
            builder.AddAttribute(33, "placeholder", "Filter by scenario name…");
            builder.AddAttribute(34, "value", filterText);
            // The value is written one way; each keystroke updates filterText through
            // OnFilterChanged, which also returns to page 1.
            builder.AddAttribute(35, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnFilterChanged));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // FilteredSessions is recomputed on every read, here, inside PagedSessions and for the
            // pager total, so it runs three times per render.
            if (FilteredSessions.Count == 0)
            {
                builder.OpenComponent<EmptyState>(36);
                builder.AddComponentParameter(37, "Title", "No sessions match \"" + filterText + "\".");
                builder.AddComponentParameter(38, "Body", "Try a different scenario name.");
                builder.CloseComponent();
            }
            else
            {
                builder.OpenElement(39, "div");
                builder.AddAttribute(40, "class", "row-list");
                foreach (var s in PagedSessions)
                {
                    builder.OpenElement(41, "div");
                    builder.AddAttribute(42, "class", "list-row list-row-no-id");
                    builder.OpenElement(43, "div");
                    builder.OpenElement(44, "div");
                    builder.AddAttribute(45, "class", "list-row-title");
                    builder.AddContent(46, s.ScenarioName);
                    builder.CloseElement();
                    builder.AddMarkupContent(47, "\n                            ");
                    builder.OpenElement(48, "div");
                    builder.AddAttribute(49, "class", "list-row-sub");
                    builder.AddContent(50, SessionSubtitle(s));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(51, "\n                        ");

                    builder.OpenElement(52, "div");
                    builder.AddAttribute(53, "class", "list-row-meta");
                    builder.OpenComponent<StatusChip>(54);
                    builder.AddComponentParameter(55, "Kind", ScoreKind(s.TotalScore));
                    builder.AddComponentParameter(56, "Title", "Total score");
                    builder.AddAttribute(57, "ChildContent", (RenderFragment)(chip =>
                        chip.AddContent(58, s.TotalScore.ToString("+0;-0;0"))));
                    builder.CloseComponent();
                    builder.CloseElement();
                    builder.AddMarkupContent(59, "\n                        ");

                    builder.OpenElement(60, "div");
                    builder.AddAttribute(61, "class", "list-row-actions");
                    builder.OpenElement(62, "a");
                    builder.AddAttribute(63, "class", "btn btn-sm");
                    builder.AddAttribute(64, "href", "/replay/" + s.Id.ToString());
                    builder.AddContent(65, "Replay");
                    builder.CloseElement();
                    builder.AddMarkupContent(66, "\n                            ");
                    builder.OpenElement(67, "button");
                    builder.AddAttribute(68, "type", "button");
                    builder.AddAttribute(69, "class", "btn btn-sm");
                    // C# gives each foreach iteration its own s, so every Report button and Delete
                    // button captures its own row.
                    builder.AddAttribute(70, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewReportAsync(s)));
                    builder.AddContent(71, "Report");
                    builder.CloseElement();
                    builder.AddMarkupContent(72, "\n                            ");
                    builder.OpenElement(73, "details");
                    builder.AddAttribute(74, "class", "row-menu");
                    // A native details/summary disclosure, so opening the menu needs no component
                    // state.
                    builder.AddMarkupContent(75, "<summary aria-label=\"More actions\">⋯</summary>\n                                ");
                    builder.OpenElement(76, "div");
                    builder.AddAttribute(77, "class", "row-menu-panel");
                    builder.OpenElement(78, "button");
                    builder.AddAttribute(79, "type", "button");
                    builder.AddAttribute(80, "class", "btn btn-sm btn-danger");
                    builder.AddAttribute(81, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RequestDeleteSession(s)));
                    builder.AddContent(82, "Delete");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.AddMarkupContent(83, "\n            ");

                // The callbacks write page and pageSize directly; the re-render that follows
                // recomputes PagedSessions from the new values.
                builder.OpenComponent<Pager>(84);
                builder.AddComponentParameter(85, "TotalItems", FilteredSessions.Count);
                builder.AddComponentParameter(86, "Page", page);
                builder.AddComponentParameter(87, "PageChanged", EventCallback.Factory.Create<int>(this, p => page = p));
                builder.AddComponentParameter(88, "PageSize", pageSize);
                builder.AddComponentParameter(89, "PageSizeChanged", EventCallback.Factory.Create<int>(this, n => pageSize = n));
                builder.CloseComponent();
            }
        }
        builder.CloseElement();

        // The pattern both tests for an open dialog and passes a non-null id to the body builder.
        if (reportForSessionId is { } reportSessionId)
        {
            builder.OpenComponent<ReportDialog>(90);
            builder.AddComponentParameter(91, "Title", reportSessionName ?? "Report");
            // Rebuilt on every render, so the download link follows the ruleset currently picked.
            builder.AddComponentParameter(92, "DownloadUrl", ReportDownloadUrl(reportSessionId));
            builder.AddComponentParameter(93, "OnClose", EventCallback.Factory.Create(this, CloseReport));
            builder.AddAttribute(94, "ChildContent", (RenderFragment)(dialog => BuildReportDialogBody(dialog, reportSessionId)));
            builder.CloseComponent();
        }

        // A marked row opens the confirmation; cancelling only clears the mark, so nothing is
        // sent.
        if (pendingDelete is not null)
        {
            builder.OpenComponent<DeleteConfirmDialog>(121);
            builder.AddComponentParameter(122, "Message",
                $"Delete this replay ({pendingDelete.ScenarioName}, {pendingDelete.StartedAt.ToLocalTime():g})? This cannot be undone.");
            builder.AddComponentParameter(123, "ObjectName", "replay of " + pendingDelete.ScenarioName);
            builder.AddComponentParameter(124, "OnConfirm", EventCallback.Factory.Create(this, ConfirmDeleteSessionAsync));
            builder.AddComponentParameter(125, "OnCancel", EventCallback.Factory.Create(this, () => pendingDelete = null));
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// The ruleset picker always renders first; below it an error wins over the loading skeleton,
    /// which wins over the breakdown.
    /// </summary>
    private void BuildReportDialogBody(RenderTreeBuilder builder, Guid reportSessionId)
    {
        builder.OpenComponent<FormField>(95);
        builder.AddComponentParameter(96, "Label", "Grade against ruleset");
        builder.AddComponentParameter(97, "Class", "report-ruleset-picker");
        // No hint while the report is loading or failed, since currentReport is null in both
        // cases.
        builder.AddComponentParameter(98, "Hint", currentReport is null ? null : "Currently scored against: " + currentReport.RuleSetName);
        builder.AddAttribute(99, "ChildContent", (RenderFragment<FormFieldContext>)(context => field =>
        {
            field.OpenElement(100, "select");
            field.AddAttribute(101, "class", "input");
            field.AddMultipleAttributes(102, context.Attributes);
            // An empty string selects the Default option, matching a null reportRuleSetId.
            field.AddAttribute(103, "value", reportRuleSetId?.ToString() ?? "");
            field.AddAttribute(104, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => OnReportRuleSetChangedAsync(reportSessionId, e)));
            field.OpenElement(105, "option");
            // A bare value attribute gives Default an empty value, which
            // OnReportRuleSetChangedAsync fails to parse as a Guid and turns into null.
            field.AddAttribute(106, "value");
            field.AddContent(107, "Default");
            field.CloseElement();
            foreach (var ruleSet in ruleSets ?? new List<RuleSetSummaryDto>())
            {
                field.OpenElement(108, "option");
                field.AddAttribute(109, "value", ruleSet.Id);
                field.AddContent(110, ruleSet.Name);
                field.AddContent(111, ruleSet.IsSystemDefault ? " (system default)" : "");
                field.CloseElement();
            }
            field.CloseElement();
        }));
        builder.CloseComponent();

        // Returning early keeps a stale breakdown or the skeleton from showing under the error.
        if (reportLoadError != null)
        {
            builder.OpenElement(112, "div");
            builder.AddAttribute(113, "class", "alert alert-error");
            builder.AddAttribute(114, "role", "alert");
            builder.AddContent(115, reportLoadError);
            builder.CloseElement();
            return;
        }

        if (currentReport is null)
        {
            builder.OpenComponent<ListSkeleton>(116);
            builder.AddComponentParameter(117, "Rows", 4);
            builder.AddComponentParameter(118, "Label", "Loading report…");
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<ScoreBreakdownView>(119);
        builder.AddComponentParameter(120, "Breakdown", currentReport.Breakdown);
        builder.CloseComponent();
    }

    /// <summary>
    /// Registers the persisting callback before any loading, so a prerender pass saves whatever it
    /// fetched. The restore needs both keys and a non-null sessions list; otherwise both lists are
    /// fetched again.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        persistingSubscription = ApplicationState.RegisterOnPersisting(() =>
        {
            // These keys must match the nameof keys read by TryTakeFromJson below.
            ApplicationState.PersistAsJson(nameof(sessions), sessions);
            ApplicationState.PersistAsJson(nameof(ruleSets), ruleSets);
            return Task.CompletedTask;
        });

        // The && chain stops at the first missing key, so a saved session list without a ruleset
        // entry is dropped and both lists are refetched.
        if (ApplicationState.TryTakeFromJson<List<SessionSummaryDto>>(nameof(sessions), out var restoredSessions) &&
            ApplicationState.TryTakeFromJson<List<RuleSetSummaryDto>>(nameof(ruleSets), out var restoredRuleSets) &&
            restoredSessions is not null)
        {
            sessions = restoredSessions;
            ruleSets = restoredRuleSets;
            return;
        }

        // Both loaders catch their own exceptions, so WhenAll completes even if one request fails;
        // both can write loadError, and the later one wins.
        await Task.WhenAll(LoadSessionsAsync(), LoadRuleSetsAsync());
    }

    [Inject]
    private PersistentComponentState ApplicationState { get; set; } = null!;

    /// <summary>
    /// Unsubscribes so the persisting callback no longer runs for a disposed component.
    /// </summary>
    public void Dispose() => persistingSubscription.Dispose();

    [Inject] private IToastService Toasts { get; set; } = null!;
    [Inject] private ISessionsApi SessionsClient { get; set; } = null!;

    private async Task LoadSessionsAsync()
    {
        try
        {
            sessions = await SessionsClient.GetSessionsAsync();
        }
        catch (Exception ex)
        {
            loadError = "Could not load past sessions: " + Shared.ApiProblem.Describe(ex);
        }
        // Renders as soon as sessions arrive, without waiting for the ruleset request in the same
        // WhenAll; rulesets are only needed once a report dialog opens.
        StateHasChanged();
    }

    private async Task LoadRuleSetsAsync()
    {
        try
        {
            ruleSets = await SessionsClient.GetRuleSetSummariesAsync();
        }
        catch (Exception ex)
        {
            loadError = "Could not load rulesets: " + Shared.ApiProblem.Describe(ex);
        }
    }

    // Deletion is destructive → fires only after a named confirmation.
    // The row is cleared only once the server confirms; a failure leaves the list untouched.
    private SessionSummaryDto? pendingDelete;

    /// <summary>
    /// Blank or whitespace-only filter text matches everything; otherwise the trimmed text is a
    /// case-insensitive substring test, so "  tower " matches "Tower Basics".
    /// </summary>
    private List<SessionSummaryDto> FilteredSessions =>
        (sessions ?? new List<SessionSummaryDto>())
            .Where(s => string.IsNullOrWhiteSpace(filterText) ||
                        s.ScenarioName.Contains(filterText.Trim(), StringComparison.OrdinalIgnoreCase))
            .ToList();

    private IEnumerable<SessionSummaryDto> PagedSessions =>
        FilteredSessions.Skip((page - 1) * pageSize).Take(pageSize);

    private void OnFilterChanged(ChangeEventArgs e)
    {
        // Returning to page 1 keeps a narrower filter from leaving the pager past the last page of
        // results.
        filterText = e.Value?.ToString() ?? "";
        page = 1;
    }

    /// <summary>
    /// Maps the score's sign to a chip kind: above zero is success, below zero is danger, zero is
    /// neutral.
    /// </summary>
    private static string ScoreKind(double score) =>
        score > 0 ? "success" : score < 0 ? "danger" : "neutral";

    private static string SessionSubtitle(SessionSummaryDto s)
    {
        var started = s.StartedAt.ToLocalTime().ToString("g");
        // A session with no end time shows "not ended" in place of a duration.
        if (s.EndedAt is not { } ended) return ListRowText.Join(started, "not ended");
        // Duration is rounded to whole minutes: a run of 44 minutes 40 seconds is 44.67 minutes
        // and shows as 45 min.
        var minutes = (int)Math.Round((ended - s.StartedAt).TotalMinutes);
        return ListRowText.Join(started, $"{minutes} min");
    }

    /// <summary>
    /// Only marks the row. Nothing is sent until the dialog confirms.
    /// </summary>
    private void RequestDeleteSession(SessionSummaryDto s) => pendingDelete = s;

    /// <summary>
    /// The mark is cleared before the request is awaited, so the dialog closes at once and a second
    /// confirm returns early.
    /// </summary>
    private async Task ConfirmDeleteSessionAsync()
    {
        if (pendingDelete is null) return;
        var s = pendingDelete;
        pendingDelete = null;

        try
        {
            var response = await SessionsClient.DeleteSessionAsync(s.Id);
            if (response.IsSuccessStatusCode)
            {
                // The row is removed only after a success status; both failure paths leave
                // sessions as it was.
                sessions?.Remove(s);
                Toasts.Success("Deleted replay of " + s.ScenarioName + ".");
            }
            else
            {
                // A non-success response does not throw, so it is reported here with its status
                // code.
                loadError = $"Could not delete the replay ({response.StatusCode}).";
            }
        }
        catch (Exception ex)
        {
            loadError = "Could not delete the replay: " + Shared.ApiProblem.Describe(ex);
        }
    }

    // ----- Score-breakdown report dialog -----

    private async Task ViewReportAsync(SessionSummaryDto s)
    {
        // Setting the id opens the dialog, and the default ruleset is chosen every time; Blazor
        // renders at the first await, so the skeleton shows while the report loads.
        reportForSessionId = s.Id;
        reportSessionName = s.ScenarioName;
        reportRuleSetId = null;
        await LoadReportAsync(s.Id);
    }

    private async Task LoadReportAsync(Guid sessionId)
    {
        // Clearing first shows the skeleton and keeps a report scored against the previous ruleset
        // from lingering while the new one loads.
        currentReport = null;
        reportLoadError = null;
        try
        {
            currentReport = await SessionsClient.GetReportAsync(sessionId, reportRuleSetId);
        }
        catch (Exception ex)
        {
            reportLoadError = "Could not load the report: " + Shared.ApiProblem.Describe(ex);
        }
    }

    private async Task OnReportRuleSetChangedAsync(Guid sessionId, ChangeEventArgs e)
    {
        // Any value that is not a Guid, including the Default option's empty value, becomes null
        // and means the default ruleset.
        reportRuleSetId = Guid.TryParse(e.Value?.ToString(), out var id) ? id : null;
        await LoadReportAsync(sessionId);
    }

    // The print-ready PDF endpoint re-renders (and re-evaluates) the report
    // server-side, so it picks up the currently selected ruleset too.
    private string ReportDownloadUrl(Guid sessionId) =>
        SessionsClient.ReportPdfUrl(sessionId, reportRuleSetId);

    /// <summary>
    /// All four report fields are reset so the next dialog opens with no leftover report, error or
    /// ruleset choice.
    /// </summary>
    private void CloseReport()
    {
        reportForSessionId = null;
        currentReport = null;
        reportLoadError = null;
        reportRuleSetId = null;
    }

    /// <summary>
    /// Supplies the InteractiveWebAssembly render mode through the attribute applied to this
    /// component.
    /// </summary>
    private sealed class InteractiveWebAssemblyRenderModeAttribute : RenderModeAttribute
    {
        public override IComponentRenderMode Mode => RenderMode.InteractiveWebAssembly;
    }
}
