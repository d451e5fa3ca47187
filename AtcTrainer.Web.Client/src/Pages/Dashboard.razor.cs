/*
 * Renders the signed-in home page as a grid of cards built with RenderTreeBuilder calls. Each card
 * body comes from its own render method, which shows a skeleton while its field is null and an
 * empty state for an empty list. OnInitializedAsync either restores the data from persisted
 * component state or fetches it from the account, public and sessions clients, re-rendering as
 * each piece arrives; PersistLoadedState writes the same keys back for a later restore. Whether
 * the plan card or the assignments card appears depends on isOrganizationMode, and loading and
 * persistence consult it too. A feedback dialog and a first-visit tutorial start are driven from
 * event handlers and OnAfterRenderAsync.
 */
using AtcTrainer.Contracts.Assignments;
using AtcTrainer.Contracts.Classes;
using AtcTrainer.Contracts.Enums;
using AtcTrainer.Contracts.Feedback;
using AtcTrainer.Contracts.Me;
using AtcTrainer.Contracts.Notices;
using AtcTrainer.Contracts.Sessions;
using AtcTrainer.Web.Client.Shared;
using AtcTrainer.Web.Client.Services;
using AtcTrainer.Web.Client.Services.Api;
using AtcTrainer.Web.Client.Tutorial;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components;
using System.Linq;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using static Microsoft.AspNetCore.Components.Web.RenderMode;

namespace AtcTrainer.Web.Client.Pages;

/// <summary>
/// Landing page after sign-in: the member's next useful step and their account status.
/// Individual members see their plan and quota; class members see their open class
/// assignments instead.
/// </summary>
[Route("/home")]
[Dashboard.WebAssemblyRenderMode]
public class Dashboard : ComponentBase, IDisposable
{
    /// <summary>
    /// Null until loaded or restored; isOrganizationMode, the header name and the tutorial check
    /// all wait on it.
    /// </summary>
    private MeDto? me;
    /// <summary>
    /// Filled only in organization mode, while quota is filled only otherwise, so one of the two
    /// always stays null.
    /// </summary>
    private List<MyClassAssignmentsDto>? classAssignments;
    /// <summary>
    /// For each list field, null means still loading, so a skeleton is drawn, and an empty list
    /// means there is nothing to show.
    /// </summary>
    private List<NoticeDto>? notices;
    private List<QuotaUsageDto>? quota;
    private List<SessionSummaryDto>? sessions;
    /// <summary>
    /// Decides whether the feedback Dialog is part of the render tree at all.
    /// </summary>
    private bool showFeedback;
    private string feedbackTitle = "";
    private string feedbackBody = "";
    private List<RoadmapItemDto>? roadmapItems;
    /// <summary>
    /// Set only when initial loading throws; it is shown above the grid, while cards whose data
    /// never arrived keep their skeletons.
    /// </summary>
    private string? loadError;
    private FeedbackKind feedbackKind = FeedbackKind.Feature;
    private bool feedbackAnonymous;
    /// <summary>
    /// True while a submit is in flight, which keeps the Submit button disabled so the report is
    /// not sent twice.
    /// </summary>
    private bool feedbackSubmitting;
    private string? feedbackError;
    /// <summary>
    /// Registered in OnInitializedAsync and released in Dispose; it keeps PersistLoadedState
    /// attached to the component state while the page lives.
    /// </summary>
    private PersistingComponentStateSubscription persistingSubscription;

    /// <summary>Scoped style attribute carried by every element of this page.</summary>
    private const string CssScope = "b-0h3udjyadl";

    /// <summary>
    /// Page title plus the authorized content. AuthorizeView has no NotAuthorized template here, so
    /// signed-out users get no body, and OnInitializedAsync sends them to the login page.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddComponentParameter(1, "ChildContent", (RenderFragment)(title => title.AddContent(0, "Home")));
        builder.CloseComponent();

