/*
 * Renders the organization page where admins list, filter, create, edit and delete curricula, each
 * one an ordered list of assignment ids, and see which classes use each one. OnInitializedAsync
 * first tries to restore the admin flag and three lists from state persisted by an earlier render
 * pass. Failing that, it asks the account API whether the user may manage organization content
 * and, if so, loads curricula, assignments and classes together through LoadAsync. The URL drives
 * the view: a GUID segment selects a curriculum through Selected, and the /new path opens a blank
 * form through SyncWithUrl, which runs on parameter changes and on every location change. Editing
 * opens the same form in place, and SaveAsync and ConfirmDeleteAsync send the curriculum's Version
 * with updates and deletes, then reload all three lists.
 */
using AtcTrainer.Contracts.Assignments;
using AtcTrainer.Contracts.Classes;
using AtcTrainer.Contracts.Curricula;
using AtcTrainer.Contracts.Enums;
using AtcTrainer.Contracts.Me;
using AtcTrainer.Web.Client.Services;
using AtcTrainer.Web.Client.Services.Api;
using AtcTrainer.Web.Client.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace AtcTrainer.Web.Client.Pages.Organization;

/// <summary>
/// The guid constraint keeps "new" from ever binding to SelectedId, so on /new SelectedId is null
/// and IsCreateUrl alone decides that the form shows. The render mode attribute is the nested class
/// at the bottom, and IDisposable exists so the LocationChanged handler can be removed.
/// </summary>
[Authorize]
[Route("/organization/curricula")]
[Route("/organization/curricula/{SelectedId:guid}")]
[Route("/organization/curricula/new")]
[Curricula.InteractiveWebAssemblyRenderMode]
public class Curricula : ComponentBase, IDisposable
{
    /// <summary>
    /// Carries loaded data from the first render pass to the interactive one; keys are the field
    /// names via nameof and must match between PersistLoadedState and TryRestoreFromPersistedState.
    /// </summary>
    [Inject] private PersistentComponentState ApplicationState { get; set; } = default!;
    [Inject] private IToastService Toasts { get; set; } = default!;

    /// <summary>
    /// Bound from the GUID route segment; null on the list and /new routes, and Selected resolves
    /// it against the loaded list.
    /// </summary>
    [Parameter] public Guid? SelectedId { get; set; }

    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private IOrganizationApi OrgClient { get; set; } = default!;
    [Inject] private IAccountApi AccountClient { get; set; } = default!;

    /// <summary>
    /// Gates both loading and rendering of the page body; it stays false when GetMeAsync returns
    /// null or throws.
    /// </summary>
    private bool isOrgAdmin;
    /// <summary>
    /// Null means not loaded yet: null curricula shows the list skeleton, null assignments keeps
    /// the header button disabled, and null classes shows a skeleton in the detail view.
    /// </summary>
    private List<CurriculumDto>? curricula;
    private List<AssignmentDto>? assignments;
    private List<AtcClassDto>? classes;
    private bool showForm;
    /// <summary>
    /// Null means the form creates a new curriculum; otherwise SaveAsync updates this id.
    /// </summary>
    private Guid? editingId;
    /// <summary>
    /// The Version read from the curriculum when editing began, passed unchanged to
    /// UpdateCurriculumAsync.
    /// </summary>
    private string? editingVersion;
    private CurriculumFormModel form = new();
    private string filterText = "";
    /// <summary>
    /// Shown above the list; failed deletes also write here, because the delete dialog has no error
    /// area of its own.
    /// </summary>
    private string? loadError;
    /// <summary>
    /// Shown inside the form only, and cleared at the start of every save attempt.
    /// </summary>
    private string? saveError;
    private PersistingComponentStateSubscription persistingSubscription;
    /// <summary>
    /// While non-null, the delete confirmation dialog is rendered for this curriculum.
    /// </summary>
    private CurriculumDto? pendingDelete;

    /// <summary>
    /// Builds the tree by hand with literal sequence numbers, which Blazor's diffing matches across
    /// renders; each number must stay fixed to its position. The helper methods share the
    /// numbering: 33–71 list, 73–142 form, 143–196 selected detail, 197–199 placeholder, 200–204
    /// dialog.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Curricula — My Organization")));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\n\n");

