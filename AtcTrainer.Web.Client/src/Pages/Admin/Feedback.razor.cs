/*
 * Renders an admin page, built from hand-written render tree calls, where two curated lists of
 * roadmap entries (features and bugs) are edited and a feed of raw feedback reports is reviewed.
 * Data arrives through LoadAsync, or through TryRestoreState from persisted state, into
 * roadmapItems and reports. Each render then narrows those lists using per-section filter state
 * and report filter state. A single shared form slot creates, edits and promotes curated entries,
 * and formKind picks which section shows it; a separate slot edits reports. Each save or delete
 * calls the admin client and then reruns LoadAsync, so the lists and filter groups follow the
 * server.
 */
using System.Net.Http.Json;
using System.Net.Http;
using AtcTrainer.Contracts;
using AtcTrainer.Contracts.Enums;
using AtcTrainer.Contracts.Feedback;
using AtcTrainer.Web.Client.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace AtcTrainer.Web.Client.Pages.Admin;

/// <summary>
/// The administrator's curation of Home page feedback: the curated known issues list,
/// the curated new features list, and the raw new reports feed. Publishing an entry is
/// what makes it public.
/// </summary>
[Authorize]
[Route("/admin/feedback")]
[InteractiveWebAssemblyRenderMode]
public class Feedback : AdminPageBase
{
    /// <summary>One curated, public-list section: its own entry kind and wording.</summary>
    private sealed class Section
    {
        /// <summary>
        /// The entry kind this section lists. It decides which roadmap items ItemsOf keeps, the id
        /// in HeadingId, and which section hosts the shared form when formKind equals it.
        /// </summary>
        public required FeedbackKind Kind { get; init; }
        public required string Heading { get; init; }
        public required string NewLabel { get; init; }
        public required string EditLabel { get; init; }
        public required string DoneLabel { get; init; }
        /// <summary>Lower case plural for the filter placeholder and empty state ("features", "bugs").</summary>
        public required string Plural { get; init; }
        /// <summary>
        /// Shown only when the unfiltered list for this kind is empty. A filter that hides every
        /// row shows a separate "No {Plural} match" state instead.
        /// </summary>
        public required string EmptyTitle { get; init; }
        public required string EmptyBody { get; init; }
        public required string LoadingLabel { get; init; }
        /// <summary>
        /// The StatusChip kind for rows that are not Implemented. Implemented rows always use
        /// "success", whatever this value is.
        /// </summary>
        public required string OpenChipKind { get; init; }

        /// <summary>The id of the section heading, referenced by the section's aria-labelledby.</summary>
        public string HeadingId => "feedback-" + Kind.ToString().ToLowerInvariant() + "-heading";

        /// <summary>The title search typed into the section's toolbar filter input.</summary>
        public string FilterText { get; set; } = "";
        /// <summary>
        /// The Published facet for this section, rebuilt by BuildItemFilterGroups. FilteredItems
        /// reads only the first group's Selected set. An empty list or an empty selection shows
        /// both published and unpublished entries.
        /// </summary>
        public List<FilterPopout.Group> FilterGroups { get; set; } = [];
    }

    /// <summary>
    /// Supplies the render mode named by the [InteractiveWebAssemblyRenderMode] attribute on the
    /// page class, so the page runs interactively in WebAssembly.
    /// </summary>
    private sealed class InteractiveWebAssemblyRenderModeAttribute : RenderModeAttribute
    {
        public override IComponentRenderMode Mode => RenderMode.InteractiveWebAssembly;
    }

    /// <summary>
    /// The two curated sections, rendered in this order, features first and then bugs. Each one is
    /// a mutable object, so its FilterText and FilterGroups survive across renders.
    /// </summary>
    private readonly Section[] sections =
    [
        new()
        {
            // Each Kind must be distinct. The form slot and ItemsOf both match sections by Kind,
            // so two sections with the same Kind would show the same items and both host the form.
            Kind = FeedbackKind.Feature,
            Heading = "New features",
            NewLabel = "New feature",
            EditLabel = "Edit feature",
            DoneLabel = "Implemented",
            Plural = "features",
            EmptyTitle = "No features yet",
            EmptyBody = "Features you add here appear on every user's Home page once published.",
            LoadingLabel = "Loading features…",
            OpenChipKind = "purple",
        },
        new()
        {
            Kind = FeedbackKind.Bug,
            Heading = "Known bugs",
            NewLabel = "New bug",
            EditLabel = "Edit bug",
            DoneLabel = "Fixed",
            Plural = "bugs",
            EmptyTitle = "No known bugs yet",
            EmptyBody = "Bugs you add here appear on every user's Home page once published.",
            LoadingLabel = "Loading bugs…",
            OpenChipKind = "warning",
        },
    ];

    /// <summary>
    /// Null until the first load or restore finishes. While it is null, each section shows its
    /// loading spinner rather than an empty state.
    /// </summary>
    private List<RoadmapItemDto>? roadmapItems;
    private List<FeedbackReportDto>? reports;

    // --- Curated form (one shared slot serves create and edit; the section it was opened
    //     from decides its kind) ---
    private FeedbackKind? formKind;
    /// <summary>
    /// Null while creating and set to an item id while editing. SaveItemAsync picks update or
    /// create from it, and the form title picks NewLabel or EditLabel.
    /// </summary>
    private Guid? editingItemId;
    private string itemFormTitle = "";
    private string itemFormDescription = "";
    /// <summary>
    /// New and promoted entries start published, so saving without touching the toggle puts the
    /// entry on the public list.
    /// </summary>
    private bool itemFormIsPublished = true;
    private RoadmapStatus itemFormStatus = RoadmapStatus.Open;
    private string? itemSaveError;
    private bool itemSaving;

