/*
 * Shows the signed-in user's classes, their assignments and each assignment's scenarios, along
 * with attempt counts, best scores, replay links and start links. On initialisation it restores
 * the class and session lists from PersistentComponentState if both are there. Otherwise it
 * fetches both lists from the account and sessions APIs at the same time. Whatever it holds is
 * persisted again when the framework asks. The render tree reads those two lists, and RunsFor
 * matches sessions to each scenario.
 */
using AtcTrainer.Contracts.Assignments;
using AtcTrainer.Contracts.Classes;
using AtcTrainer.Contracts.Sessions;
using AtcTrainer.Web.Client.Services.Api;
using AtcTrainer.Web.Client.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace AtcTrainer.Web.Client.Pages;

[Authorize]
[Route("/assignments")]
[Assignments.WebAssemblyRenderMode]
public class Assignments : ComponentBase, IDisposable
{
    /// <summary>
    /// Added as a valueless attribute to every element this component opens itself, so its scoped
    /// stylesheet rules match; child components such as Card or StatusChip don't receive it.
    /// </summary>
    private const string CssScope = "b-fz3sesysf4";

    [Inject] private IAccountApi AccountClient { get; set; } = null!;
    [Inject] private ISessionsApi SessionsClient { get; set; } = null!;
    [Inject] private PersistentComponentState ApplicationState { get; set; } = null!;

    /// <summary>
    /// Both lists stay null until a fetch or restore fills them, and BuildRenderTree shows the
    /// loading skeleton while either is null.
    /// </summary>
    private List<MyClassAssignmentsDto>? classes;
    private List<SessionSummaryDto>? sessions;
    private string? loadError;
    /// <summary>
    /// Held so Dispose can unregister the persisting callback.
    /// </summary>
    private PersistingComponentStateSubscription persistingSubscription;

    /// <summary>
    /// Sequence numbers are fixed per source position, and loop iterations reuse the same numbers,
    /// so the renderer can match frames across renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Assignments")));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\n\n");

        builder.OpenComponent<PageHeader>(4);
        builder.AddComponentParameter(5, "Title", "Assignments");
        builder.AddComponentParameter(6, "HelpSlug", "assignments");
        builder.AddComponentParameter(7, "Subtitle", "The assignments of the classes you're on, and how you've done on them so far.");
        builder.CloseComponent();