        builder.OpenComponent<PageHeader>(4);
        builder.AddComponentParameter(5, "Title", "Curricula");
        builder.AddComponentParameter(6, "Subtitle", "A curriculum is an ordered bundle of assignments. Attach one to a class and its students see these assignments, in this order, while the class is Active.");
        builder.AddComponentParameter(7, "TutorialId", "organization-curricula-heading");
        builder.AddComponentParameter(8, "HelpSlug", "organization");
        builder.AddComponentParameter(9, "Crumbs", NavSections.Organization.Crumbs("Curricula", Array.Empty<Crumb>()));
        builder.AddAttribute(10, "ChildContent", (RenderFragment)(actions =>
        {
            // The header button is disabled both while assignments are still loading and when
            // there are none, since a curriculum is built from assignments.
            if (isOrgAdmin)
            {
                actions.OpenElement(11, "button");
                actions.AddAttribute(12, "class", "btn btn-primary");
                actions.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, StartCreate));
                actions.AddAttribute(14, "disabled", assignments is null || assignments.Count == 0);
                actions.AddContent(15, "New curriculum");
                actions.CloseElement();
            }
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(16, "\n");

        builder.OpenComponent<OrganizationModeNotice>(17);
        builder.CloseComponent();

        // Non-admins get only this notice; OnInitializedAsync never loads any lists for them.
        if (!isOrgAdmin)
        {
            builder.OpenComponent<EmptyState>(18);
            builder.AddComponentParameter(19, "Title", "Organization admin access required.");
            builder.AddComponentParameter(20, "Body", "Only organization administrators can manage this page.");
            builder.AddComponentParameter(21, "HelpSlug", "organization");
            builder.CloseComponent();
        }
        else
        {
            // The error is shown next to the list rather than instead of it, so after a failed
            // reload the previous data stays visible.
            if (loadError is not null)
            {
                builder.OpenElement(22, "div");
                builder.AddAttribute(23, "class", "alert alert-error");
                builder.AddAttribute(24, "role", "alert");
                builder.AddContent(25, loadError);
                builder.CloseElement();
            }

            // If GetCurriculaAsync throws, curricula stays null and the skeleton remains under the
            // error alert.
            if (curricula is null)
            {
                builder.OpenComponent<ListSkeleton>(26);
                builder.AddComponentParameter(27, "Rows", 4);
                builder.AddComponentParameter(28, "Label", "Loading curricula…");
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<MasterDetail>(29);
                // A GUID that matches no loaded curriculum makes Selected null, so HasSelection is
                // false unless the form is open.
                builder.AddComponentParameter(30, "HasSelection", showForm || Selected is not null);
                builder.AddComponentParameter(31, "OnBack", EventCallback.Factory.Create(this, BackToList));
                builder.AddAttribute(32, "List", (RenderFragment)RenderCurriculumList);
                // Uses 72 because RenderCurriculumList occupies 33–71.
                builder.AddAttribute(72, "Detail", (RenderFragment)RenderDetail);
                builder.CloseComponent();
            }
        }

        // The dialog sits outside the admin branch, but pendingDelete is only set by the Delete
        // button in the detail view.
        if (pendingDelete is not null)
        {
            builder.OpenComponent<DeleteConfirmDialog>(200);
            builder.AddComponentParameter(201, "Message", "Delete curriculum " + pendingDelete.Name + "? This cannot be undone.");
            builder.AddComponentParameter(202, "ObjectName", "curriculum " + pendingDelete.Name);
            builder.AddComponentParameter(203, "OnConfirm", EventCallback.Factory.Create(this, ConfirmDeleteAsync));
            // Cancelling only clears pendingDelete; the next render drops the dialog and nothing
            // is sent.
            builder.AddComponentParameter(204, "OnCancel", EventCallback.Factory.Create(this, () => { pendingDelete = null; }));
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// Renders the filter box, then at most one empty-state message, then the rows. The
    /// missing-assignments message is checked first, so it hides the no-curricula message. The
    /// null-forgiving use of curricula holds because BuildRenderTree only renders this list once
    /// curricula is loaded.
    /// </summary>
    private void RenderCurriculumList(RenderTreeBuilder builder)
    {
        builder.OpenElement(33, "div");
        builder.AddAttribute(34, "class", "toolbar");
        builder.OpenElement(35, "div");
        builder.AddAttribute(36, "class", "toolbar-filters");
        builder.OpenElement(37, "input");
        builder.AddAttribute(38, "class", "filter-input");
        builder.AddAttribute(39, "placeholder", "Filter by name…");
        builder.AddAttribute(40, "value", BindConverter.FormatValue(filterText));
        // Updates filterText on every keystroke, so FilteredCurricula is recomputed on the next
        // render without any explicit call.
        builder.AddAttribute(41, "oninput", EventCallback.Factory.CreateBinder(this, value => filterText = value, filterText));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // When assignments is still null this check fails, and the no-curricula and no-match
        // checks decide instead.
        if (assignments is not null && assignments.Count == 0)
        {
            builder.OpenComponent<EmptyState>(42);
            builder.AddComponentParameter(43, "Title", "Build an assignment first");
            builder.AddComponentParameter(44, "Body", "A curriculum is made of assignments, so you need at least one before you can create a curriculum.");
            builder.AddAttribute(45, "ChildContent", (RenderFragment)(content =>
                content.AddMarkupContent(46, "<a class=\"btn btn-primary\" href=\"/organization/assignments\">Go to Assignments</a>")));
            builder.CloseComponent();
        }
        else if (curricula!.Count == 0)
        {
            builder.OpenComponent<EmptyState>(47);
            builder.AddComponentParameter(48, "Title", "No curricula yet");
            builder.AddComponentParameter(49, "Body", "Bundle your assignments into an ordered curriculum, then attach it to a class.");
            builder.AddAttribute(50, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(51, "button");
                content.AddAttribute(52, "class", "btn btn-primary");
                content.AddAttribute(53, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, StartCreate));
                content.AddContent(54, "New curriculum");
                content.CloseElement();
            }));
            builder.CloseComponent();
        }
        else if (FilteredCurricula.Count == 0)
        {
            builder.OpenComponent<EmptyState>(55);
            builder.AddComponentParameter(56, "Title", "No curricula match \"" + filterText + "\".");
            builder.AddComponentParameter(57, "Body", "Try a different name.");
            builder.CloseComponent();
        }