    // --- Report edit form ---
    private bool showReportForm;
    private Guid? editingReportId;
    /// <summary>
    /// Holds the report's kind while the report form is open. Saving it can reclassify a report,
    /// which also changes which kind chip and Promote button the row shows.
    /// </summary>
    private FeedbackKind reportFormKind = FeedbackKind.Feature;
    private string reportFormTitle = "";
    private string reportFormBody = "";
    private string? reportSaveError;
    private bool reportSaving;

    // --- Reports list state: a title-or-body search plus a Kind facet ---
    private string reportFilterText = "";
    /// <summary>
    /// The Kind facet for the reports list. FilteredReports compares its first group's selections
    /// against each report's enum name.
    /// </summary>
    private List<FilterPopout.Group> reportFilterGroups = [];

    /// <summary>
    /// A non-null value opens the delete dialog for that entry. Cancel or confirm sets it back to
    /// null.
    /// </summary>
    private RoadmapItemDto? pendingDeleteItem;
    private FeedbackReportDto? pendingDeleteReport;

    /// <summary>
    /// The permission key this page hands to its base page.
    /// </summary>
    protected override string Permission => "feedback.manage";

    /// <summary>
    /// Supplies the timestamp for the live preview entry, so previews use the injected clock rather
    /// than reading system time directly.
    /// </summary>
    [Inject]
    private TimeProvider Time { get; set; } = default!;

    /// <summary>
    /// The integer arguments are render tree sequence numbers. Each one is tied to its source
    /// position, so keep every number fixed to its call when editing, and give new calls numbers
    /// that are unused.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddMarkupContent(2, "Feedback — Admin")));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\n\n");
        builder.OpenComponent<PageHeader>(4);
        builder.AddComponentParameter(5, "HelpSlug", "admin-feedback");
        builder.AddComponentParameter(6, "Title", "Feedback");
        builder.AddComponentParameter(7, "Subtitle", "New features and known bugs are the curated public list shown on every user's Home page, usually written by promoting one of the reports at the bottom of this page.");
        builder.AddComponentParameter(8, "Crumbs", NavSections.Admin.Crumbs("Feedback"));
        builder.CloseComponent();

        // Without access, only the page header and an empty state render, and no sections or
        // reports appear.
        if (!HasAccess)
        {
            builder.OpenComponent<EmptyState>(9);
            builder.AddComponentParameter(10, "Title", "Administrator access required.");
            builder.AddComponentParameter(11, "Body", "You need the feedback permission to curate the public list and read reports.");
            builder.CloseComponent();
        }
        else
        {
            // A load error is shown above the lists but does not replace them, so any data that
            // was already loaded stays visible.
            if (LoadError is not null)
            {
                builder.OpenElement(12, "div");
                builder.AddAttribute(13, "class", "alert alert-error");
                builder.AddAttribute(14, "role", "alert");
                builder.AddContent(16, LoadError);
                builder.CloseElement();
            }

            // Every section reuses the same sequence numbers inside RenderSection. Each one
            // becomes its own section element, one after the other.
            foreach (Section section in sections)
            {
                RenderSection(builder, section);
            }

            RenderReports(builder);
        }