        // The Authorized template receives the AuthenticationState, which RenderAuthorized uses as
        // a name fallback before me loads.
        builder.OpenComponent<AuthorizeView>(2);
        builder.AddComponentParameter(3, "Authorized",
            (RenderFragment<AuthenticationState>)(context => content => RenderAuthorized(content, context)));
        builder.CloseComponent();
    }

    private void RenderAuthorized(RenderTreeBuilder builder, AuthenticationState context)
    {
        builder.OpenComponent<PageHeader>(0);
        // Falls back to the identity name until me arrives; if both are null, concatenation leaves
        // just the greeting text.
        builder.AddComponentParameter(1, "Title", "Welcome back, " + (me?.DisplayName ?? context.User.Identity?.Name));
        builder.AddComponentParameter(2, "TutorialId", "home-heading");
        builder.AddComponentParameter(3, "Subtitle", "Your next step, notices and recent sessions.");
        builder.CloseComponent();

        if (loadError is not null)
        {
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "alert alert-error");
            builder.AddAttribute(6, "role", "alert");
            builder.AddAttribute(7, CssScope);
            builder.AddContent(8, loadError);
            builder.CloseElement();
        }

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "page-grid");
        builder.AddAttribute(12, CssScope);

        // Card bases are ten apart because RenderCard uses base+1 to base+7. Overlapping ranges
        // would give different parameters the same sequence number within this fragment.
        RenderCard(builder, 20, "span-12", "Next up", RenderNextUp, accent: true);
        RenderCard(builder, 30, "span-8", "Notices", RenderNotices);

        // While me is still null, isOrganizationMode is false. The plan card and its skeleton
        // therefore show first, and they are swapped for the assignments card once an
        // organization-mode member loads.
        if (!isOrganizationMode)
        {
            RenderCard(builder, 40, "span-4", "Your plan", RenderPlan, "/upgrade", "View plans →");
        }
        else
        {
            // me is non-null here because organization mode requires it, so the title can name the
            // organization.
            RenderCard(builder, 50, "span-4", "Open assignments — " + me?.OrganizationName, RenderAssignments,
                "/assignments", "View all →");
        }

        RenderCard(builder, 60, "span-8", "Recent sessions", RenderSessions, "/simulation/history", "View all →");
        RenderCard(builder, 70, "span-4", "What's coming", RenderRoadmap, actions: RenderRoadmapActions);

        builder.CloseElement();

        // showFeedback holds the open state: OpenFeedback sets it, and CloseFeedback or a
        // successful submit clear it.
        if (showFeedback)
        {
            builder.OpenComponent<Dialog>(80);
            builder.AddComponentParameter(81, "Title", "Send feedback");
            builder.AddComponentParameter(82, "OnClose", EventCallback.Factory.Create(this, CloseFeedback));
            builder.AddComponentParameter(83, "ChildContent", (RenderFragment)RenderFeedbackForm);
            builder.AddComponentParameter(84, "Footer", (RenderFragment)RenderFeedbackFooter);
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// Wraps a body fragment in a Card and passes the optional parameters only when they are given.
    /// The link text goes along with the href even if it is null.
    /// </summary>
    private static void RenderCard(RenderTreeBuilder builder, int sequence, string cssClass, string title, RenderFragment body,
        string? linkHref = null, string? linkText = null, bool accent = false, RenderFragment? actions = null)
    {
        builder.OpenComponent<Card>(sequence);
        builder.AddComponentParameter(sequence + 1, "Class", cssClass);
        builder.AddComponentParameter(sequence + 2, "Title", title);
        if (accent)
        {
            builder.AddComponentParameter(sequence + 3, "Accent", true);
        }
        if (linkHref is not null)
        {
            builder.AddComponentParameter(sequence + 4, "LinkHref", linkHref);
            builder.AddComponentParameter(sequence + 5, "LinkText", linkText);
        }
        if (actions is not null)
        {
            builder.AddComponentParameter(sequence + 6, "Actions", actions);
        }
        builder.AddComponentParameter(sequence + 7, "ChildContent", body);
        builder.CloseComponent();
    }

    /// <summary>
    /// Placeholder list shown while a card's data is null; rows sets how many placeholder lines
    /// appear.
    /// </summary>
    private static void RenderSkeleton(RenderTreeBuilder builder, int sequence, int rows, string label)
    {
        builder.OpenComponent<ListSkeleton>(sequence);
        builder.AddComponentParameter(sequence + 1, "Rows", rows);
        builder.AddComponentParameter(sequence + 2, "Label", label);
        builder.CloseComponent();
    }

    /// <summary>
    /// The action text, href and help slug are sent together and only when actionText is given, so
    /// a card without an action passes just the title and body.
    /// </summary>
    private static void RenderEmptyState(RenderTreeBuilder builder, int sequence, string title, string body,
        string? actionText = null, string? actionHref = null, string? helpSlug = null)
    {
        builder.OpenComponent<EmptyState>(sequence);
        builder.AddComponentParameter(sequence + 1, "Title", title);
        builder.AddComponentParameter(sequence + 2, "Body", body);
        if (actionText is not null)
        {
            builder.AddComponentParameter(sequence + 3, "ActionText", actionText);
            builder.AddComponentParameter(sequence + 4, "ActionHref", actionHref);
            builder.AddComponentParameter(sequence + 5, "HelpSlug", helpSlug);
        }
        builder.CloseComponent();
    }

    /// <summary>
    /// In organization mode, shows the first open class assignment; otherwise shows a fixed prompt
    /// to host or review sessions.
    /// </summary>
    private void RenderNextUp(RenderTreeBuilder builder)
    {
        // FirstAssignment returns null when no class has an assignment, which also falls through
        // to the default prompt.
        var first = isOrganizationMode && classAssignments is not null ? FirstAssignment(classAssignments) : null;
        if (first is { } next)
        {
            var count = next.Assignment.Scenarios.Count;

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "next-up");
            builder.AddAttribute(2, CssScope);

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, CssScope);
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "next-up-title");
            builder.AddAttribute(7, CssScope);
            builder.AddContent(8, next.Assignment.Name);
            builder.CloseElement();
            builder.AddMarkupContent(9, "\n");
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "field-hint");
            builder.AddAttribute(12, CssScope);
            // Example: class "A" with 3 scenarios gives "A · 3 scenarios"; a count of 1 drops the
            // s.
            builder.AddContent(13, $"{next.ClassName} · {count} scenario{(count == 1 ? "" : "s")}");
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(14, "\n");
            builder.OpenElement(15, "a");
            builder.AddAttribute(16, "class", "btn btn-primary");
            builder.AddAttribute(17, "href", "/assignments");
            builder.AddAttribute(18, CssScope);
            builder.AddContent(19, "Open assignments");
            builder.CloseElement();

            builder.CloseElement();
            return;
        }

        // Static HTML written as one markup frame. The scope attribute is interpolated by hand
        // into each tag because the builder cannot add attributes inside a raw markup string.
        builder.AddMarkupContent(20,
            $"<div class=\"next-up\" {CssScope}><div {CssScope}>" +
            $"<div class=\"next-up-title\" {CssScope}>Ready for a session?</div>\n" +
            $"<div class=\"field-hint\" {CssScope}>Host a scenario, or join someone else's with a code.</div></div>\n" +
            $"<div class=\"next-up-actions\" {CssScope}>" +
            $"<a class=\"btn btn-primary\" href=\"/simulation\" {CssScope}>Open the Simulator</a>\n" +
            $"<a class=\"btn\" href=\"/simulation/history\" {CssScope}>Review past sessions</a></div></div>");
    }

    /// <summary>
    /// Three states: a skeleton, an empty state, or one NoticeCard per notice in list order.
    /// </summary>
    private void RenderNotices(RenderTreeBuilder builder)
    {
        if (notices is null)
        {
            RenderSkeleton(builder, 0, 2, "Loading notices…");
            return;
        }

        if (notices.Count == 0)
        {
            RenderEmptyState(builder, 10, "No notices right now.", "Maintenance windows and product news show up here.");
            return;
        }

        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "home-notices");
        builder.AddAttribute(22, CssScope);
        // Every NoticeCard reuses the same sequence numbers, as loops do. No key is set, so cards
        // are matched by position when the list changes.
        foreach (var notice in notices)
        {
            builder.OpenComponent<NoticeCard>(23);
            builder.AddComponentParameter(24, "Notice", notice);
            builder.CloseComponent();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// The tier name appears as soon as me loads, independently of quota, which arrives later in
    /// the load order.
    /// </summary>
    private void RenderPlan(RenderTreeBuilder builder)
    {
        if (me is null)
        {
            RenderSkeleton(builder, 0, 3, "Loading your plan…");
            return;
        }

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "home-tier-name");
        builder.AddAttribute(12, CssScope);
        builder.AddContent(13, me.TierName);
        builder.CloseElement();

        // Quota stays null in organization mode, but this card is not rendered then. The skeleton
        // therefore lingers only while the quota request is pending or after loading failed.
        if (quota is null)
        {
            RenderSkeleton(builder, 20, 3, "Loading quota…");
            return;
        }

        // An empty quota list renders nothing beyond the tier name.
        if (quota.Count > 0)
        {
            builder.OpenElement(30, "ul");
            builder.AddAttribute(31, "class", "home-quota-list");
            builder.AddAttribute(32, CssScope);
            foreach (var q in quota)
            {
                builder.OpenElement(33, "li");
                builder.AddAttribute(34, CssScope);

                builder.OpenElement(35, "span");
                builder.AddAttribute(36, "class", "home-quota-name");
                builder.AddAttribute(37, CssScope);
                builder.AddContent(38, ResourceKindName(q.Kind));
                builder.CloseElement();
                builder.AddMarkupContent(39, "\n");

                builder.OpenElement(40, "span");
                builder.AddAttribute(41, "class", "home-quota-count");
                builder.AddAttribute(42, CssScope);
                builder.AddContent(43, q.Used);
                // Used is written first, then "/Limit" only when a limit exists. Used 3 with Limit
                // 10 shows 3/10, while an unlimited quota shows just 3.
                builder.AddContent(44, q.Limit is null ? "" : $"/{q.Limit}");
                builder.CloseElement();
                builder.AddMarkupContent(45, "\n");

                builder.OpenElement(46, "span");
                // Badge class and text come from the same usage-ratio thresholds, so colour and
                // wording agree.
                builder.AddAttribute(47, "class", QuotaBadgeClass(q));
                builder.AddAttribute(48, CssScope);
                builder.AddContent(49, QuotaBadgeText(q));
                builder.CloseElement();

                builder.CloseElement();
            }
            builder.CloseElement();
        }
    }

    private void RenderAssignments(RenderTreeBuilder builder)
    {
        if (classAssignments is null)
        {
            RenderSkeleton(builder, 0, 3, "Loading assignments…");
            return;
        }

        // All is true for an empty list, so having no classes at all shows the same empty state as
        // classes without assignments.
        if (classAssignments.All(c => c.Assignments.Count == 0))
        {
            RenderEmptyState(builder, 10, "No assignments yet.", "Your instructor's open assignments show up here.",
                "Open assignments", "/assignments", "assignments");
            return;
        }

        builder.OpenElement(20, "ul");
        builder.AddAttribute(21, "class", "home-assignment-list");
        builder.AddAttribute(22, CssScope);
        // Assignments are listed flat across classes in list order, each tagged with its class
        // name.
        foreach (var c in classAssignments)
        {
            foreach (var assignment in c.Assignments)
            {
                var count = assignment.Scenarios.Count;

                builder.OpenElement(23, "li");
                builder.AddAttribute(24, CssScope);

                builder.OpenElement(25, "span");
                builder.AddAttribute(26, "class", "home-assignment-name");
                builder.AddAttribute(27, CssScope);
                builder.AddContent(28, assignment.Name);
                builder.AddContent(29, " ");
                builder.OpenElement(30, "span");
                builder.AddAttribute(31, "class", "field-hint");
                builder.AddAttribute(32, CssScope);
                builder.AddContent(33, "· " + c.ClassName);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(34, "\n");

                builder.OpenElement(35, "span");
                builder.AddAttribute(36, "class", "home-assignment-count");
                builder.AddAttribute(37, CssScope);
                builder.AddContent(38, $"{count} scenario{(count == 1 ? "" : "s")}");
                builder.CloseElement();

                builder.CloseElement();
            }
        }
        builder.CloseElement();
    }

    private void RenderSessions(RenderTreeBuilder builder)
    {
        if (sessions is null)
        {
            RenderSkeleton(builder, 0, 4, "Loading sessions…");
            return;
        }

        if (sessions.Count == 0)
        {
            RenderEmptyState(builder, 10, "No sessions yet.", "Host a scenario and your runs will show up here.",
                "Open the Simulator", "/simulation", "quick-start");
            return;
        }

        builder.OpenElement(20, "ul");
        builder.AddAttribute(21, "class", "home-session-list");
        builder.AddAttribute(22, CssScope);
        // Only the four most recent runs by start time are shown, although five are requested; the
        // order of the response does not matter.
        foreach (var session in sessions.OrderByDescending(x => x.StartedAt).Take(4))
        {
            var score = session.TotalScore;

            builder.OpenElement(23, "li");
            builder.AddAttribute(24, CssScope);

            builder.OpenElement(25, "a");
            builder.AddAttribute(26, "class", "home-session-name");
            builder.AddAttribute(27, "href", $"/replay/{session.Id}");
            builder.AddAttribute(28, CssScope);
            builder.AddContent(29, session.ScenarioName);
            builder.CloseElement();
            builder.AddMarkupContent(30, "\n");

            builder.OpenElement(31, "span");
            builder.AddAttribute(32, "class", "field-hint");
            builder.AddAttribute(33, CssScope);
            // Converted to the client's local time and formatted with the current culture's short
            // date and time pattern.
            builder.AddContent(34, session.StartedAt.ToLocalTime().ToString("g"));
            builder.CloseElement();
            builder.AddMarkupContent(35, "\n");

            builder.OpenComponent<StatusChip>(36);
            // Chip colour follows the sign of the score: positive gives success, negative gives
            // danger, zero gives neutral.
            builder.AddComponentParameter(37, "Kind", score > 0 ? "success" : score < 0 ? "danger" : "neutral");
            // The format "+0;-0;0" picks a section by sign: 12 becomes "+12", -3 becomes "-3", and
            // 0 stays "0".
            builder.AddComponentParameter(38, "ChildContent",
                (RenderFragment)(chip => chip.AddContent(0, score.ToString("+0;-0;0"))));
            builder.CloseComponent();

            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Action fragment placed on the roadmap card; its button opens the feedback dialog.
    /// </summary>
    private void RenderRoadmapActions(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        builder.AddAttribute(2, "class", "btn btn-sm");
        builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenFeedback));
        builder.AddAttribute(4, CssScope);
        builder.AddContent(5, "Send feedback");
        builder.CloseElement();
    }

    /// <summary>
    /// Splits the loaded roadmap into a feature column and a known-issue column, each with its own
    /// empty text.
    /// </summary>
    private void RenderRoadmap(RenderTreeBuilder builder)
    {
        if (roadmapItems is null)
        {
            RenderSkeleton(builder, 0, 3, "Loading roadmap…");
            return;
        }

        builder.AddMarkupContent(10, $"<div class=\"roadmap-column-title\" {CssScope}>Features</div>");
        RenderRoadmapColumn(builder, 20, RoadmapFeatures,
            "Nothing requested right now. Got an idea? Send it via Send feedback.");

        builder.AddMarkupContent(30, $"<div class=\"roadmap-column-title roadmap-column-gap\" {CssScope}>Known issues</div>");
        RenderRoadmapColumn(builder, 40, RoadmapBugs,
            "No known bugs. Found one? Send it via Send feedback.");
    }

    /// <summary>
    /// Uses sequence for the empty message and sequence+1 and +2 for item cards, so callers space
    /// their bases at least three apart, as 20 and 40 are.
    /// </summary>
    private static void RenderRoadmapColumn(RenderTreeBuilder builder, int sequence, List<RoadmapItemDto> items, string emptyText)
    {
        if (items.Count == 0)
        {
            builder.AddMarkupContent(sequence, $"<p class=\"field-hint\" {CssScope}>{emptyText}</p>");
            return;
        }

        foreach (var item in items)
        {
            builder.OpenComponent<RoadmapItemCard>(sequence + 1);
            builder.AddComponentParameter(sequence + 2, "Item", item);
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// Draws one of the toggle buttons that pick the feedback kind.
    /// </summary>
    private void RenderKindButton(RenderTreeBuilder builder, int sequence, FeedbackKind kind, string label)
    {
        builder.OpenElement(sequence, "button");
        builder.AddAttribute(sequence + 1, "type", "button");
        // Only the selected kind gets btn-primary, so the highlight moves when feedbackKind
        // changes and the component re-renders.
        builder.AddAttribute(sequence + 2, "class", "btn btn-sm " + (feedbackKind == kind ? "btn-primary" : ""));
        // The lambda captures this call's kind, so each button sets its own value. The
        // EventCallback then re-renders the form, so the placeholders follow the new kind.
        builder.AddAttribute(sequence + 3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => feedbackKind = kind));
        builder.AddAttribute(sequence + 4, CssScope);
        builder.AddContent(sequence + 5, label);
        builder.CloseElement();
    }

    /// <summary>
    /// Dialog body: kind selector, title and details fields, anonymity toggle, and the last submit
    /// error if there is one.
    /// </summary>
    private void RenderFeedbackForm(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "feedback-kind-row");
        builder.AddAttribute(2, "role", "radiogroup");
        builder.AddAttribute(3, "aria-label", "Feedback kind");
        builder.AddAttribute(4, CssScope);
        RenderKindButton(builder, 10, FeedbackKind.Feature, "Feature request");
        builder.AddMarkupContent(20, "\n");
        RenderKindButton(builder, 30, FeedbackKind.Bug, "Bug report");
        builder.CloseElement();

        builder.OpenComponent<FormField>(40);
        builder.AddComponentParameter(41, "Label", "Title");
        builder.AddComponentParameter(42, "Required", true);
        // FormField supplies shared attributes through its context; they are merged into the input
        // before value and onchange.
        builder.AddComponentParameter(43, "ChildContent", (RenderFragment<FormFieldContext>)(field => input =>
        {
            input.OpenElement(0, "input");
            input.AddAttribute(1, "class", "input");
            input.AddAttribute(2, "placeholder", feedbackKind == FeedbackKind.Feature
                ? "e.g. Dark mode for the radar scope"
                : "e.g. Numpad console loses focus after a handoff");
            input.AddMultipleAttributes(3, field.Attributes);
            input.AddAttribute(4, "value", BindConverter.FormatValue(feedbackTitle));
            // This pair is the expanded form of a value binding. feedbackTitle updates on the
            // change event, when the edit is committed, not on every keystroke, so the Submit
            // button's enabled state only follows once the field is committed.
            input.AddAttribute(5, "onchange", EventCallback.Factory.CreateBinder(this, value => feedbackTitle = value!, feedbackTitle));
            input.SetUpdatesAttributeName("value");
            input.AddAttribute(6, CssScope);
            input.CloseElement();
        }));
        builder.CloseComponent();

        builder.OpenComponent<FormField>(50);
        builder.AddComponentParameter(51, "Label", "Details");
        builder.AddComponentParameter(52, "Required", true);
        builder.AddComponentParameter(53, "ChildContent", (RenderFragment<FormFieldContext>)(field => input =>
        {
            input.OpenElement(0, "textarea");
            input.AddAttribute(1, "class", "input");
            input.AddAttribute(2, "rows", "4");
            input.AddAttribute(3, "placeholder", feedbackKind == FeedbackKind.Feature
                ? "What would this let you do?"
                : "What happened, and what did you expect instead?");
            input.AddMultipleAttributes(4, field.Attributes);
            input.AddAttribute(5, "value", BindConverter.FormatValue(feedbackBody));
            input.AddAttribute(6, "onchange", EventCallback.Factory.CreateBinder(this, value => feedbackBody = value!, feedbackBody));
            input.SetUpdatesAttributeName("value");
            input.AddAttribute(7, CssScope);
            input.CloseElement();
        }));
        builder.CloseComponent();

        builder.OpenComponent<FormField>(60);
        builder.AddComponentParameter(61, "Label", "Submit anonymously");
        builder.AddComponentParameter(62, "Inline", true);
        builder.AddComponentParameter(63, "Hint", "Your name won't be saved on the report.");
        builder.AddComponentParameter(64, "ChildContent", (RenderFragment<FormFieldContext>)(field => input =>
        {
            input.OpenElement(0, "input");
            input.AddAttribute(1, "type", "checkbox");
            input.AddAttribute(2, "class", "toggle-switch");
            input.AddMultipleAttributes(3, field.Attributes);
            input.AddAttribute(4, "checked", BindConverter.FormatValue(feedbackAnonymous));
            // Binds the checkbox through its checked attribute; the binder converts the changed
            // value to a bool.
            input.AddAttribute(5, "onchange", EventCallback.Factory.CreateBinder(this, value => feedbackAnonymous = value, feedbackAnonymous));
            input.SetUpdatesAttributeName("checked");
            input.AddAttribute(6, CssScope);
            input.CloseElement();
        }));
        builder.CloseComponent();

        // feedbackError is cleared when the dialog opens and when a new submit starts, so a stale
        // message survives neither.
        if (feedbackError is not null)
        {
            builder.OpenElement(70, "div");
            builder.AddAttribute(71, "class", "alert alert-error form-alert");
            builder.AddAttribute(72, "role", "alert");
            builder.AddAttribute(73, CssScope);
            builder.AddContent(74, feedbackError);
            builder.CloseElement();
        }
    }

    /// <summary>
    /// Cancel only closes the dialog and leaves the drafted text for next time. Submit is disabled
    /// until title and details both hold non-whitespace text, and while a submit runs.
    /// </summary>
    private void RenderFeedbackFooter(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        builder.AddAttribute(2, "class", "btn");
        builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseFeedback));
        builder.AddAttribute(4, CssScope);
        builder.AddContent(5, "Cancel");
        builder.CloseElement();

        builder.AddMarkupContent(6, "\n");

        builder.OpenElement(10, "button");
        builder.AddAttribute(11, "type", "button");
        builder.AddAttribute(12, "class", "btn btn-primary");
        // A false value leaves the disabled attribute off entirely.
        builder.AddAttribute(13, "disabled",
            string.IsNullOrWhiteSpace(feedbackTitle) || string.IsNullOrWhiteSpace(feedbackBody) || feedbackSubmitting);
        builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SubmitFeedbackAsync));
        builder.AddAttribute(15, CssScope);
        builder.AddContent(16, "Submit");
        builder.CloseElement();
    }

    /// <summary>
    /// Clears any earlier error but keeps the draft fields, so reopening continues where the user
    /// left off.
    /// </summary>
    private void OpenFeedback()
    {
        feedbackError = null;
        showFeedback = true;
    }

    private void CloseFeedback() => showFeedback = false;

    /// <summary>The primary assignment the next-up hero links into, plus its class name.</summary>
    private static (string ClassName, AssignmentDto Assignment)? FirstAssignment(List<MyClassAssignmentsDto> classes)
    {
        // Scans classes in list order and takes the first assignment of the first class that has
        // any. Returns null when the list is empty or every class is empty.
        foreach (var c in classes)
        {
            if (c.Assignments.Count > 0)
            {
                return (c.ClassName, c.Assignments[0]);
            }
        }
        return null;
    }

    /// <summary>
    /// Both properties filter a fresh list on each access and treat a null roadmap as empty.
    /// </summary>
    private List<RoadmapItemDto> RoadmapFeatures =>
        (roadmapItems ?? new List<RoadmapItemDto>()).Where(i => i.Kind == FeedbackKind.Feature).ToList();

    private List<RoadmapItemDto> RoadmapBugs =>
        (roadmapItems ?? new List<RoadmapItemDto>()).Where(i => i.Kind == FeedbackKind.Bug).ToList();
    /// <summary>
    /// False until me loads. True only when the member belongs to an organization and also prefers
    /// organization mode, so an organization member can still get the individual plan view.
    /// </summary>
    private bool isOrganizationMode => me?.OrganizationId is not null && me.PreferOrganizationMode;

    /// <summary>
    /// Redirects anonymous users, then restores or fetches the page data.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // A missing cascading auth state is treated like a signed-out user; forceLoad makes the
        // browser request the login page from the server.
        if (AuthStateTask is null || (await AuthStateTask).User.Identity?.IsAuthenticated != true)
        {
            Nav.NavigateTo("Account/Login", forceLoad: true);
            return;
        }

        // Registered before restoring or loading, so whatever has loaded by the time state is
        // persisted gets written.
        persistingSubscription = ApplicationState.RegisterOnPersisting(PersistLoadedState);

        // A full restore skips every network request. A partial one falls through and fetches
        // everything again, overwriting what was restored.
        if (TryRestoreFromPersistedState())
        {
            return;
        }

        try
        {
            // All four requests start before any await, so they run concurrently. Awaiting them in
            // sequence then lets each card render as soon as it and the earlier results are in.
            var meTask = AccountClient.GetMeAsync();
            var noticesTask = PublicClient.GetPublishedNoticesAsync();
            var roadmapTask = PublicClient.GetPublishedRoadmapAsync();
            var sessionsTask = SessionsClient.GetSessionsPageAsync(page: 1, pageSize: 5);

            // StateHasChanged after each await pushes an intermediate render, so cards leave their
            // skeletons one at a time instead of all together at the end.
            me = await meTask;
            StateHasChanged();

            notices = await noticesTask;
            StateHasChanged();

            roadmapItems = await roadmapTask;
            StateHasChanged();

            sessions = await sessionsTask;
            StateHasChanged();

            // Class members see assignments, members without an organization see quota.
            if (isOrganizationMode)
            {
                classAssignments = await AccountClient.GetMyAssignmentsAsync();
            }
            else
            {
                quota = await AccountClient.GetQuotaAsync();
            }
        }
        catch (Exception ex)
        {
            // Any failure stops the remaining steps. Fields already assigned keep their data and
            // the rest stay null, so those cards keep showing skeletons under this message.
            loadError = "Could not load your home page: " + ApiProblem.Describe(ex);
        }
    }

    /// <summary>
    /// Succeeds only if every key the current mode needs is present and non-null. TryTakeFromJson
    /// removes each key it reads, so the state can be taken only once.
    /// </summary>
    private bool TryRestoreFromPersistedState()
    {
        if (!ApplicationState.TryTakeFromJson<MeDto>("me", out var meRestored) || meRestored is null)
        {
            return false;
        }

        // The || chain stops at the first missing or null list and leaves later keys untaken.
        if (!ApplicationState.TryTakeFromJson<List<NoticeDto>>("notices", out var noticesRestored) || noticesRestored is null ||
            !ApplicationState.TryTakeFromJson<List<RoadmapItemDto>>("roadmapItems", out var roadmapRestored) || roadmapRestored is null ||
            !ApplicationState.TryTakeFromJson<List<SessionSummaryDto>>("sessions", out var sessionsRestored) || sessionsRestored is null)
        {
            return false;
        }

        // Assigned before the mode check because isOrganizationMode reads me to decide whether
        // classAssignments or quota must be restored.
        me = meRestored;
        notices = noticesRestored;
        roadmapItems = roadmapRestored;
        sessions = sessionsRestored;

        if (isOrganizationMode)
        {
            if (!ApplicationState.TryTakeFromJson<List<MyClassAssignmentsDto>>("classAssignments", out var classesRestored) || classesRestored is null)
            {
                return false;
            }

            classAssignments = classesRestored;
        }
        else
        {
            if (!ApplicationState.TryTakeFromJson<List<QuotaUsageDto>>("quota", out var quotaRestored) || quotaRestored is null)
            {
                return false;
            }

            quota = quotaRestored;
        }

        return true;
    }

    /// <summary>
    /// Called when component state is persisted. It writes whatever the fields hold at that moment,
    /// nulls included, and TryRestoreFromPersistedState rejects the nulls, so the page refetches.
    /// </summary>
    private Task PersistLoadedState()
    {
        ApplicationState.PersistAsJson("me", me);
        ApplicationState.PersistAsJson("notices", notices);
        ApplicationState.PersistAsJson("roadmapItems", roadmapItems);
        ApplicationState.PersistAsJson("sessions", sessions);

        // Mirrors the restore branch: the mode computed from the same me decides which of the two
        // lists is written.
        if (isOrganizationMode)
        {
            ApplicationState.PersistAsJson("classAssignments", classAssignments);
        }
        else
        {
            ApplicationState.PersistAsJson("quota", quota);
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Unregisters the persisting callback so it no longer runs for a discarded page.
    /// </summary>
    public void Dispose() => persistingSubscription.Dispose();

    /// <summary>Sends the drafted report, closes the panel and confirms with a toast.</summary>
    private async Task SubmitFeedbackAsync()
    {
        // Set before the first await, so the automatic render after the click shows Submit
        // disabled while the request runs.
        feedbackSubmitting = true;
        feedbackError = null;
        try
        {
            var request = new SubmitFeedbackReportRequest(feedbackKind, feedbackTitle, feedbackBody, feedbackAnonymous);
            var response = await AccountClient.SubmitFeedbackReportAsync(request);

            // The draft fields are reset and the dialog closed only on success; any other status
            // keeps the dialog open.
            if (response.IsSuccessStatusCode)
            {
                feedbackTitle = ""; feedbackBody = ""; feedbackAnonymous = false;
                showFeedback = false;
                Toasts.Success("Thanks! We'll take a look.");
            }
            else
            {
                // The server's message for a failed status goes into the dialog body rather than a
                // toast.
                feedbackError = await ApiProblem.ReadMessageAsync(response);
            }
        }
        catch (Exception ex)
        {
            feedbackError = ApiProblem.Describe(ex);
        }
        finally
        {
            // Reset in finally, so a thrown error still re-enables Submit.
            feedbackSubmitting = false;
        }
    }

    /// <summary>
    /// Two kinds get spaced labels; any other kind is shown as its enum name plus "s".
    /// </summary>
    private static string ResourceKindName(ResourceKind kind) => kind switch
    {
        ResourceKind.AircraftType => "Aircraft Types",
        ResourceKind.GroundLayout => "Ground Layouts",
        _ => kind.ToString() + "s"
    };

    /// <summary>Usage as a 0..N ratio, where 1.0 means "at or over the cap". Treats an
    /// unlimited quota as well below any threshold so the badge stays green; a zero cap
    /// counts as reached.</summary>
    private static double UsageRatio(QuotaUsageDto q) =>
        q.Limit is null or 0 ? (q.Limit == 0 ? 1.0 : 0.0) : (double)q.Used / q.Limit.Value;

    /// <summary>Green when plenty of headroom remains, amber once three quarters of the
    /// quota is used, red when it is reached. Unlimited quotas always stay green.</summary>
    private static string QuotaBadgeClass(QuotaUsageDto q)
    {
        // Unlimited quotas return early, so the only special case left in UsageRatio is a zero
        // cap: Limit 0 gives ratio 1.0 and a danger badge.
        if (q.Limit is null)
        {
            return "badge-success";
        }

        // Example: Used 3 of Limit 4 gives 0.75, which is amber; 2 of 4 gives 0.5, which is green;
        // 5 of 4 gives 1.25, which is red.
        var ratio = UsageRatio(q);
        if (ratio >= 1.0)
        {
            return "badge-danger";
        }

        return ratio >= 0.75 ? "badge-warning" : "badge-success";
    }

    /// <summary>
    /// Follows the same branches as QuotaBadgeClass, so the text matches the colour: 3 of 4 reads
    /// "Quota almost reached".
    /// </summary>
    private static string QuotaBadgeText(QuotaUsageDto q)
    {
        if (q.Limit is null)
        {
            return "Unlimited";
        }

        var ratio = UsageRatio(q);
        if (ratio >= 1.0)
        {
            return "Quota reached";
        }

        return ratio >= 0.75 ? "Quota almost reached" : "Quota not reached";
    }

    [Inject] private IToastService Toasts { get; set; } = null!;
    [Inject] private PersistentComponentState ApplicationState { get; set; } = null!;
    /// <summary>
    /// Runs after every render but does its work once, and only after me has loaded, since the
    /// tutorial decision reads it.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (tutorialChecked || me is null)
        {
            return;
        }
        // Set before any await, so a render during tutorial start-up cannot start it a second
        // time.
        tutorialChecked = true;

        if (Tutorial.IsActive)
        {
            return;
        }

        var query = new Uri(Nav.Uri).Query;
        // A plain substring test on the query string; any occurrence of startTutorial=true counts.
        var requested = query.Contains("startTutorial=true");

        // Starts the tutorial on explicit request or for members who have not seen it yet. The
        // steps vary with the Administrator role and the member's organization content rights.
        if (requested || !me.HasSeenTutorial)
        {
            // Non-null here, because me is only set after OnInitializedAsync found AuthStateTask
            // present and the user authenticated.
            var authState = await AuthStateTask!;
            var isSystemAdmin = authState.User.IsInRole("Administrator");
            var canManageOrganization = me.CanManageOrganizationContent;
            var steps = TutorialContent.BuildSteps(isSystemAdmin, canManageOrganization);
            await Tutorial.StartAsync(steps);
        }
    }

    [Inject] private TutorialService Tutorial { get; set; } = null!;
    [Inject] private NavigationManager Nav { get; set; } = null!;

    /// <summary>
    /// Supplied by an enclosing authentication state provider; OnInitializedAsync checks it for
    /// null before use.
    /// </summary>
    [CascadingParameter]
    private Task<AuthenticationState>? AuthStateTask { get; set; }

    /// <summary>
    /// Guards OnAfterRenderAsync so the tutorial check runs once per page instance.
    /// </summary>
    private bool tutorialChecked;
    [Inject] private ISessionsApi SessionsClient { get; set; } = null!;
    [Inject] private IPublicApi PublicClient { get; set; } = null!;
    [Inject] private IAccountApi AccountClient { get; set; } = null!;

    /// <summary>Runs the page interactively in the browser.</summary>
    private sealed class WebAssemblyRenderModeAttribute : RenderModeAttribute
    {
        /// <summary>
        /// The nested attribute lets the class-level attribute carry this fixed mode.
        /// </summary>
        public override IComponentRenderMode Mode => InteractiveWebAssembly;
    }
}