        // The row container is emitted even after an empty-state message; with no filtered items
        // it is just an empty div.
        builder.OpenElement(58, "div");
        builder.AddAttribute(59, "class", "row-list");
        // FilteredCurricula is a computed property, so each access with a non-blank filter builds
        // a new filtered list.
        foreach (var c in FilteredCurricula)
        {
            builder.OpenElement(60, "button");
            builder.AddAttribute(61, "type", "button");
            builder.AddAttribute(62, "class", "list-row " + (c.Id == Selected?.Id ? "is-selected" : ""));
            // Selecting only navigates; the new route value reaches SelectedId, and the highlight
            // follows from Selected on the next render.
            builder.AddAttribute(63, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Select(c)));
            builder.OpenElement(64, "div");
            builder.OpenElement(65, "div");
            builder.AddAttribute(66, "class", "list-row-title");
            builder.AddContent(67, c.Name);
            builder.CloseElement();
            builder.AddMarkupContent(68, "\n");
            builder.OpenElement(69, "div");
            builder.AddAttribute(70, "class", "list-row-sub");
            // A count of 1 reads "1 assignment" and 3 reads "3 assignments"; the description is
            // passed as it is, possibly null.
            builder.AddContent(71, ListRowText.Join(new[]
            {
                c.Assignments.Count == 1 ? "1 assignment" : $"{c.Assignments.Count} assignments",
                c.Description,
            }));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// The form takes priority over the selection, so while editing, a selected curriculum in the
    /// URL is hidden behind the form. The placeholder shows only when neither applies.
    /// </summary>
    private void RenderDetail(RenderTreeBuilder builder)
    {
        if (showForm)
        {
            RenderForm(builder);
            return;
        }

        var c = Selected;
        if (c is not null)
        {
            RenderSelected(builder, c);
            return;
        }

        builder.OpenComponent<EmptyState>(197);
        builder.AddComponentParameter(198, "Title", "Select a curriculum");
        builder.AddComponentParameter(199, "Body", "Pick a curriculum to see its assignments in order and which classes use it.");
        builder.CloseComponent();
    }