        // If loading threw, both lists may still be null, so this alert is followed by the
        // skeleton rather than by content.
        if (loadError != null)
        {
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "alert alert-error");
            builder.AddAttribute(10, "role", "alert");
            builder.AddAttribute(11, CssScope);
            builder.AddContent(12, loadError);
            builder.CloseElement();
        }

        if (classes == null || sessions == null)
        {
            builder.OpenComponent<ListSkeleton>(13);
            builder.AddComponentParameter(14, "Rows", 4);
            builder.AddComponentParameter(15, "Label", "Loading assignments…");
            builder.CloseComponent();
            return;
        }

        // With no classes, one page-level empty state replaces all sections.
        if (classes.Count == 0)
        {
            builder.OpenComponent<EmptyState>(16);
            builder.AddComponentParameter(17, "Title", "No assignments yet");
            builder.AddComponentParameter(18, "Body", "They appear here once you're on an active class. Your instructor adds you to a class.");
            builder.CloseComponent();
            return;
        }

        foreach (var cls in classes)
        {
            builder.OpenElement(19, "section");
            builder.AddAttribute(20, "class", "class-section");
            builder.AddAttribute(21, CssScope);

            builder.OpenElement(22, "h2");
            builder.AddAttribute(23, "class", "class-section-title");
            builder.AddAttribute(24, CssScope);
            builder.AddContent(25, cls.ClassName);
            builder.CloseElement();
            builder.AddMarkupContent(26, "\n            ");

            builder.OpenElement(27, "p");
            builder.AddAttribute(28, "class", "field-hint");
            builder.AddAttribute(29, CssScope);
            // A null curriculum drops the prefix and separator, leaving only "started" and the
            // date.
            builder.AddContent(30, cls.CurriculumName == null ? "" : cls.CurriculumName + " · ");
            builder.AddContent(31, "started ");
            builder.AddContent(32, cls.StartDate.ToString("d MMM yyyy"));
            builder.CloseElement();

            // The empty state sits inside the section, and the loop below then adds no cards
            // before the section closes.
            if (cls.Assignments.Count == 0)
            {
                builder.OpenComponent<EmptyState>(33);
                builder.AddComponentParameter(34, "Title", "This class has no assignments yet.");
                builder.AddComponentParameter(35, "Body", "Your instructor adds assignments to the curriculum the class follows.");
                builder.CloseComponent();
            }

            foreach (var assignment in cls.Assignments)
            {
                builder.OpenComponent<Card>(36);
                builder.AddComponentParameter(37, "Title", assignment.Name);
                builder.AddComponentParameter(38, "Class", "assignment-card");
                // The fragment captures this iteration's cls and assignment, so each card renders
                // its own scenarios when it invokes ChildContent.
                builder.AddAttribute(39, "ChildContent", (RenderFragment)(card => RenderAssignment(card, cls, assignment)));
                builder.CloseComponent();
            }

            builder.CloseElement();
        }
    }

    /// <summary>
    /// Writes the card body: the description if it isn't blank, then one row per scenario with its
    /// number, name, attempt count, best-score chip and action links.
    /// </summary>
    private void RenderAssignment(RenderTreeBuilder card, MyClassAssignmentsDto cls, AssignmentDto assignment)
    {
        if (!string.IsNullOrWhiteSpace(assignment.Description))
        {
            card.OpenElement(40, "p");
            card.AddAttribute(41, "class", "field-hint");
            card.AddAttribute(42, CssScope);
            card.AddContent(43, assignment.Description);
            card.CloseElement();
        }

        card.OpenElement(44, "div");
        card.AddAttribute(45, "class", "row-list");
        card.AddAttribute(46, CssScope);

        // Rows follow Sequence order, whatever order the DTO lists them in.
        foreach (var scenario in assignment.Scenarios.OrderBy(s => s.Sequence))
        {
            // Only sessions tied to this assignment scenario and started on or after the class
            // start date count as attempts.
            var runs = RunsFor(scenario.Id, cls.StartDate);

            card.OpenElement(47, "div");
            card.AddAttribute(48, "class", "list-row");
            card.AddAttribute(49, CssScope);

            card.OpenElement(50, "div");
            card.AddAttribute(51, "class", "list-row-id");
            card.AddAttribute(52, CssScope);
            // Sequence is shown plus one, so Sequence 0 displays as 1.
            card.AddContent(53, scenario.Sequence + 1);
            card.CloseElement();
            card.AddMarkupContent(54, "\n                                ");

            card.OpenElement(55, "div");
            card.AddAttribute(56, CssScope);
            card.OpenElement(57, "div");
            card.AddAttribute(58, "class", "list-row-title");
            card.AddAttribute(59, CssScope);
            card.AddContent(60, scenario.ScenarioName);
            card.CloseElement();
            card.AddMarkupContent(61, "\n                                    ");
            card.OpenElement(62, "div");
            card.AddAttribute(63, "class", "list-row-sub");
            card.AddAttribute(64, CssScope);
            // Zero runs gives "0 attempts", and only exactly one gives the singular.
            card.AddContent(65, runs.Count == 1 ? "1 attempt" : $"{runs.Count} attempts");
            card.CloseElement();
            card.CloseElement();
            card.AddMarkupContent(66, "\n                                ");

            card.OpenElement(67, "div");
            card.AddAttribute(68, "class", "list-row-meta");
            card.AddAttribute(69, CssScope);
            if (runs.Count > 0)
            {
                // Best is the highest TotalScore. Above zero shows success, below zero danger, and
                // exactly zero neutral.
                var best = runs.Max(r => r.TotalScore);
                card.OpenComponent<StatusChip>(70);
                card.AddComponentParameter(71, "Kind", best > 0d ? "success" : best < 0d ? "danger" : "neutral");
                card.AddComponentParameter(72, "Title", "Best score");
                card.AddAttribute(73, "ChildContent", (RenderFragment)(chip =>
                {
                    chip.AddContent(74, "Best ");
                    // The three-section format writes whole numbers with an explicit sign: 12.4
                    // shows "+12", -3.6 shows "-4", and 0 shows "0".
                    chip.AddContent(75, best.ToString("+0;-0;0"));
                }));
                card.CloseComponent();
            }
            else
            {
                card.OpenComponent<StatusChip>(76);
                card.AddComponentParameter(77, "Kind", "neutral");
                card.AddAttribute(78, "ChildContent", (RenderFragment)(chip => chip.AddContent(79, "Not attempted")));
                card.CloseComponent();
            }
            card.CloseElement();
            card.AddMarkupContent(80, "\n                                ");

            card.OpenElement(81, "div");
            card.AddAttribute(82, "class", "list-row-actions");
            card.AddAttribute(83, CssScope);
            // This is only reached when runs is non-empty, so First below always has an element.
            if (runs.Count > 0)
            {
                card.OpenElement(84, "a");
                card.AddAttribute(85, "class", "btn btn-sm");
                // Links to the run with the latest StartedAt.
                card.AddAttribute(86, "href", "/replay/" + runs.OrderByDescending(r => r.StartedAt).First().Id);
                card.AddAttribute(87, CssScope);
                card.AddContent(88, "Latest replay");
                card.CloseElement();
            }
            card.OpenComponent<SessionStartLink>(89);
            // Only an unattempted scenario gets the primary style, which leaves a trailing space
            // in the class otherwise.
            card.AddComponentParameter(90, "Class", "btn btn-sm " + (runs.Count == 0 ? "btn-primary" : ""));
            // The path carries the scenario to run, and the query carries the assignment scenario
            // Id, which RunsFor later matches sessions on.
            card.AddComponentParameter(91, "Href", $"/simulator/host/{scenario.ScenarioId}?assignmentScenarioId={scenario.Id}");
            card.CloseComponent();
            card.CloseElement();

            card.CloseElement();
        }

        card.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        // Registered before any restore or fetch, so the callback is in place whichever path the
        // load takes.
        persistingSubscription = ApplicationState.RegisterOnPersisting(PersistLoadedState);

        // A successful restore skips both API calls.
        if (TryRestoreFromPersistedState())
        {
            return;
        }

        try
        {
            // Both requests start before either is awaited, so they run at the same time.
            var classesTask = AccountClient.GetMyAssignmentsAsync();
            var sessionsTask = SessionsClient.GetSessionsAsync();

            classes = await classesTask;
            // If the sessions call fails, classes is already set but sessions stays null, so the
            // page keeps showing the skeleton with the error.
            sessions = await sessionsTask;
        }
        catch (Exception ex)
        {
            // The exception becomes the message that the alert renders.
            loadError = ApiProblem.Describe(ex);
        }
    }

    private bool TryRestoreFromPersistedState()
    {
        // Both keys must be present and non-null, otherwise nothing is restored and the page loads
        // fresh; a lone "classes" entry taken here is dropped.
        if (!ApplicationState.TryTakeFromJson<List<MyClassAssignmentsDto>>("classes", out var cachedClasses)
            || !ApplicationState.TryTakeFromJson<List<SessionSummaryDto>>("sessions", out var cachedSessions)
            || cachedClasses == null || cachedSessions == null)
        {
            return false;
        }

        // Both lists are replaced together, so rendering never sees one restored list next to one
        // fetched list.
        classes = cachedClasses;
        sessions = cachedSessions;
        return true;
    }

    private Task PersistLoadedState()
    {
        // Runs even when loading failed, so null can be persisted; TryTakeFromJson then yields
        // null, and the page loads fresh instead of restoring it.
        ApplicationState.PersistAsJson("classes", classes);
        // Stored under the same keys that TryRestoreFromPersistedState reads.
        ApplicationState.PersistAsJson("sessions", sessions);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Unregisters the persisting callback once the component is removed.
    /// </summary>
    public void Dispose() => persistingSubscription.Dispose();

    /// <summary>
    /// A null sessions list yields no runs. The session's UTC start date is compared with the class
    /// start date inclusively, so a session started on the start date counts.
    /// </summary>
    private List<SessionSummaryDto> RunsFor(Guid assignmentScenarioId, DateOnly classStart) =>
        (sessions ?? [])
        .Where(s => s.AssignmentScenarioId == assignmentScenarioId
                    && DateOnly.FromDateTime(s.StartedAt.UtcDateTime) >= classStart)
        .ToList();

    /// <summary>
    /// Applied to the page through the attribute above, so it renders with interactive WebAssembly.
    /// </summary>
    private sealed class WebAssemblyRenderModeAttribute : RenderModeAttribute
    {
        public override IComponentRenderMode Mode => RenderMode.InteractiveWebAssembly;
    }
}