        // Rendered outside the access check. A pending delete can only be set from row actions,
        // and those appear only when access is granted.
        RenderDeleteDialogs(builder);
    }

    /// <summary>
    /// Builds one curated section: a heading, a title filter, the Published facet, a create button,
    /// the form when this section owns it, and then a spinner, an empty state, a no-match state or
    /// the rows.
    /// </summary>
    private void RenderSection(RenderTreeBuilder builder, Section section)
    {
        // The unfiltered count tells "no entries at all" apart from "filter hides everything",
        // which is why both lists are computed.
        List<RoadmapItemDto> allItems = ItemsOf(section.Kind);
        List<RoadmapItemDto> shownItems = FilteredItems(section);

        builder.OpenElement(17, "section");
        builder.AddAttribute(18, "aria-labelledby", section.HeadingId);
        builder.OpenElement(20, "h2");
        builder.AddAttribute(21, "class", "panel-title");
        builder.AddAttribute(22, "id", section.HeadingId);
        builder.AddContent(24, section.Heading);
        builder.CloseElement();
        builder.AddMarkupContent(25, "\n");

        builder.OpenElement(26, "div");
        builder.AddAttribute(27, "class", "toolbar");
        builder.OpenElement(29, "div");
        builder.AddAttribute(30, "class", "toolbar-filters");
        builder.OpenElement(32, "input");
        builder.AddAttribute(33, "class", "filter-input");
        builder.AddAttribute(34, "placeholder", "Filter by title…");
        builder.AddAttribute(35, "aria-label", $"Filter {section.Heading.ToLowerInvariant()} by title");
        builder.AddAttribute(36, "value", BindConverter.FormatValue(section.FilterText));
        // Updates FilterText on every keystroke, not only on change. The lambda captures this
        // section object, so the filter stays per section even though all sections share the same
        // render code.
        builder.AddAttribute(37, "oninput", EventCallback.Factory.CreateBinder(this, (string? value) => section.FilterText = value!, section.FilterText));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.AddMarkupContent(39, "\n");
        builder.OpenComponent<FilterPopout>(40);
        builder.AddComponentParameter(41, "Groups", section.FilterGroups);
        // FilterPopout edits the section's group list in place, so a plain StateHasChanged is
        // enough to rerun FilteredItems.
        builder.AddComponentParameter(42, "OnChanged", EventCallback.Factory.Create(this, StateHasChanged));
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(43, "\n");
        builder.OpenElement(44, "button");
        builder.AddAttribute(45, "class", "btn btn-primary");
        // Opens a blank form in this section. If the form was open in the other section, it moves
        // here, because only one formKind exists.
        builder.AddAttribute(46, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => StartCreate(section.Kind)));
        builder.AddContent(48, section.NewLabel);
        builder.CloseElement();
        builder.CloseElement();

        // Only the section whose Kind equals formKind hosts the form, so at most one curated form
        // is visible at a time.
        if (formKind == section.Kind)
        {
            RenderItemForm(builder, section);
        }

        // The checks run in this order: not loaded, then empty, then filtered to nothing, then
        // rows. For example, with 3 bug entries and the filter "zzz", allItems.Count is 3 but
        // shownItems.Count is 0, so the no-match state shows.
        if (roadmapItems is null)
        {
            builder.OpenComponent<LoadingSpinner>(109);
            builder.AddComponentParameter(110, "Label", section.LoadingLabel);
            builder.CloseComponent();
        }
        else if (allItems.Count == 0)
        {
            // The empty state's action reuses the same StartCreate path as the toolbar button.
            builder.OpenComponent<EmptyState>(111);
            builder.AddComponentParameter(112, "Title", section.EmptyTitle);
            builder.AddComponentParameter(113, "Body", section.EmptyBody);
            builder.AddComponentParameter(114, "ActionText", section.NewLabel);
            builder.AddComponentParameter(115, "OnAction", EventCallback.Factory.Create(this, () => StartCreate(section.Kind)));
            builder.CloseComponent();
        }
        else if (shownItems.Count == 0)
        {
            // Quotes the typed filter in the message. When only the facet hides everything, the
            // quoted text can be empty.
            builder.OpenComponent<EmptyState>(116);
            builder.AddComponentParameter(117, "Title", $"No {section.Plural} match \"{section.FilterText}\"");
            builder.AddComponentParameter(118, "Body", "Clear the filter or loosen the facets.");
            builder.CloseComponent();
        }
        else
        {
            builder.OpenElement(119, "div");
            builder.AddAttribute(120, "class", "row-list");
            // Rows are emitted without @key, so Blazor matches row frames by position from one
            // render to the next.
            foreach (RoadmapItemDto item in shownItems)
            {
                builder.OpenElement(122, "div");
                builder.AddAttribute(123, "class", "list-row list-row-no-id");
                builder.OpenElement(125, "div");
                builder.OpenElement(127, "div");
                builder.AddAttribute(128, "class", "list-row-title");
                builder.AddContent(130, item.Title);
                builder.CloseElement();
                builder.AddMarkupContent(131, "\n");
                builder.OpenElement(132, "div");
                builder.AddAttribute(133, "class", "list-row-sub");
                builder.AddContent(135, item.IsPublished ? "Published" : "Not published");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(136, "\n");
                builder.OpenElement(137, "div");
                builder.AddAttribute(138, "class", "list-row-meta");
                builder.OpenComponent<StatusChip>(140);
                // For example, an open bug gets "warning" and an implemented bug gets "success",
                // while the chip text reads "Fixed" from the section's DoneLabel.
                builder.AddComponentParameter(141, "Kind", item.Status == RoadmapStatus.Implemented ? "success" : section.OpenChipKind);
                builder.AddAttribute(142, "ChildContent", (RenderFragment)(chip =>
                    chip.AddContent(143, item.Status == RoadmapStatus.Implemented ? section.DoneLabel : "Open")));
                builder.CloseComponent();
                builder.CloseElement();
                builder.AddMarkupContent(144, "\n");
                builder.OpenComponent<ListRowActions>(145);
                builder.AddComponentParameter(146, "CanEdit", true);
                builder.AddComponentParameter(147, "CanDelete", (bool?)true);
                builder.AddComponentParameter(148, "OnEdit", EventCallback.Factory.Create(this, () => StartEdit(item)));
                builder.AddComponentParameter(149, "OnDelete", EventCallback.Factory.Create(this, () => RequestDeleteItem(item)));
                builder.CloseComponent();
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        builder.CloseElement();
        // A divider follows every section, so one also appears between the last curated section
        // and the reports list.
        builder.AddMarkupContent(150, "<hr class=\"admin-section-divider\">");
    }

    /// <summary>
    /// Renders the shared create and edit card for a curated entry. Fields write straight into the
    /// itemForm* fields, which PreviewItem and SaveItemAsync read.
    /// </summary>
    private void RenderItemForm(RenderTreeBuilder builder, Section section)
    {
        builder.OpenComponent<AdminFormCard>(49);
        // The card title shows create or edit wording based only on whether editingItemId is set.
        builder.AddComponentParameter(50, "Title", editingItemId is null ? section.NewLabel : section.EditLabel);
        builder.AddComponentParameter(51, "Error", itemSaveError);
        builder.AddComponentParameter(52, "Saving", itemSaving);
        builder.AddComponentParameter(53, "OnSave", EventCallback.Factory.Create(this, SaveItemAsync));
        builder.AddComponentParameter(54, "OnCancel", EventCallback.Factory.Create(this, CloseItemForm));
        builder.AddAttribute(55, "ChildContent", (RenderFragment)(form =>
        {
            form.OpenElement(56, "div");
            form.AddAttribute(57, "class", "field-row");

            form.OpenComponent<FormField>(59);
            form.AddComponentParameter(60, "Label", "Title");
            form.AddComponentParameter(61, "Required", true);
            // FormFieldContext carries attributes from FormField. These are splatted onto the
            // input so the label and field stay linked.
            form.AddAttribute(62, "ChildContent", (RenderFragment<FormFieldContext>)(context => field =>
            {
                field.OpenElement(63, "input");
                field.AddAttribute(64, "class", "input");
                // The Title field commits on change, not on every keystroke, so the preview
                // updates when the input loses focus.
                field.AddMultipleAttributes(65, context.Attributes);
                field.AddAttribute(66, "value", BindConverter.FormatValue(itemFormTitle));
                field.AddAttribute(67, "onchange", EventCallback.Factory.CreateBinder(this, (string? value) => itemFormTitle = value!, itemFormTitle));
                field.SetUpdatesAttributeName("value");
                field.CloseElement();
            }));
            form.CloseComponent();
            form.AddMarkupContent(69, "\n");

            form.OpenComponent<FormField>(70);
            form.AddComponentParameter(71, "Label", "Published");
            form.AddComponentParameter(72, "Inline", true);
            form.AddComponentParameter(73, "Hint", "Off keeps it out of the public list.");
            form.AddAttribute(74, "ChildContent", (RenderFragment<FormFieldContext>)(context => field =>
            {
                field.OpenElement(75, "input");
                field.AddAttribute(76, "type", "checkbox");
                field.AddAttribute(77, "class", "toggle-switch");
                field.AddMultipleAttributes(78, context.Attributes);
                field.AddAttribute(79, "checked", BindConverter.FormatValue(itemFormIsPublished));
                field.AddAttribute(80, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) => itemFormIsPublished = value, itemFormIsPublished));
                field.SetUpdatesAttributeName("checked");
                field.CloseElement();
            }));
            form.CloseComponent();
            form.AddMarkupContent(82, "\n");

            form.OpenComponent<FormField>(83);
            form.AddComponentParameter(84, "Label", section.DoneLabel);
            form.AddComponentParameter(85, "Inline", true);
            form.AddAttribute(86, "ChildContent", (RenderFragment<FormFieldContext>)(context => field =>
            {
                field.OpenElement(87, "input");
                field.AddAttribute(88, "type", "checkbox");
                field.AddAttribute(89, "class", "toggle-switch");
                // This toggle is driven directly rather than through a binder: checked means
                // Implemented and unchecked means Open, so the two enum values map to the two
                // checkbox states.
                field.AddAttribute(90, "checked", itemFormStatus == RoadmapStatus.Implemented);
                // Casts the event value to bool, which depends on the checkbox sending a boolean
                // Value.
                field.AddAttribute(91, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
                {
                    itemFormStatus = (bool)e.Value! ? RoadmapStatus.Implemented : RoadmapStatus.Open;
                }));
                field.AddMultipleAttributes(92, context.Attributes);
                field.CloseElement();
            }));
            form.CloseComponent();
            form.CloseElement();
            form.AddMarkupContent(94, "\n");

            form.OpenComponent<FormField>(95);
            form.AddComponentParameter(96, "Label", "Description");
            form.AddAttribute(97, "ChildContent", (RenderFragment<FormFieldContext>)(context => field =>
            {
                field.OpenElement(98, "textarea");
                field.AddAttribute(99, "class", "input");
                field.AddAttribute(100, "rows", "3");
                field.AddMultipleAttributes(101, context.Attributes);
                field.AddAttribute(102, "value", BindConverter.FormatValue(itemFormDescription));
                field.AddAttribute(103, "onchange", EventCallback.Factory.CreateBinder(this, (string? value) => itemFormDescription = value!, itemFormDescription));
                field.SetUpdatesAttributeName("value");
                field.CloseElement();
            }));
            form.CloseComponent();
            form.AddMarkupContent(105, "\n");
            // The preview heading reuses the runways-title class for its styling.
            form.AddMarkupContent(106, "<h3 class=\"panel-title runways-title\">Preview</h3>\n");

            form.OpenComponent<RoadmapItemCard>(107);
            // The card renders a throwaway entry built from the current form values, so it shows
            // how the entry would look once published.
            form.AddComponentParameter(108, "Item", PreviewItem(section.Kind));
            form.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Builds the reports section: a title and body filter, the Kind facet, the report form when it
    /// is open, then the rows or the matching loading or empty state.
    /// </summary>
    private void RenderReports(RenderTreeBuilder builder)
    {
        builder.OpenElement(151, "section");
        builder.AddAttribute(152, "aria-labelledby", "feedback-reports-heading");
        builder.AddMarkupContent(154, "<h2 class=\"panel-title\" id=\"feedback-reports-heading\">New reports</h2>\n");
        builder.AddMarkupContent(155, "<p class=\"field-hint\">Raw submissions from the Home page. \"Promote\" pre-fills a new feature or known bug above from one, ready to review and save.</p>\n");

        builder.OpenElement(156, "div");
        builder.AddAttribute(157, "class", "toolbar");
        builder.OpenElement(159, "div");
        builder.AddAttribute(160, "class", "toolbar-filters");
        builder.OpenElement(162, "input");
        builder.AddAttribute(163, "class", "filter-input");
        builder.AddAttribute(164, "placeholder", "Filter by title or body…");
        builder.AddAttribute(165, "aria-label", "Filter reports by title or body");
        builder.AddAttribute(166, "value", BindConverter.FormatValue(reportFilterText));
        builder.AddAttribute(167, "oninput", EventCallback.Factory.CreateBinder(this, (string? value) => reportFilterText = value!, reportFilterText));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.AddMarkupContent(169, "\n");
        builder.OpenComponent<FilterPopout>(170);
        builder.AddComponentParameter(171, "Groups", reportFilterGroups);
        builder.AddComponentParameter(172, "OnChanged", EventCallback.Factory.Create(this, StateHasChanged));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        // Both conditions must hold. Promote clears showReportForm but leaves editingReportId set,
        // which hides the form without forgetting which report it held.
        if (showReportForm && editingReportId is not null)
        {
            RenderReportForm(builder);
        }

        // Reports can still be null after the curated lists arrive, because LoadAsync renders
        // between its two awaits.
        if (reports is null)
        {
            builder.OpenComponent<LoadingSpinner>(218);
            builder.AddComponentParameter(219, "Label", "Loading reports…");
            builder.CloseComponent();
        }
        else if (reports.Count == 0)
        {
            builder.OpenComponent<EmptyState>(220);
            builder.AddComponentParameter(221, "Title", "No reports yet");
            builder.AddComponentParameter(222, "Body", "Reports that users send from the Home page appear here.");
            builder.AddComponentParameter(223, "HelpSlug", "admin-feedback");
            builder.CloseComponent();
        }
        else if (FilteredReports.Count == 0)
        {
            // Reached when reports exist but the text filter or the Kind facet hides all of them.
            builder.OpenComponent<EmptyState>(224);
            builder.AddComponentParameter(225, "Title", $"No reports match \"{reportFilterText}\"");
            builder.AddComponentParameter(226, "Body", "Clear the filter or loosen the facets.");
            builder.CloseComponent();
        }
        else
        {
            builder.OpenElement(227, "div");
            builder.AddAttribute(228, "class", "row-list");
            // FilteredReports is a property that rebuilds its list on each read, so this loop and
            // the count check above each filter the reports again.
            foreach (FeedbackReportDto r in FilteredReports)
            {
                builder.OpenElement(230, "div");
                builder.AddAttribute(231, "class", "list-row list-row-no-id");
                builder.OpenElement(233, "div");
                builder.OpenElement(235, "div");
                builder.AddAttribute(236, "class", "list-row-title");
                builder.AddContent(238, r.Title);
                builder.CloseElement();
                builder.AddMarkupContent(239, "\n");
                builder.OpenElement(240, "div");
                builder.AddAttribute(241, "class", "list-row-sub");
                // Shows the submitter, with "Anonymous" when no name is present, and the creation
                // date in the browser's local time, for example "3 Feb 2025".
                builder.AddContent(243, ListRowText.Join(
                    r.SubmittedByDisplayName ?? "Anonymous",
                    r.CreatedAt.ToLocalTime().ToString("d MMM yyyy")));
                builder.CloseElement();
                // User reports get an extra line naming who was reported, the session if there is
                // one, and the reporter.
                if (r.Kind == FeedbackKind.UserReport)
                {
                    builder.OpenElement(244, "div");
                    builder.AddAttribute(245, "class", "list-row-sub");
                    builder.AddAttribute(246, "data-testid", "user-report-details");
                    // The session part is null when there is no session id. ListRowText.Join is
                    // given null for that slot.
                    builder.AddContent(248, ListRowText.Join(
                        "Reported: " + ReportedName(r),
                        r.SessionId is { } sessionId ? $"Session {sessionId}" : null,
                        r.SubmittedByDisplayName is { } reporter ? "Reporter: " + reporter : "Reporter unknown"));
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.AddMarkupContent(249, "\n");
                builder.OpenElement(250, "div");
                builder.AddAttribute(251, "class", "list-row-meta");
                builder.OpenComponent<StatusChip>(253);
                builder.AddComponentParameter(254, "Kind", KindChip(r.Kind));
                builder.AddAttribute(255, "ChildContent", (RenderFragment)(chip => chip.AddContent(256, KindLabel(r.Kind))));
                builder.CloseComponent();
                builder.CloseElement();
                builder.AddMarkupContent(257, "\n");
                builder.OpenComponent<ListRowActions>(258);
                builder.AddComponentParameter(259, "CanEdit", true);
                builder.AddComponentParameter(260, "CanDelete", (bool?)true);
                builder.AddComponentParameter(261, "OnEdit", EventCallback.Factory.Create(this, () => StartEditReport(r)));
                builder.AddComponentParameter(262, "OnDelete", EventCallback.Factory.Create(this, () => RequestDeleteReport(r)));
                builder.AddAttribute(263, "Extra", (RenderFragment)(extra =>
                {
                    // Promote is offered only for kinds other than UserReport, since the curated
                    // lists hold only features and bugs.
                    if (r.Kind != FeedbackKind.UserReport)
                    {
                        extra.OpenElement(264, "button");
                        extra.AddAttribute(265, "class", "btn btn-sm");
                        extra.AddAttribute(266, "title", $"Pre-fill a {(r.Kind == FeedbackKind.Feature ? "new feature" : "known bug")} from this report");
                        extra.AddAttribute(267, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Promote(r)));
                        extra.AddContent(269, "Promote");
                        extra.CloseElement();
                    }
                }));
                builder.CloseComponent();
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Renders the report edit card. It only edits existing reports, so the title is always "Edit
    /// report" and saving goes through UpdateFeedbackReportAsync.
    /// </summary>
    private void RenderReportForm(RenderTreeBuilder builder)
    {
        builder.OpenComponent<AdminFormCard>(173);
        builder.AddComponentParameter(174, "Title", "Edit report");
        builder.AddComponentParameter(175, "Error", reportSaveError);
        builder.AddComponentParameter(176, "Saving", reportSaving);
        builder.AddComponentParameter(177, "OnSave", EventCallback.Factory.Create(this, SaveReportAsync));
        builder.AddComponentParameter(178, "OnCancel", EventCallback.Factory.Create(this, CloseReportForm));
        builder.AddAttribute(179, "ChildContent", (RenderFragment)(form =>
        {
            form.OpenElement(180, "div");
            form.AddAttribute(181, "class", "field-row");

            form.OpenComponent<FormField>(183);
            form.AddComponentParameter(184, "Label", "Kind");
            form.AddAttribute(185, "ChildContent", (RenderFragment<FormFieldContext>)(context => field =>
            {
                field.OpenElement(186, "select");
                field.AddAttribute(187, "class", "input");
                field.AddMultipleAttributes(188, context.Attributes);
                field.AddAttribute(189, "value", BindConverter.FormatValue(reportFormKind));
                // Binds the select straight to the enum. Each option's value is the enum value,
                // and its text comes from KindLabel.
                field.AddAttribute(190, "onchange", EventCallback.Factory.CreateBinder<FeedbackKind>(this, value => reportFormKind = value, reportFormKind));
                field.SetUpdatesAttributeName("value");
                // Lists every FeedbackKind, including UserReport, so an admin can move a report
                // into or out of any kind.
                foreach (FeedbackKind kind in Enum.GetValues<FeedbackKind>())
                {
                    field.OpenElement(192, "option");
                    field.AddAttribute(193, "value", kind);
                    field.AddContent(195, KindLabel(kind));
                    field.CloseElement();
                }
                field.CloseElement();
            }));
            form.CloseComponent();
            form.AddMarkupContent(196, "\n");

            form.OpenComponent<FormField>(197);
            form.AddComponentParameter(198, "Label", "Title");
            form.AddComponentParameter(199, "Required", true);
            form.AddAttribute(200, "ChildContent", (RenderFragment<FormFieldContext>)(context => field =>
            {
                field.OpenElement(201, "input");
                field.AddAttribute(202, "class", "input");
                field.AddMultipleAttributes(203, context.Attributes);
                field.AddAttribute(204, "value", BindConverter.FormatValue(reportFormTitle));
                field.AddAttribute(205, "onchange", EventCallback.Factory.CreateBinder(this, (string? value) => reportFormTitle = value!, reportFormTitle));
                field.SetUpdatesAttributeName("value");
                field.CloseElement();
            }));
            form.CloseComponent();
            form.CloseElement();
            form.AddMarkupContent(207, "\n");

            form.OpenComponent<FormField>(208);
            form.AddComponentParameter(209, "Label", "Body");
            form.AddAttribute(210, "ChildContent", (RenderFragment<FormFieldContext>)(context => field =>
            {
                field.OpenElement(211, "textarea");
                field.AddAttribute(212, "class", "input");
                field.AddAttribute(213, "rows", "4");
                field.AddMultipleAttributes(214, context.Attributes);
                field.AddAttribute(215, "value", BindConverter.FormatValue(reportFormBody));
                field.AddAttribute(216, "onchange", EventCallback.Factory.CreateBinder(this, (string? value) => reportFormBody = value!, reportFormBody));
                field.SetUpdatesAttributeName("value");
                field.CloseElement();
            }));
            form.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Both dialogs can render in the same pass if both pending fields are set, each with its own
    /// sequence numbers.
    /// </summary>
    private void RenderDeleteDialogs(RenderTreeBuilder builder)
    {
        if (pendingDeleteItem is { } item)
        {
            builder.OpenComponent<DeleteConfirmDialog>(270);
            // For example, a bug titled "Crash" reads "known bug Crash". Any other kind is called
            // "feature".
            builder.AddComponentParameter(271, "ObjectName", (item.Kind == FeedbackKind.Bug ? "known bug" : "feature") + " " + item.Title);
            builder.AddComponentParameter(272, "Message", item.IsPublished
                ? "It is on the public list, so users stop seeing it immediately. This cannot be undone."
                : "This cannot be undone.");
            builder.AddComponentParameter(273, "OnConfirm", EventCallback.Factory.Create(this, ConfirmDeleteItemAsync));
            // Cancel only clears the pending entry, which closes the dialog without touching the
            // server.
            builder.AddComponentParameter(274, "OnCancel", EventCallback.Factory.Create(this, () => { pendingDeleteItem = null; }));
            builder.CloseComponent();
        }

        if (pendingDeleteReport is { } report)
        {
            builder.OpenComponent<DeleteConfirmDialog>(275);
            // Uses the lower-cased enum name, for example "userreport report Spam", rather than
            // KindLabel.
            builder.AddComponentParameter(276, "ObjectName", report.Kind.ToString().ToLowerInvariant() + " report " + report.Title);
            builder.AddComponentParameter(277, "Message", "The submission is removed for good. This cannot be undone.");
            builder.AddComponentParameter(278, "OnConfirm", EventCallback.Factory.Create(this, ConfirmDeleteReportAsync));
            builder.AddComponentParameter(279, "OnCancel", EventCallback.Factory.Create(this, () => { pendingDeleteReport = null; }));
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// UserReport gets a spaced label, "User report". Every other kind shows its enum name, such as
    /// "Feature" or "Bug".
    /// </summary>
    private static string KindLabel(FeedbackKind kind) =>
        kind == FeedbackKind.UserReport ? "User report" : kind.ToString();

    /// <summary>
    /// Maps Bug to "danger" and UserReport to "warning". Feature, and any other value, falls back
    /// to "info".
    /// </summary>
    private static string KindChip(FeedbackKind kind) => kind switch
    {
        FeedbackKind.Bug => "danger",
        FeedbackKind.UserReport => "warning",
        _ => "info",
    };

    /// <summary>
    /// Prefers the reported user's display name. With no name and no user id it reads "deleted
    /// account"; with an id but no name it reads "unknown".
    /// </summary>
    private static string ReportedName(FeedbackReportDto r) =>
        r.ReportedUserDisplayName ?? (r.ReportedUserId is null ? "deleted account" : "unknown");

    /// <summary>
    /// Treats a null list as empty, so callers can run before loading finishes and get an empty
    /// list rather than an exception.
    /// </summary>
    private List<RoadmapItemDto> ItemsOf(FeedbackKind kind) =>
        (roadmapItems ?? []).Where(i => i.Kind == kind).ToList();

    /// <summary>
    /// Applies a case-insensitive title substring match, and then the Published facet. For example,
    /// FilterText "map" with Selected {"Yes"} keeps only published entries whose title contains
    /// "Map" or "map". Whitespace-only filter text matches everything.
    /// </summary>
    private List<RoadmapItemDto> FilteredItems(Section section) =>
        ItemsOf(section.Kind)
            .Where(i => string.IsNullOrWhiteSpace(section.FilterText)
                || i.Title.Contains(section.FilterText, StringComparison.OrdinalIgnoreCase))
            .Where(i => section.FilterGroups.Count == 0
                || section.FilterGroups[0].Selected.Count == 0
                || section.FilterGroups[0].Selected.Contains(i.IsPublished ? "Yes" : "No"))
            .ToList();

    /// <summary>
    /// Rebuilds each section's Published facet with two options. The facet values "Yes" and "No"
    /// must stay equal to the strings FilteredItems compares against.
    /// </summary>
    private void BuildItemFilterGroups()
    {
        foreach (var section in sections)
        {
            List<FilterPopout.Group> fresh =
            [
                new()
                {
                    Label = "Published",
                    Options = [("Yes", "Yes"), ("No", "No")],
                },
            ];
            // Carries over selections from the previous group list into the fresh one before it is
            // swapped in.
            FilterPopout.PreserveSelections(fresh, section.FilterGroups);
            section.FilterGroups = fresh;
        }
    }

    /// <summary>
    /// Keeps reports whose title or body contains the filter, ignoring case, and then applies the
    /// Kind facet by enum name. Empty or whitespace-only text and an empty selection let everything
    /// through.
    /// </summary>
    private List<FeedbackReportDto> FilteredReports =>
        (reports ?? [])
            .Where(r => string.IsNullOrWhiteSpace(reportFilterText)
                || r.Title.Contains(reportFilterText, StringComparison.OrdinalIgnoreCase)
                || r.Body.Contains(reportFilterText, StringComparison.OrdinalIgnoreCase))
            .Where(r => reportFilterGroups.Count == 0
                || reportFilterGroups[0].Selected.Count == 0
                || reportFilterGroups[0].Selected.Contains(r.Kind.ToString()))
            .ToList();

    /// <summary>
    /// Rebuilds the Kind facet with one option per FeedbackKind. Each option tuple starts with the
    /// enum name, which is the string FilteredReports looks for in Selected.
    /// </summary>
    private void BuildReportFilterGroups()
    {
        List<FilterPopout.Group> fresh =
        [
            new()
            {
                // Only the first group is read by FilteredReports, so any group added after it
                // would show in the popout without affecting the list.
                Label = "Kind",
                Options = Enum.GetValues<FeedbackKind>().Select(k => (k.ToString(), KindLabel(k))).ToList(),
            },
        ];
        FilterPopout.PreserveSelections(fresh, reportFilterGroups);
        reportFilterGroups = fresh;
    }

    /// <summary>
    /// Reruns after every successful save or delete, which refreshes both lists and their filter
    /// groups.
    /// </summary>
    protected override Task LoadAsync() => TryLoadAsync(async () =>
    {
        // Both requests start before either is awaited, so the roadmap and the reports are fetched
        // at the same time.
        Task<List<RoadmapItemDto>?> roadmapTask = AdminClient.GetRoadmapAsync();
        Task<List<FeedbackReportDto>?> reportsTask = AdminClient.GetFeedbackReportsAsync();
        roadmapItems = await roadmapTask;
        // Facets are rebuilt right after the roadmap arrives, so the curated sections can filter
        // before the reports finish loading.
        BuildItemFilterGroups();
        // Renders the curated lists now. The reports section keeps its spinner until the second
        // await completes.
        StateHasChanged();
        reports = await reportsTask;
        BuildReportFilterGroups();
    });

    /// <summary>
    /// Returns false unless both lists were found, so a partial restore falls back to loading.
    /// </summary>
    protected override bool TryRestoreState()
    {
        // Both keys must match the ones PersistState writes.
        if (!TryTake<List<RoadmapItemDto>>("roadmapItems", out var items) ||
            !TryTake<List<FeedbackReportDto>>("reports", out var reps))
        {
            return false;
        }

        // Either restored list can still be null if null was persisted, and the render treats that
        // as loading.
        roadmapItems = items;
        reports = reps;
        // Live filter state does not survive the restore, so rebuild it blank.
        BuildItemFilterGroups();
        BuildReportFilterGroups();
        return true;
    }

    /// <summary>
    /// Saves both lists under the keys TryRestoreState reads back.
    /// </summary>
    protected override void PersistState()
    {
        Persist("roadmapItems", roadmapItems);
        Persist("reports", reports);
    }

    /// <summary>An unpersisted entry of <paramref name="kind"/> showing the form's live values.</summary>
    private RoadmapItemDto PreviewItem(FeedbackKind kind) => new(
        Guid.Empty,
        kind,
        itemFormTitle,
        itemFormDescription,
        itemFormIsPublished,
        itemFormStatus,
        Time.GetUtcNow());

    /// <summary>
    /// Resets every form field to create defaults, as a published and open entry, before formKind
    /// shows the form in the chosen section.
    /// </summary>
    private void StartCreate(FeedbackKind kind)
    {
        editingItemId = null;
        itemFormTitle = "";
        itemFormDescription = "";
        itemFormIsPublished = true;
        itemFormStatus = RoadmapStatus.Open;
        itemSaveError = null;
        formKind = kind;
    }

    /// <summary>
    /// Copies the entry into the form. formKind comes from the entry's own Kind, so the form opens
    /// in that entry's section.
    /// </summary>
    private void StartEdit(RoadmapItemDto i)
    {
        editingItemId = i.Id;
        itemFormTitle = i.Title;
        itemFormDescription = i.Description;
        itemFormIsPublished = i.IsPublished;
        itemFormStatus = i.Status;
        itemSaveError = null;
        // Assigned last, after every form field has been filled.
        formKind = i.Kind;
    }

    /// <summary>
    /// Hides the form but leaves the typed values and editingItemId in place. The next StartCreate,
    /// StartEdit or Promote overwrites them.
    /// </summary>
    private void CloseItemForm()
    {
        formKind = null;
        itemSaveError = null;
    }

    /// <summary>
    /// Pre-fills the curated form from a raw report. Title and body carry over; nothing is
    /// saved until the admin reviews the entry and saves it.
    /// </summary>
    private void Promote(FeedbackReportDto r)
    {
        // Hides any open report form, so only the curated form is in view after promoting.
        showReportForm = false;
        editingItemId = null;
        itemFormTitle = r.Title;
        itemFormDescription = r.Body;
        itemFormIsPublished = true;
        itemFormStatus = RoadmapStatus.Open;
        itemSaveError = null;
        // A report's Kind becomes the form kind. Only Feature and Bug reports show the Promote
        // button, so the form opens in the matching section.
        formKind = r.Kind;
        Toasts.Info($"Pre-filled a new {(r.Kind == FeedbackKind.Bug ? "known bug" : "feature")} above. Review it and save.");
    }

    /// <summary>
    /// Creates or updates the entry in the form. On success it closes the form and reloads; on
    /// failure it keeps the form open with an error and the values the admin typed.
    /// </summary>
    private async Task SaveItemAsync()
    {
        // With no open form there is no kind to save, so the call does nothing.
        if (formKind is not { } kind)
        {
            return;
        }

        itemSaveError = null;
        itemSaving = true;
        try
        {
            UpsertRoadmapItemRequest request = new(
                kind,
                itemFormTitle,
                itemFormDescription,
                itemFormIsPublished,
                itemFormStatus);

            // A set editingItemId means update that entry, and null means create a new one.
            // Promoted entries always create, because Promote clears the id.
            HttpResponseMessage response = editingItemId is { } id
                ? await AdminClient.UpdateRoadmapItemAsync(id, request)
                : await AdminClient.CreateRoadmapItemAsync(request);

            // A non-success status is not thrown. It is read into itemSaveError so the card shows
            // the server's message.
            if (response.IsSuccessStatusCode)
            {
                formKind = null;
                // editingItemId is not reset on success, so it still tells a create ("Added to the
                // public list.") from an edit ("Saved.") here.
                Toasts.Success(editingItemId is null ? "Added to the public list." : "Saved.");
                await LoadAsync();
            }
            else
            {
                // The message comes from the response body via ApiProblem, and the form stays
                // open.
                itemSaveError = await ApiProblem.ReadMessageAsync(response);
            }
        }
        catch (HttpRequestException)
        {
            // Only HttpRequestException is caught here. Other exceptions pass through after the
            // finally block runs.
            itemSaveError = "Could not reach the server. Your changes are still here; try again.";
        }
        finally
        {
            // Runs on every exit path, so the card's saving state always clears.
            itemSaving = false;
        }
    }

    /// <summary>
    /// Only records the entry. Nothing is deleted until the dialog is confirmed.
    /// </summary>
    private void RequestDeleteItem(RoadmapItemDto i) => pendingDeleteItem = i;

    /// <summary>
    /// Deletes the pending entry after confirmation and reloads when the action returns true.
    /// </summary>
    private async Task ConfirmDeleteItemAsync()
    {
        if (pendingDeleteItem is not { } item)
        {
            return;
        }

        // Cleared before the request, so the dialog closes at once. The local copy still supplies
        // the id and the toast title.
        pendingDeleteItem = null;
        // RunActionAsync returns a bool, and LoadAsync runs only when that bool is true.
        if (await RunActionAsync(
            () => AdminClient.DeleteRoadmapItemAsync(item.Id),
            $"Deleted {item.Title}."))
        {
            await LoadAsync();
        }
    }

    /// <summary>
    /// Loads the report into the report form. Kind, title and body are all editable before saving.
    /// </summary>
    private void StartEditReport(FeedbackReportDto r)
    {
        editingReportId = r.Id;
        reportFormKind = r.Kind;
        reportFormTitle = r.Title;
        reportFormBody = r.Body;
        reportSaveError = null;
        // Set last, after editingReportId, because the render requires both before it shows the
        // form.
        showReportForm = true;
    }

    /// <summary>
    /// Hides the report form but keeps editingReportId and the typed values.
    /// </summary>
    private void CloseReportForm()
    {
        showReportForm = false;
        reportSaveError = null;
    }

    /// <summary>
    /// Sends the edited kind, title and body for the report being edited. Error handling matches
    /// SaveItemAsync: status failures become reportSaveError, and network failures keep the typed
    /// values.
    /// </summary>
    private async Task SaveReportAsync()
    {
        // Nothing is saved unless a report was opened for editing.
        if (editingReportId is not { } id)
        {
            return;
        }

        reportSaveError = null;
        reportSaving = true;
        try
        {
            // Always an update, since reports on this page are only edited and never created.
            HttpResponseMessage response = await AdminClient.UpdateFeedbackReportAsync(
                id,
                new UpdateFeedbackReportRequest(reportFormKind, reportFormTitle, reportFormBody));

            if (response.IsSuccessStatusCode)
            {
                showReportForm = false;
                Toasts.Success("Report saved.");
                // The reload also rebuilds the Kind facet, so a reclassified report moves to its
                // new facet value.
                await LoadAsync();
            }
            else
            {
                reportSaveError = await ApiProblem.ReadMessageAsync(response);
            }
        }
        catch (HttpRequestException)
        {
            reportSaveError = "Could not reach the server. Your changes are still here; try again.";
        }
        finally
        {
            reportSaving = false;
        }
    }

    /// <summary>
    /// Opens the report delete dialog for this row.
    /// </summary>
    private void RequestDeleteReport(FeedbackReportDto r) => pendingDeleteReport = r;

    /// <summary>
    /// Deletes the pending report after confirmation and reloads when the action returns true.
    /// </summary>
    private async Task ConfirmDeleteReportAsync()
    {
        if (pendingDeleteReport is not { } report)
        {
            return;
        }

        // Cleared before the call, so the dialog closes even while the request is still pending.
        pendingDeleteReport = null;
        if (await RunActionAsync(
            () => AdminClient.DeleteFeedbackReportAsync(report.Id),
            $"Deleted report {report.Title}."))
        {
            await LoadAsync();
        }
    }
}