    /// <summary>
    /// Edits the mutable form model directly; nothing is sent until SaveAsync runs, and the order
    /// of Rows is the saved step order.
    /// </summary>
    private void RenderForm(RenderTreeBuilder builder)
    {
        builder.OpenElement(73, "div");
        builder.AddAttribute(74, "class", "card form-card");
        builder.OpenElement(75, "div");
        builder.AddAttribute(76, "class", "panel-title");
        builder.AddContent(77, editingId is null ? "New curriculum" : "Edit curriculum");
        builder.CloseElement();
        builder.AddMarkupContent(78, "\n");

        builder.OpenElement(79, "div");
        builder.AddAttribute(80, "class", "field-row");
        builder.OpenComponent<FormField>(81);
        builder.AddComponentParameter(82, "Label", "Name");
        builder.AddAttribute(83, "ChildContent", (RenderFragment<FormFieldContext>)(context => field =>
        {
            field.OpenElement(84, "input");
            field.AddAttribute(85, "class", "input");
            field.AddMultipleAttributes(86, context.Attributes);
            field.AddAttribute(87, "value", BindConverter.FormatValue(form.Name));
            field.AddAttribute(88, "onchange", EventCallback.Factory.CreateBinder(this, value => form.Name = value, form.Name));
            field.SetUpdatesAttributeName("value");
            field.CloseElement();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(89, "\n");
        builder.OpenComponent<FormField>(90);
        builder.AddComponentParameter(91, "Label", "Description");
        builder.AddAttribute(92, "ChildContent", (RenderFragment<FormFieldContext>)(context => field =>
        {
            field.OpenElement(93, "input");
            field.AddAttribute(94, "class", "input");
            field.AddAttribute(95, "placeholder", "optional");
            field.AddMultipleAttributes(96, context.Attributes);
            field.AddAttribute(97, "value", BindConverter.FormatValue(form.Description));
            field.AddAttribute(98, "onchange", EventCallback.Factory.CreateBinder(this, value => form.Description = value, form.Description));
            field.SetUpdatesAttributeName("value");
            field.CloseElement();
        }));
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(99, "\n\n");

        builder.AddMarkupContent(100, "<div class=\"panel-title runways-title\">Assignments (in order)</div>");
        // idx copies i for each pass; the lambdas below would otherwise all share the loop
        // variable and see its final value, form.Rows.Count.
        for (var i = 0; i < form.Rows.Count; i++)
        {
            var idx = i;
            builder.OpenElement(101, "div");
            builder.AddAttribute(102, "class", "runway-row field-row");
            builder.OpenComponent<FormField>(103);
            builder.AddComponentParameter(104, "Label", $"Step {idx + 1} — Assignment");
            builder.AddAttribute(105, "ChildContent", (RenderFragment<FormFieldContext>)(context => field =>
            {
                field.OpenElement(106, "select");
                // A row with no assignment renders an empty value, which matches the placeholder
                // option.
                field.AddAttribute(107, "value", form.Rows[idx].AssignmentId?.ToString() ?? "");
                // Choosing the placeholder again parses to null, so the row goes back to
                // unselected and blocks saving.
                field.AddAttribute(108, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => form.Rows[idx].AssignmentId = ParseGuid(e)));
                field.AddAttribute(109, "class", "input");
                field.AddMultipleAttributes(110, context.Attributes);
                field.OpenElement(111, "option");
                field.AddAttribute(112, "value");
                field.AddContent(113, "— select —");
                field.CloseElement();
                foreach (var assignment in assignments ?? new List<AssignmentDto>())
                {
                    field.OpenElement(114, "option");
                    field.AddAttribute(115, "value", assignment.Id);
                    field.AddContent(116, assignment.Name);
                    field.CloseElement();
                }
                field.CloseElement();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(117, "\n");
            builder.OpenComponent<RowActionButtons>(118);
            builder.AddComponentParameter(119, "ItemLabel", "assignment");
            // The three row actions change form.Rows in place using the index captured at render
            // time. Insert at idx puts a blank row above this one, idx + 1 puts it below, and
            // RemoveAt drops this row; the event callback then re-renders with new step numbers.
            builder.AddComponentParameter(120, "OnAddAbove", EventCallback.Factory.Create(this, () => form.Rows.Insert(idx, new AssignmentRow())));
            builder.AddComponentParameter(121, "OnAddBelow", EventCallback.Factory.Create(this, () => form.Rows.Insert(idx + 1, new AssignmentRow())));
            builder.AddComponentParameter(122, "OnDelete", EventCallback.Factory.Create(this, () => form.Rows.RemoveAt(idx)));
            builder.CloseComponent();
            builder.CloseElement();
        }

        // A new curriculum starts with no rows, so saving with zero rows sends an empty id list;
        // the validation in SaveAsync only rejects rows left blank.
        builder.OpenElement(123, "button");
        builder.AddAttribute(124, "type", "button");
        builder.AddAttribute(125, "class", "btn btn-sm");
        builder.AddAttribute(126, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => form.Rows.Add(new AssignmentRow())));
        builder.AddContent(127, "Add assignment");
        builder.CloseElement();

        if (saveError is not null)
        {
            builder.OpenElement(128, "div");
            builder.AddAttribute(129, "class", "alert alert-error form-alert");
            builder.AddAttribute(130, "role", "alert");
            builder.AddContent(131, saveError);
            builder.CloseElement();
        }

        builder.OpenElement(132, "div");
        builder.AddAttribute(133, "class", "form-actions");
        builder.OpenElement(134, "button");
        builder.AddAttribute(135, "class", "btn btn-primary");
        builder.AddAttribute(136, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAsync));
        builder.AddContent(137, "Save curriculum");
        builder.CloseElement();
        builder.AddMarkupContent(138, "\n");
        builder.OpenElement(139, "button");
        builder.AddAttribute(140, "class", "btn");
        builder.AddAttribute(141, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelForm));
        builder.AddContent(142, "Cancel");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Shows one curriculum's name, description, edit and delete buttons, its steps, and the
    /// classes that reference it.
    /// </summary>
    private void RenderSelected(RenderTreeBuilder builder, CurriculumDto c)
    {
        builder.OpenElement(143, "div");
        builder.AddAttribute(144, "class", "card");
        builder.OpenElement(145, "h2");
        builder.AddAttribute(146, "class", "detail-title");
        builder.AddContent(147, c.Name);
        builder.CloseElement();
        if (!string.IsNullOrWhiteSpace(c.Description))
        {
            builder.OpenElement(148, "p");
            builder.AddAttribute(149, "class", "detail-sub");
            builder.AddContent(150, c.Description);
            builder.CloseElement();
        }

        builder.OpenElement(151, "div");
        builder.AddAttribute(152, "class", "detail-actions");
        builder.OpenElement(153, "button");
        builder.AddAttribute(154, "class", "btn");
        // Opens the edit form in place; the URL is unchanged, so SelectedId still points at this
        // curriculum.
        builder.AddAttribute(155, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => StartEdit(c)));
        builder.AddContent(156, "Edit curriculum");
        builder.CloseElement();
        builder.AddMarkupContent(157, "\n");
        builder.OpenElement(158, "button");
        builder.AddAttribute(159, "class", "btn btn-danger");
        builder.AddAttribute(160, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RequestDelete(c)));
        builder.AddContent(161, "Delete");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(162, "\n\n");

        builder.OpenElement(163, "div");
        builder.AddAttribute(164, "class", "detail-section");
        builder.AddMarkupContent(165, "<div class=\"detail-section-title\">Assignments, in order</div>");
        if (c.Assignments.Count == 0)
        {
            builder.AddMarkupContent(166, "<p class=\"field-hint\">No assignments in this curriculum yet. Use Edit curriculum to add some.</p>");
        }
        else
        {
            builder.OpenElement(167, "ol");
            builder.AddAttribute(168, "class", "detail-list");
            // Steps are ordered by Sequence and labelled Sequence + 1, so sequence 0 shows as step
            // 1.
            foreach (var step in c.Assignments.OrderBy(x => x.Sequence))
            {
                builder.OpenElement(169, "li");
                builder.OpenElement(170, "span");
                builder.AddAttribute(171, "class", "detail-list-step");
                builder.AddContent(172, step.Sequence + 1);
                builder.CloseElement();
                builder.AddMarkupContent(173, "\n");
                builder.OpenElement(174, "span");
                builder.AddAttribute(175, "class", "detail-list-main");
                builder.AddContent(176, step.AssignmentName);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(177, "\n\n");

        builder.OpenElement(178, "div");
        builder.AddAttribute(179, "class", "detail-section");
        builder.AddMarkupContent(180, "<div class=\"detail-section-title\">Used by classes</div>");
        // Classes are awaited last in LoadAsync, so this skeleton can still be showing after the
        // curriculum details have appeared.
        if (classes is null)
        {
            builder.OpenComponent<ListSkeleton>(181);
            builder.AddComponentParameter(182, "Rows", 4);
            builder.AddComponentParameter(183, "Label", "Loading classes…");
            builder.CloseComponent();
        }
        else if (ClassesUsing(c).Count == 0)
        {
            builder.AddMarkupContent(184, "<p class=\"field-hint\">No class uses this curriculum yet. Attach it from a class's Edit form.</p>");
        }
        else
        {
            builder.OpenElement(185, "ul");
            builder.AddAttribute(186, "class", "detail-list");
            // ClassesUsing runs again here, filtering the class list a second time.
            foreach (var cl in ClassesUsing(c))
            {
                builder.OpenElement(187, "li");
                builder.OpenElement(188, "a");
                builder.AddAttribute(189, "class", "detail-list-main");
                builder.AddAttribute(190, "href", "/organization/classes/" + cl.Id);
                builder.AddContent(191, cl.Name);
                builder.CloseElement();
                builder.AddMarkupContent(192, "\n");
                builder.OpenComponent<StatusChip>(193);
                // The class state sets the chip colour through ClassStateKind, and the chip text
                // is the state itself.
                builder.AddComponentParameter(194, "Kind", ClassStateKind(cl.State));
                builder.AddAttribute(195, "ChildContent", (RenderFragment)(chip => chip.AddContent(196, cl.State)));
                builder.CloseComponent();
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Returns null when there is no GUID in the route, when curricula has not loaded, or when no
    /// loaded curriculum has that id.
    /// </summary>
    private CurriculumDto? Selected
    {
        get
        {
            if (SelectedId is not Guid id)
            {
                return null;
            }

            return curricula?.FirstOrDefault(c => c.Id == id);
        }
    }

    /// <summary>
    /// Compares only the path, so the query string is ignored and case does not matter; for example
    /// ".../organization/curricula/NEW?x=1" counts as the create URL.
    /// </summary>
    private bool IsCreateUrl =>
        new Uri(Nav.Uri).AbsolutePath.EndsWith("/organization/curricula/new", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Matches classes on CurriculumId and returns an empty list while classes are still null.
    /// </summary>
    private List<AtcClassDto> ClassesUsing(CurriculumDto c) =>
        (classes ?? new List<AtcClassDto>()).Where(cl => cl.CurriculumId == c.Id).ToList();

    /// <summary>
    /// Any state not listed, including values added later, maps to "neutral".
    /// </summary>
    private static string ClassStateKind(AtcClassState state) => state switch
    {
        AtcClassState.Active => "success",
        AtcClassState.Concept => "purple",
        AtcClassState.Cancelled => "danger",
        _ => "neutral",
    };

    /// <summary>
    /// These only navigate; the view changes through the route parameters and SyncWithUrl.
    /// </summary>
    private void Select(CurriculumDto c) => Nav.NavigateTo($"/organization/curricula/{c.Id}");
    private void StartCreate() => Nav.NavigateTo("/organization/curricula/new");
    private void BackToList() => Nav.NavigateTo("/organization/curricula");

    /// <summary>
    /// Runs on every parameter change, including a new SelectedId, so the form state is re-derived
    /// from the URL each time.
    /// </summary>
    protected override void OnParametersSet()
    {
        SyncWithUrl();
    }

    /// <summary>
    /// showForm follows the URL, so any parameter change or navigation away from /new also hides a
    /// form opened by StartEdit. The editing fields and form are reset only when arriving on the
    /// create path, which keeps leftover edit data out of a new curriculum.
    /// </summary>
    private void SyncWithUrl()
    {
        showForm = IsCreateUrl;
        if (showForm)
        {
            editingId = null;
            editingVersion = null;
            form = new CurriculumFormModel();
            saveError = null;
        }
    }

    /// <summary>
    /// LocationChanged is raised outside the renderer's dispatcher, so the work is marshalled with
    /// InvokeAsync before state changes; the returned task is discarded. StateHasChanged is called
    /// explicitly because this is not a UI event callback.
    /// </summary>
    private void OnLocationChanged(object? sender, Microsoft.AspNetCore.Components.Routing.LocationChangedEventArgs e) =>
        _ = InvokeAsync(() =>
        {
            SyncWithUrl();
            StateHasChanged();
        });

    /// <summary>
    /// A blank or whitespace-only filter returns the whole list; otherwise names are matched by
    /// substring ignoring case, so "ifr" matches "IFR basics".
    /// </summary>
    private List<CurriculumDto> FilteredCurricula =>
        !string.IsNullOrWhiteSpace(filterText)
            ? (curricula ?? new List<CurriculumDto>()).Where(c =>
                c.Name.Contains(filterText, StringComparison.OrdinalIgnoreCase)).ToList()
            : curricula ?? new List<CurriculumDto>();

    /// <summary>
    /// Subscribes to navigation and registers the persist callback before anything else, so both
    /// are in place even when restore returns early. A successful restore skips both the account
    /// check and LoadAsync.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        Nav.LocationChanged += OnLocationChanged;
        persistingSubscription = ApplicationState.RegisterOnPersisting(PersistLoadedState);
        if (TryRestoreFromPersistedState())
        {
            return;
        }
        try
        {
            // A null result, a false flag or any exception leaves the user treated as a non-admin.
            var me = await AccountClient.GetMeAsync();
            isOrgAdmin = me?.CanManageOrganizationContent == true;
        }
        catch (Exception)
        {
            isOrgAdmin = false;
        }

        if (isOrgAdmin)
        {
            await LoadAsync();
        }
    }

    /// <summary>
    /// Returns true when the admin flag was persisted and either the user is not an admin or all
    /// three lists came back. For example, a persisted false returns true with nothing loaded, and
    /// the page shows the admin notice.
    /// </summary>
    private bool TryRestoreFromPersistedState()
    {
        // TryTakeFromJson takes the entry out of the persisted state, so a restore can only
        // succeed once per key.
        if (!ApplicationState.TryTakeFromJson<bool>(nameof(isOrgAdmin), out var persistedAdmin))
        {
            return false;
        }

        isOrgAdmin = persistedAdmin;
        if (!isOrgAdmin)
        {
            return true;
        }

        // All three lists must be present and non-null to count as restored. If any one is not, the
        // method returns false and the caller reloads everything, including the admin check.
        if (ApplicationState.TryTakeFromJson<List<CurriculumDto>>(nameof(curricula), out var restoredCurricula) &&
            ApplicationState.TryTakeFromJson<List<AssignmentDto>>(nameof(assignments), out var restoredAssignments) &&
            ApplicationState.TryTakeFromJson<List<AtcClassDto>>(nameof(classes), out var restoredClasses) &&
            restoredCurricula is not null && restoredAssignments is not null && restoredClasses is not null)
        {
            curricula = restoredCurricula;
            assignments = restoredAssignments;
            classes = restoredClasses;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Lists that were still loading when state was persisted are stored as null, which makes the
    /// next restore fail and reload instead.
    /// </summary>
    private Task PersistLoadedState()
    {
        ApplicationState.PersistAsJson(nameof(isOrgAdmin), isOrgAdmin);
        if (isOrgAdmin)
        {
            ApplicationState.PersistAsJson(nameof(curricula), curricula);
            ApplicationState.PersistAsJson(nameof(assignments), assignments);
            ApplicationState.PersistAsJson(nameof(classes), classes);
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Removes the navigation handler so later URL changes do not call into this disposed
    /// component, and ends the persist registration.
    /// </summary>
    public void Dispose()
    {
        Nav.LocationChanged -= OnLocationChanged;
        persistingSubscription.Dispose();
    }

    /// <summary>
    /// All three requests start before any await, so they run at the same time. Curricula is
    /// awaited first and rendered at once, so the list can appear before assignments and classes
    /// arrive. If a later await throws, the fields already assigned keep their new values and the
    /// rest keep their old ones.
    /// </summary>
    private async Task LoadAsync()
    {
        try
        {
            var curriculaTask = OrgClient.GetCurriculaAsync();
            var assignmentsTask = OrgClient.GetAssignmentsAsync();
            var classesTask = OrgClient.GetClassesAsync();
            curricula = await curriculaTask;
            StateHasChanged();
            assignments = await assignmentsTask;
            classes = await classesTask;

            // Reached only when all three requests succeed, so a stale error disappears after the
            // first complete load.
            loadError = null;
        }
        catch (Exception ex)
        {
            loadError = ApiProblem.Describe(ex);
        }
    }

    /// <summary>
    /// Returns null for the empty placeholder value or anything that is not a GUID.
    /// </summary>
    private static Guid? ParseGuid(ChangeEventArgs e) =>
        Guid.TryParse(e.Value?.ToString(), out var g) ? g : null;

    /// <summary>
    /// Rows are copied in Sequence order, so the form's row order matches the displayed step order;
    /// a null description becomes an empty string for the input.
    /// </summary>
    private void StartEdit(CurriculumDto c)
    {
        editingId = c.Id;
        editingVersion = c.Version;
        form = new CurriculumFormModel
        {
            Name = c.Name,
            Description = c.Description ?? "",
            Rows = c.Assignments.OrderBy(a => a.Sequence).Select(a => new AssignmentRow
            {
                AssignmentId = a.AssignmentId,
            }).ToList(),
        };
        saveError = null;
        showForm = true;
    }

    /// <summary>
    /// In edit mode this only hides the form and leaves the URL alone; on /new it navigates back to
    /// the list, and SyncWithUrl then keeps the form closed.
    /// </summary>
    private void CancelForm()
    {
        showForm = false;
        editingId = null;
        editingVersion = null;
        if (IsCreateUrl)
        {
            Nav.NavigateTo("/organization/curricula");
        }
    }

    /// <summary>
    /// Validates the rows, builds one request, then creates or updates. On success it toasts,
    /// closes the form and reloads. On a failure response the server's message is shown in the
    /// form, which stays open with the user's input.
    /// </summary>
    private async Task SaveAsync()
    {
        saveError = null;
        // Only blank steps are checked here; the name is sent as it is.
        if (form.Rows.Any(row => !row.AssignmentId.HasValue))
        {
            saveError = "Pick an assignment for every step, or delete the empty ones.";
            return;
        }

        // A blank description is sent as null. Ids keep row order, so rows [A, B] send [A, B] and
        // position defines the step.
        var request = new UpsertCurriculumRequest(
            form.Name,
            string.IsNullOrWhiteSpace(form.Description) ? null : form.Description,
            form.Rows.Select(row => row.AssignmentId!.Value).ToList());

        HttpResponseMessage response;
        try
        {
            // The presence of editingId is the only thing that chooses update over create.
            response = editingId is Guid id
                ? await OrgClient.UpdateCurriculumAsync(id, request, version: editingVersion)
                : await OrgClient.CreateCurriculumAsync(request);
        }
        catch (Exception ex)
        {
            saveError = ApiProblem.Describe(ex);
            return;
        }

        if (response.IsSuccessStatusCode)
        {
            // Captured before editingId is cleared below, because the toast text and the
            // navigation both depend on it.
            var wasNew = editingId is null;
            Toasts.Success(wasNew ? $"Created curriculum {form.Name}." : $"Saved curriculum {form.Name}.");
            showForm = false;
            editingId = null;
            editingVersion = null;
            // Only a create leaves /new; an edit stays on the current URL with the same selection.
            if (wasNew)
            {
                Nav.NavigateTo("/organization/curricula");
            }
            // Reloading brings back the server's current curricula, including the Version a later
            // edit or delete will send.
            await LoadAsync();
        }
        else
        {
            saveError = await ApiProblem.ReadMessageAsync(response);
        }
    }

    /// <summary>
    /// Only opens the confirmation dialog. The request itself is sent from ConfirmDeleteAsync.
    /// </summary>
    private void RequestDelete(CurriculumDto c)
    {
        pendingDelete = c;
    }

    /// <summary>
    /// Clears pendingDelete before the request so the dialog closes at once and a second confirm
    /// returns early. Failures go to loadError because the delete happens outside the form.
    /// </summary>
    private async Task ConfirmDeleteAsync()
    {
        if (pendingDelete is null)
        {
            return;
        }

        var target = pendingDelete;
        pendingDelete = null;
        HttpResponseMessage response;
        try
        {
            response = await OrgClient.DeleteCurriculumAsync(target.Id, version: target.Version);
        }
        catch (Exception ex)
        {
            loadError = ApiProblem.Describe(ex);
            return;
        }

        if (response.IsSuccessStatusCode)
        {
            // Navigates away only when the deleted curriculum is the one selected; other
            // selections stay put.
            if (SelectedId == target.Id)
            {
                Nav.NavigateTo("/organization/curricula");
            }

            Toasts.Success($"Deleted curriculum {target.Name}.");
            await LoadAsync();
        }
        else
        {
            loadError = await ApiProblem.ReadMessageAsync(response);
        }
    }

    // Mutable form state so the inputs can bind cleanly.
    private sealed class CurriculumFormModel
    {
        /// <summary>
        /// Bound to the name input through onchange, so it updates when the field loses focus, not
        /// on each keystroke.
        /// </summary>
        public string Name { get; set; } = "";
        public string Description { get; set; } = "";
        /// <summary>
        /// List order is the step order sent to the server.
        /// </summary>
        public List<AssignmentRow> Rows { get; set; } = new();
    }

    private sealed class AssignmentRow
    {
        /// <summary>
        /// Null until an assignment is picked; SaveAsync refuses to save while any row is null.
        /// </summary>
        public Guid? AssignmentId { get; set; }
    }

    /// <summary>
    /// Applied to the component as Curricula.InteractiveWebAssemblyRenderMode so the page runs
    /// interactively on WebAssembly.
    /// </summary>
    private sealed class InteractiveWebAssemblyRenderModeAttribute : RenderModeAttribute
    {
        public override IComponentRenderMode Mode => RenderMode.InteractiveWebAssembly;
    }
}
