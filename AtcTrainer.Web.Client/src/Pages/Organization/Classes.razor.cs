/*
 * Runs the organization's class management page as a hand-built Blazor render tree. One side holds
 * a filtered, paged list of classes. The other holds a detail pane showing the chosen class, its
 * assignments with an inline results table, or the create/edit form, and delete-confirm and report
 * dialogs float above both. Both OnParametersSet and the NavigationManager LocationChanged handler
 * call SyncWithUrl, which opens the form on the create address and starts loading a class detail
 * when the URL names a different class from the one loaded. On first initialization the component
 * either restores its permission flag and four lists from state persisted during prerendering, or
 * asks the account API for permissions and then fetches classes, curricula, members and rulesets
 * together. Save and delete send the class's version to the organization API and then reload the
 * lists.
 */
using AtcTrainer.Contracts.Enums;
using AtcTrainer.Web.Client.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;

namespace AtcTrainer.Web.Client.Pages.Organization;

/// <summary>
/// "My Organization → Classes": a master-detail view of the organization's classes. A class is a
/// group of students following one curriculum, with a start date and a state. Selecting a class
/// shows its students, its assignments with per-student results, and a report for a chosen
/// assignment. Through <see cref="SyncWithUrl"/>, the URL decides whether a class, the new-class
/// form, or neither is showing.
/// </summary>
[Authorize]
[Route("/organization/classes")]
[Route("/organization/classes/{SelectedId:guid}")]
[Route("/organization/classes/new")]
[Classes.WebAssemblyRenderModeAttribute]
public class Classes : ComponentBase, IDisposable
{
	/// <summary>
	/// Bound from the guid route segment and null on the list and "new" addresses; Selected and the
	/// detail, results and report requests all key off this value rather than a clicked row.
	/// </summary>
	[Parameter] public Guid? SelectedId { get; set; }

	/// <summary>
	/// Read by TryRestoreFromPersistedState during initialization and written by PersistLoadedState
	/// when the host persists state, so both must use the same keys.
	/// </summary>
	[Inject] private PersistentComponentState ApplicationState { get; set; } = null!;
	[Inject] private AtcTrainer.Web.Client.Services.IToastService Toasts { get; set; } = null!;
	[Inject] private NavigationManager Nav { get; set; } = null!;
	[Inject] private AtcTrainer.Web.Client.Services.Api.IOrganizationApi OrgClient { get; set; } = null!;
	[Inject] private AtcTrainer.Web.Client.Services.Api.ISessionsApi SessionsClient { get; set; } = null!;
	[Inject] private AtcTrainer.Web.Client.Services.Api.IAccountApi AccountClient { get; set; } = null!;
	/// <summary>
	/// The local date for a new form's start date comes from this injected clock rather than
	/// DateTime.Now.
	/// </summary>
	[Inject] private TimeProvider Time { get; set; } = null!;

	/// <summary>
	/// Takes the local wall-clock date and drops the time, so late evening local time still yields
	/// that local day even when UTC has moved on.
	/// </summary>
	private DateOnly Today => DateOnly.FromDateTime(Time.GetLocalNow().DateTime);

	/// <summary>
	/// True when the visitor may manage this organization's content and holds the
	/// <c>classes.manage</c> capability.
	/// </summary>
	private bool canManageClasses;
	/// <summary>
	/// Stays null until the first load or restore finishes; BuildRenderTree shows a skeleton while
	/// it is null, and RenderList relies on it being set.
	/// </summary>
	private List<AtcTrainer.Contracts.Classes.AtcClassDto>? classes;
	/// <summary>
	/// Null means not loaded yet; RenderForm shows the "no curricula" hint only when the list is
	/// loaded and empty.
	/// </summary>
	private List<AtcTrainer.Contracts.Curricula.CurriculumDto>? curricula;
	/// <summary>
	/// Null means not loaded yet; RenderForm shows the "no student members" hint only when this is
	/// loaded and StudentOptions comes out empty.
	/// </summary>
	private List<AtcTrainer.Contracts.Classes.OrganizationMemberDto>? members;
	private List<AtcTrainer.Contracts.RuleSets.RuleSetSummaryDto>? ruleSets;
	/// <summary>
	/// True on the create address (set by SyncWithUrl) or after StartEdit; while true, RenderDetail
	/// shows the form instead of the selected class.
	/// </summary>
	private bool showForm;
	/// <summary>
	/// Null means the form creates a class; otherwise SaveAsync updates the class with this id.
	/// </summary>
	private Guid? editingId;
	/// <summary>
	/// Sent with the update request so the server can reject a save made against an older copy of
	/// the class.
	/// </summary>
	private string? editingVersion;
	private ClassFormModel form = new();
	/// <summary>
	/// Page-level error shown above the list; load, delete request and delete response failures all
	/// write here.
	/// </summary>
	private string? loadError;
	/// <summary>
	/// Cleared at the start of each save and whenever the form is reset, so a stale message never
	/// sits under a fresh form.
	/// </summary>
	private string? saveError;
	/// <summary>
	/// Non-null while the delete confirmation dialog is showing for that class.
	/// </summary>
	private AtcTrainer.Contracts.Classes.AtcClassDto? pendingDelete;

	/// <summary>The selected class with its assignments and student results; null while loading.</summary>
	private AtcTrainer.Contracts.Classes.AtcClassDetailDto? detail;
	/// <summary>
	/// Set when fetching the selected class's detail fails; the assignments section shows it in
	/// place of the list.
	/// </summary>
	private string? detailLoadError;

	// --- Results (inline panel per assignment row) ---
	private Guid? viewingResultsForId;
	/// <summary>
	/// Null while loading or when no panel is open; RenderResults shows a skeleton until it
	/// arrives.
	/// </summary>
	private AtcTrainer.Contracts.Assignments.AssignmentResultsDto? currentResults;
	/// <summary>
	/// Checked before currentResults in RenderResults, so an error wins over the loading skeleton.
	/// </summary>
	private string? resultsLoadError;

	// --- Report (dialog for a chosen assignment of this class) ---
	private Guid? reportForAssignmentId;
	/// <summary>
	/// Kept separately so the dialog title does not depend on the report having loaded.
	/// </summary>
	private string? reportAssignmentName;
	/// <summary>
	/// Null while the report is loading or after the dialog closes; RenderReport shows a skeleton
	/// until it arrives.
	/// </summary>
	private AtcTrainer.Contracts.Reports.AssignmentReportDto? currentReport;
	/// <summary>
	/// When set, RenderReport still shows the ruleset picker but returns before the aggregate and
	/// student sections.
	/// </summary>
	private string? reportLoadError;
	/// <summary>
	/// Optional ruleset override for the report side-by-side; null uses the assignment's pinned
	/// ruleset.
	/// </summary>
	private Guid? reportRuleSetId;

	/// <summary>
	/// Disposed in Dispose so the persisting callback is no longer invoked for this component.
	/// </summary>
	private PersistingComponentStateSubscription persistingSubscription;

	/// <summary>
	/// Never null: OnFilterTextChanged turns a null event value into an empty string.
	/// </summary>
	private string filterText = ""; 
	// Filter groups for the classes list
	private List<AtcTrainer.Web.Client.Shared.FilterPopout.Group> filterGroups = [];
	/// <summary>
	/// One-based page number; PagedClasses skips (page − 1) × size items.
	/// </summary>
	private int classesPage = 1;
	private int classesPageSize = 25;
	/// <summary>
	/// Filter option value for classes without a curriculum; it cannot equal any curriculum id,
	/// because a Guid's string form holds only hex digits and hyphens.
	/// </summary>
	private const string NoCurriculumFilterKey = "__none__";

	/// <summary>
	/// The selected class, taken from the URL. Every selection change is a real navigation
	/// (<see cref="Select(AtcTrainer.Contracts.Classes.AtcClassDto)" />), so this re-derives on
	/// every render — there is no click state to drift out of sync with the address.
	/// </summary>
	private AtcTrainer.Contracts.Classes.AtcClassDto? Selected
	{
		get
		{
			// No id in the route means nothing is selected, whatever classes are loaded.
			if (SelectedId is not { } id)
			{
				return null;
			}

			// Null also when the id is not among the loaded classes, for example before the list
			// arrives or after the class was deleted; RenderDetail then shows the "Select a class"
			// state.
			return classes?.FirstOrDefault(c => c.Id == id);
		}
	}

	/// <summary>True while the address is the dedicated "new class" form.</summary>
	private bool IsCreateUrl =>
		new Uri(Nav.Uri).AbsolutePath.EndsWith(
			"/organization/classes/new", StringComparison.OrdinalIgnoreCase);

	/// <summary>
	/// Maps a class state to a StatusChip kind: Active, Concept and Cancelled get their own colour,
	/// and any other state falls back to "neutral".
	/// </summary>
	private static string StateKind(AtcClassState state) =>
		state switch
		{
			AtcClassState.Active => "success",
			AtcClassState.Concept => "purple",
			AtcClassState.Cancelled => "danger",
			_ => "neutral",
		};

	/// <summary>
	/// Only changes the address; the LocationChanged handler then runs SyncWithUrl, which starts
	/// loading the class's detail.
	/// </summary>
	private void Select(AtcTrainer.Contracts.Classes.AtcClassDto c) =>
		Nav.NavigateTo($"/organization/classes/{c.Id}");

	/// <summary>
	/// Navigating to the dedicated address lets SyncWithUrl build the blank form, so creating also
	/// works from a bookmarked or reloaded URL.
	/// </summary>
	private void StartCreate() => Nav.NavigateTo("/organization/classes/new");

	/// <summary>
	/// Wired to MasterDetail's back action; the navigation clears the selection because SelectedId
	/// becomes null on the list route.
	/// </summary>
	private void BackToList() => Nav.NavigateTo("/organization/classes");

	/// <summary>
	/// The student picker's options: the organization's student members. Administrators are
	/// excluded — they aren't pickable as students — unless they already are students here,
	/// in which case they must still be ticked to keep the roster intact.
	/// </summary>
	private List<(string Value, string Text)> StudentOptions =>
		(members ?? [])
			.Where(m => !m.IsAdmin || form.MemberIds.Contains(m.Id.ToString()))
			.Select(m => (m.Id.ToString(),
				string.IsNullOrEmpty(m.Email) ? m.DisplayName : $"{m.DisplayName} ({m.Email})"))
			.ToList();

	/// <summary>Every class passing the free-text filter and the filter groups, in list order.</summary>
	private List<AtcTrainer.Contracts.Classes.AtcClassDto> FilteredClasses =>
		(classes ?? [])
			.Where(c =>
			{
				// A blank or whitespace-only search passes every class through to the group
				// filters.
				if (string.IsNullOrWhiteSpace(filterText))
				{
					return true;
				}

				// Each field below is a case-insensitive substring test; the first hit accepts the
				// class, and a null description or curriculum name simply fails its test.
				if (c.Name.Contains(filterText, StringComparison.OrdinalIgnoreCase))
				{
					return true;
				}

				if (c.Description?.Contains(filterText, StringComparison.OrdinalIgnoreCase) == true)
				{
					return true;
				}

				if (c.CurriculumName?.Contains(filterText, StringComparison.OrdinalIgnoreCase) == true)
				{
					return true;
				}

				// A class whose own fields miss still passes when any student's name or email
				// contains the search text, so searching "smi" can surface a class through one
				// student.
				return this.MatchedStudents(c).Count > 0;
			})
			.Where(c =>
			{
				// A missing group or an empty selection means no state constraint; with {"Active"}
				// selected, only classes whose State.ToString() is "Active" survive.
				var set = SelectionFor("State");
				return set is not { Count: > 0 } || set.Contains(c.State.ToString());
			})
			.Where(c =>
			{
				var set = SelectionFor("Curriculum");
				if (set is { Count: > 0 })
				{
					// Classes without a curriculum are compared as NoCurriculumFilterKey, so
					// ticking "(no curriculum)" keeps them and ticking only real curricula drops
					// them.
					return set.Contains(c.CurriculumId?.ToString() ?? NoCurriculumFilterKey);
				}

				return true;
			})
			.ToList();

	/// <summary>The current page of <see cref="FilteredClasses" />.</summary>
	private List<AtcTrainer.Contracts.Classes.AtcClassDto> PagedClasses =>
		FilteredClasses
			.Skip((classesPage - 1) * classesPageSize)
			.Take(classesPageSize)
			.ToList();

	/// <summary>The selected values for the filter group with this label, or null if absent.</summary>
	private HashSet<string>? SelectionFor(string label) =>
		this.filterGroups.FirstOrDefault(g => g.Label == label)?.Selected;

	/// <summary>Names of the class's students matching the free-text filter (blank when none qualify).</summary>
	private List<string> MatchedStudents(AtcTrainer.Contracts.Classes.AtcClassDto c)
	{
		// Runs only with a non-blank search; each member counts when their display name or
		// non-null email contains the text.
		if (!string.IsNullOrWhiteSpace(filterText))
		{
			return c.Members
				.Where(m =>
					m.DisplayName.Contains(filterText, StringComparison.OrdinalIgnoreCase)
					|| m.Email?.Contains(filterText, StringComparison.OrdinalIgnoreCase) == true)
				.Select(m => m.DisplayName)
				.ToList();
		}

		// With no search text no student is "matched", so list rows show no "matches:" line and
		// the text filter does not lean on students.
		return [];
	}

	/// <summary>Rebuilds the filter groups from the loaded set, carrying open/selection state over.</summary>
	private void BuildFilterGroups()
	{
		// The State group offers every enum value, with the name as both value and label; the
		// Curriculum group leads with the no-curriculum option and then each loaded curriculum's
		// id and name.
		var groups = new List<AtcTrainer.Web.Client.Shared.FilterPopout.Group>
		{
			new()
			{
				Label = "State",
				Options = Enum.GetValues<AtcClassState>()
					.Select(s => (s.ToString(), s.ToString()))
					.ToList(),
			},
			new()
			{
				Label = "Curriculum",
				Options = new List<(string, string)> { (NoCurriculumFilterKey, "(no curriculum)") }
					.Concat((curricula ?? [])
						.Select(c => (c.Id.ToString(), c.Name)))
					.ToList(),
			},
		};
		// The old groups are handed over before being replaced on the next line, since after that
		// assignment they are no longer reachable.
		AtcTrainer.Web.Client.Shared.FilterPopout.PreserveSelections(groups, this.filterGroups);
		this.filterGroups = groups;
	}

	/// <summary>
	/// Bound to oninput, so this runs on every keystroke.
	/// </summary>
	private void OnFilterTextChanged(ChangeEventArgs e)
	{
		this.filterText = e.Value?.ToString() ?? "";
		// Returning to page 1 keeps a narrowed result set from leaving the user on a page past its
		// end; with 60 matches and size 25, page 3 would otherwise go empty when the matches drop
		// to 20.
		this.classesPage = 1;
	}

	private void OnFilterGroupsChanged()
	{
		// Group changes also shrink or grow the result set, so paging restarts the same way as for
		// text search.
		this.classesPage = 1;
		this.StateHasChanged();
	}

	/// <summary>
	/// Sequence numbers are fixed literals reserved in ranges per helper (header actions 11–14,
	/// list 32–87, form 89–177, detail 178–322, dialogs 323 and up). Blazor's diff matches frames
	/// by these numbers, so each must stay unique and unchanged for its source position when
	/// editing.
	/// </summary>
	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenComponent<PageTitle>(0);
		builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddMarkupContent(2, "Classes — My Organization")));
		builder.CloseComponent();
		builder.AddMarkupContent(3, "\n\n");

		builder.OpenComponent<PageHeader>(4);
		builder.AddComponentParameter(5, "Title", "Classes");
		builder.AddComponentParameter(6, "Subtitle", "A class is a group of students following one curriculum. While a class is Active, its students see the curriculum's assignments; open a class to see its students, results and reports.");
		builder.AddComponentParameter(7, "TutorialId", "organization-classes-heading");
		builder.AddComponentParameter(8, "HelpSlug", "organization");
		builder.AddComponentParameter(9, "Crumbs", NavSections.Organization.Crumbs("Classes"));
		builder.AddAttribute(10, "ChildContent", (RenderFragment)this.RenderHeaderActions);
		builder.CloseComponent();
		builder.AddMarkupContent(15, "\n");

		builder.OpenComponent<OrganizationModeNotice>(16);
		builder.CloseComponent();

		// Without the capability only this notice renders; OnInitializedAsync never calls
		// LoadAsync in that case, so no lists exist to show.
		if (!this.canManageClasses)
		{
			builder.OpenComponent<EmptyState>(17);
			builder.AddComponentParameter(18, "Title", "Organization admin access required.");
			builder.AddComponentParameter(19, "Body", "Only organization administrators can manage this page.");
			builder.AddComponentParameter(20, "HelpSlug", "organization");
			builder.CloseComponent();
		}
		else
		{
			// The alert sits above the list rather than replacing it, so a failed delete still
			// leaves the loaded classes visible.
			if (this.loadError is not null)
			{
				builder.OpenElement(21, "div");
				builder.AddAttribute(22, "class", "alert alert-error");
				builder.AddAttribute(23, "role", "alert");
				builder.AddContent(24, this.loadError);
				builder.CloseElement();
			}

			// If the first classes request fails, this stays null, so the skeleton keeps showing
			// beneath the error alert.
			if (this.classes is null)
			{
				builder.OpenComponent<ListSkeleton>(25);
				builder.AddComponentParameter(26, "Rows", 4);
				builder.AddComponentParameter(27, "Label", "Loading classes…");
				builder.CloseComponent();
			}
			else
			{
				builder.OpenComponent<MasterDetail>(28);
				// Counts as a selection when the form is open or the URL's id resolves to a loaded
				// class.
				builder.AddComponentParameter(29, "HasSelection", this.showForm || this.Selected is not null);
				builder.AddComponentParameter(30, "OnBack", EventCallback.Factory.Create(this, this.BackToList));
				builder.AddAttribute(31, "List", (RenderFragment)this.RenderList);
				builder.AddAttribute(88, "Detail", (RenderFragment)this.RenderDetail);
				builder.CloseComponent();
			}
		}

		// Rendered outside the access check; it only appears after the detail pane's Delete button
		// sets pendingDelete.
		if (this.pendingDelete is { } target)
		{
			builder.OpenComponent<DeleteConfirmDialog>(323);
			builder.AddComponentParameter(324, "Message", "Delete class " + target.Name + "? Its roster goes with it; students' runs and scores are kept. This cannot be undone.");
			builder.AddComponentParameter(325, "ObjectName", "class " + target.Name);
			builder.AddComponentParameter(326, "OnConfirm", EventCallback.Factory.Create(this, this.ConfirmDeleteAsync));
			// Cancelling only drops the pending target; no request is made.
			builder.AddComponentParameter(327, "OnCancel", EventCallback.Factory.Create(this, () => { this.pendingDelete = null; }));
			builder.CloseComponent();
		}

		// The id is captured in a local so the ChildContent lambda and the download URL both use
		// the assignment chosen when the dialog opened.
		if (this.reportForAssignmentId is { } reportAssignmentId)
		{
			builder.OpenComponent<ReportDialog>(328);
			builder.AddComponentParameter(329, "Title", this.reportAssignmentName ?? "Report");
			// Recomputed each render, so the PDF link follows the currently picked ruleset
			// override.
			builder.AddComponentParameter(330, "DownloadUrl", this.ReportDownloadUrl(reportAssignmentId));
			builder.AddComponentParameter(331, "OnClose", EventCallback.Factory.Create(this, this.CloseReport));
			builder.AddAttribute(332, "ChildContent", (RenderFragment)(report => this.RenderReport(report, reportAssignmentId)));
			builder.CloseComponent();
		}
	}

	/// <summary>
	/// Called as the header's ChildContent; its sequence numbers 11–14 sit between the header's 10
	/// and 15.
	/// </summary>
	private void RenderHeaderActions(RenderTreeBuilder builder)
	{
		if (this.canManageClasses)
		{
			builder.OpenElement(11, "button");
			builder.AddAttribute(12, "class", "btn btn-primary");
			builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, this.StartCreate));
			builder.AddContent(14, "New class");
			builder.CloseElement();
		}
	}

	/// <summary>
	/// Renders the toolbar, an empty state when needed, the rows of the current page, and the
	/// pager.
	/// </summary>
	private void RenderList(RenderTreeBuilder builder)
	{
		builder.OpenElement(32, "div");
		builder.AddAttribute(33, "class", "toolbar");
		builder.OpenElement(34, "div");
		builder.AddAttribute(35, "class", "toolbar-filters");
		builder.OpenElement(36, "input");
		builder.AddAttribute(37, "class", "filter-input");
		builder.AddAttribute(38, "placeholder", "Search classes or students…");
		builder.AddAttribute(39, "value", this.filterText);
		builder.AddAttribute(40, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, this.OnFilterTextChanged));
		builder.CloseElement();
		builder.AddMarkupContent(41, "\n");
		builder.OpenComponent<FilterPopout>(42);
		builder.AddComponentParameter(43, "Groups", this.filterGroups);
		builder.AddComponentParameter(44, "OnChanged", EventCallback.Factory.Create(this, this.OnFilterGroupsChanged));
		builder.CloseComponent();
		builder.CloseElement();
		builder.CloseElement();

		// Only reached from the branch where classes is non-null. "No classes yet" and "no
		// matches" are separate cases, and the row list and pager still render after either.
		if (this.classes!.Count == 0)
		{
			builder.OpenComponent<EmptyState>(45);
			builder.AddComponentParameter(46, "Title", "No classes yet");
			builder.AddComponentParameter(47, "Body", "Create a class, add its students, and attach a curriculum so they get assignments.");
			builder.AddAttribute(48, "ChildContent", (RenderFragment)(empty =>
			{
				empty.OpenElement(49, "button");
				empty.AddAttribute(50, "class", "btn btn-primary");
				empty.AddAttribute(51, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, this.StartCreate));
				empty.AddContent(52, "New class");
				empty.CloseElement();
			}));
			builder.CloseComponent();
		}
		else if (this.FilteredClasses.Count == 0)
		{
			builder.OpenComponent<EmptyState>(53);
			builder.AddComponentParameter(54, "Title", "No classes match your search/filters.");
			builder.AddComponentParameter(55, "Body", "Clear the search box or filters to see every class.");
			builder.CloseComponent();
		}

		builder.OpenElement(56, "div");
		builder.AddAttribute(57, "class", "row-list");
		foreach (var c in this.PagedClasses)
		{
			// Computed per row so each row can show which students made it match the search.
			var matches = this.MatchedStudents(c);
			var studentCount = c.Members.Count;

			builder.OpenElement(58, "button");
			builder.AddAttribute(59, "type", "button");
			// Highlights the row whose id equals the class resolved from the URL.
			builder.AddAttribute(60, "class", "list-row " + (c.Id == this.Selected?.Id ? "is-selected" : ""));
			// The foreach variable is fresh per iteration, so each row's handler selects its own
			// class.
			builder.AddAttribute(61, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => this.Select(c)));
			builder.OpenElement(62, "div");
			builder.OpenElement(63, "div");
			builder.AddAttribute(64, "class", "list-row-title");
			builder.AddContent(65, c.Name);
			builder.CloseElement();
			builder.AddMarkupContent(66, "\n");
			builder.OpenElement(67, "div");
			builder.AddAttribute(68, "class", "list-row-sub");
			// The date format uses the current culture's month abbreviations.
			builder.AddContent(69, ListRowText.Join(new[]
			{
				c.CurriculumName ?? "No curriculum",
				c.StartDate.ToString("d MMM yyyy"),
				studentCount == 1 ? "1 student" : $"{studentCount} students",
			}));
			builder.CloseElement();
			if (matches.Count > 0)
			{
				builder.OpenElement(70, "div");
				builder.AddAttribute(71, "class", "list-row-sub");
				builder.AddContent(72, "matches: ");
				builder.AddContent(73, string.Join(", ", matches));
				builder.CloseElement();
			}

			builder.CloseElement();
			builder.AddMarkupContent(74, "\n");
			builder.OpenElement(75, "div");
			builder.AddAttribute(76, "class", "list-row-meta");
			builder.OpenComponent<StatusChip>(77);
			builder.AddComponentParameter(78, "Kind", StateKind(c.State));
			// The chip shows the enum's name, coloured by StateKind.
			builder.AddAttribute(79, "ChildContent", (RenderFragment)(chip => chip.AddContent(80, c.State)));
			builder.CloseComponent();
			builder.CloseElement();
			builder.CloseElement();
		}

		builder.CloseElement();
		builder.AddMarkupContent(81, "\n");

		builder.OpenComponent<Pager>(82);
		// Takes the filtered count, not the page's, so the pager knows how many pages exist.
		builder.AddComponentParameter(83, "TotalItems", this.FilteredClasses.Count);
		builder.AddComponentParameter(84, "Page", this.classesPage);
		// Page and size changes are stored directly; the next render recomputes PagedClasses from
		// them.
		builder.AddComponentParameter(85, "PageChanged", EventCallback.Factory.Create<int>(this, p => { this.classesPage = p; }));
		builder.AddComponentParameter(86, "PageSize", this.classesPageSize);
		builder.AddComponentParameter(87, "PageSizeChanged", EventCallback.Factory.Create<int>(this, s => { this.classesPageSize = s; }));
		builder.CloseComponent();
	}

	/// <summary>
	/// The open form takes precedence over a selection, so editing a class replaces its detail view
	/// until the form closes or the URL changes.
	/// </summary>
	private void RenderDetail(RenderTreeBuilder builder)
	{
		if (this.showForm)
		{
			this.RenderForm(builder);
			return;
		}

		var c = this.Selected;
		if (c is null)
		{
			builder.OpenComponent<EmptyState>(320);
			builder.AddComponentParameter(321, "Title", "Select a class");
			builder.AddComponentParameter(322, "Body", "Pick a class to see its students, assignments, results and reports.");
			builder.CloseComponent();
			return;
		}

		builder.OpenElement(178, "div");
		builder.AddAttribute(179, "class", "card");
		builder.OpenElement(180, "h2");
		builder.AddAttribute(181, "class", "detail-title");
		builder.AddContent(182, c.Name);
		builder.CloseElement();
		if (!string.IsNullOrWhiteSpace(c.Description))
		{
			builder.OpenElement(183, "p");
			builder.AddAttribute(184, "class", "detail-sub");
			builder.AddContent(185, c.Description);
			builder.CloseElement();
		}

		builder.OpenElement(186, "div");
		builder.AddAttribute(187, "class", "detail-actions");
		builder.OpenElement(188, "button");
		builder.AddAttribute(189, "class", "btn");
		// Editing stays on the class's address; no navigation happens until save or cancel.
		builder.AddAttribute(190, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => this.StartEdit(c)));
		builder.AddContent(191, "Edit class");
		builder.CloseElement();
		builder.AddMarkupContent(192, "\n");
		builder.OpenElement(193, "button");
		builder.AddAttribute(194, "class", "btn btn-danger");
		// Only marks the class; the actual request waits for ConfirmDeleteAsync from the dialog.
		builder.AddAttribute(195, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { this.pendingDelete = c; }));
		builder.AddContent(196, "Delete");
		builder.CloseElement();
		builder.CloseElement();
		builder.AddMarkupContent(197, "\n\n");

		// Overview
		builder.OpenElement(198, "div");
		builder.AddAttribute(199, "class", "detail-section");
		builder.AddMarkupContent(200, "<div class=\"detail-section-title\">Overview</div>\n");
		builder.OpenElement(201, "dl");
		builder.AddAttribute(202, "class", "detail-grid");
		builder.OpenElement(203, "div");
		builder.AddMarkupContent(204, "<dt>State</dt>");
		builder.OpenElement(205, "dd");
		builder.OpenComponent<StatusChip>(206);
		builder.AddComponentParameter(207, "Kind", StateKind(c.State));
		builder.AddAttribute(208, "ChildContent", (RenderFragment)(chip => chip.AddContent(209, c.State)));
		builder.CloseComponent();
		builder.CloseElement();
		builder.CloseElement();
		builder.AddMarkupContent(210, "\n");
		builder.OpenElement(211, "div");
		builder.AddMarkupContent(212, "<dt>Start date</dt>");
		builder.OpenElement(213, "dd");
		builder.AddContent(214, c.StartDate.ToString("d MMM yyyy"));
		builder.CloseElement();
		builder.CloseElement();
		builder.AddMarkupContent(215, "\n");
		builder.OpenElement(216, "div");
		builder.AddMarkupContent(217, "<dt>Curriculum</dt>");
		builder.OpenElement(218, "dd");
		builder.AddContent(219, c.CurriculumName ?? "None yet");
		builder.CloseElement();
		builder.CloseElement();
		builder.AddMarkupContent(220, "\n");
		builder.OpenElement(221, "div");
		builder.AddMarkupContent(222, "<dt>Students</dt>");
		builder.OpenElement(223, "dd");
		builder.AddContent(224, c.Members.Count);
		builder.CloseElement();
		builder.CloseElement();
		builder.CloseElement();
		// Any state other than Active gets a hint that students can't see the assignments.
		if (c.State != AtcClassState.Active)
		{
			builder.AddMarkupContent(225, "<p class=\"field-hint\">Students only see this class's assignments while it's Active.</p>");
		}

		builder.CloseElement();
		builder.AddMarkupContent(226, "\n\n");

		// Students
		builder.OpenElement(227, "div");
		builder.AddAttribute(228, "class", "detail-section");
		builder.AddMarkupContent(229, "<div class=\"detail-section-title\">Students</div>");
		// The student list comes from the list DTO already loaded, so it shows immediately without
		// waiting for the detail request.
		if (c.Members.Count == 0)
		{
			builder.AddMarkupContent(230, "<p class=\"field-hint\">No students on this class yet. Use Edit class to add them.</p>");
		}
		else
		{
			builder.OpenElement(231, "ul");
			builder.AddAttribute(232, "class", "detail-list");
			foreach (var member in c.Members)
			{
				builder.OpenElement(233, "li");
				builder.OpenElement(234, "span");
				builder.AddAttribute(235, "class", "detail-list-main");
				builder.AddContent(236, member.DisplayName);
				builder.CloseElement();
				builder.AddMarkupContent(237, "\n");
				builder.OpenElement(238, "span");
				builder.AddAttribute(239, "class", "field-hint");
				builder.AddContent(240, member.Email);
				builder.CloseElement();
				builder.CloseElement();
			}

			builder.CloseElement();
		}

		builder.CloseElement();
		builder.AddMarkupContent(241, "\n\n");

		// Assignments
		builder.OpenElement(242, "div");
		builder.AddAttribute(243, "class", "detail-section");
		builder.AddMarkupContent(244, "<div class=\"detail-section-title\">Assignments</div>");
		// A detail error is shown in place of the assignments; this also covers a failed request
		// for an earlier class.
		if (this.detailLoadError is not null)
		{
			builder.OpenElement(245, "div");
			builder.AddAttribute(246, "class", "alert alert-error");
			builder.AddAttribute(247, "role", "alert");
			builder.AddContent(248, this.detailLoadError);
			builder.CloseElement();
		}
		else if (this.detail is null || this.detail.Class.Id != c.Id)
		{
			builder.OpenComponent<ListSkeleton>(249);
			builder.AddComponentParameter(250, "Rows", 4);
			builder.AddComponentParameter(251, "Label", "Loading assignments…");
			builder.CloseComponent();
		}
		else if (this.detail.Assignments.Count == 0)
		{
			builder.OpenElement(252, "p");
			builder.AddAttribute(253, "class", "field-hint");
			// An empty list reads differently depending on whether a curriculum is attached at
			// all.
			builder.AddContent(254, c.CurriculumId is null
				? "Attach a curriculum to this class to give its students assignments."
				: "This class's curriculum has no assignments yet.");
			builder.CloseElement();
		}
		else
		{
			builder.OpenElement(255, "ul");
			builder.AddAttribute(256, "class", "detail-list");
			// An index loop gives each row a one-based step number.
			for (var i = 0; i < this.detail.Assignments.Count; i++)
			{
				var a = this.detail.Assignments[i];
				// Used for the singular or plural scenario label, as with the student count in the
				// list.
				var scenarioCount = a.Scenarios.Count;

				builder.OpenElement(257, "li");
				builder.OpenElement(258, "span");
				builder.AddAttribute(259, "class", "detail-list-step");
				builder.AddContent(260, i + 1);
				builder.CloseElement();
				builder.AddMarkupContent(261, "\n");
				builder.OpenElement(262, "div");
				builder.AddAttribute(263, "class", "detail-list-main");
				builder.OpenElement(264, "div");
				builder.AddContent(265, a.Name);
				builder.CloseElement();
				builder.AddMarkupContent(266, "\n");
				builder.OpenElement(267, "div");
				builder.AddAttribute(268, "class", "field-hint");
				builder.AddContent(269, ListRowText.Join(new[]
				{
					scenarioCount == 1 ? "1 scenario" : $"{scenarioCount} scenarios",
					a.RuleSetName ?? "Default ruleset",
				}));
				builder.CloseElement();
				builder.CloseElement();
				builder.AddMarkupContent(270, "\n");
				builder.OpenElement(271, "span");
				builder.AddAttribute(272, "class", "detail-list-actions");
				builder.OpenElement(273, "button");
				builder.AddAttribute(274, "class", "btn btn-sm");
				// The variable is declared inside the loop body, so each button's lambda targets
				// its own assignment.
				builder.AddAttribute(275, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => this.ToggleResultsAsync(a)));
				builder.AddContent(276, this.viewingResultsForId == a.Id ? "Hide results" : "Results");
				builder.CloseElement();
				builder.AddMarkupContent(277, "\n");
				builder.OpenElement(278, "button");
				builder.AddAttribute(279, "class", "btn btn-sm");
				builder.AddAttribute(280, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => this.ViewReportAsync(a)));
				builder.AddContent(281, "Report");
				builder.CloseElement();
				builder.CloseElement();
				builder.CloseElement();

				// The results panel is added as an extra li straight after the open assignment's
				// row.
				if (this.viewingResultsForId == a.Id)
				{
					this.RenderResults(builder, a);
				}
			}

			builder.CloseElement();
		}

		builder.CloseElement();
		builder.CloseElement();
	}

	/// <summary>
	/// Shows, in priority order, the load error, a skeleton, or the header with PDF export plus
	/// either a "no students" hint or the results table.
	/// </summary>
	private void RenderResults(RenderTreeBuilder builder, AtcTrainer.Contracts.Assignments.AssignmentDto a)
	{
		builder.OpenElement(282, "li");
		builder.AddAttribute(283, "class", "detail-subpanel-item");
		builder.OpenElement(284, "div");
		builder.AddAttribute(285, "class", "detail-subpanel");
		if (this.resultsLoadError is not null)
		{
			builder.OpenElement(286, "div");
			builder.AddAttribute(287, "class", "alert alert-error");
			builder.AddAttribute(288, "role", "alert");
			builder.AddContent(289, this.resultsLoadError);
			builder.CloseElement();
		}
		else if (this.currentResults is null)
		{
			builder.OpenComponent<ListSkeleton>(290);
			builder.AddComponentParameter(291, "Rows", 4);
			builder.AddComponentParameter(292, "Label", "Loading results…");
			builder.CloseComponent();
		}
		else
		{
			builder.OpenElement(293, "div");
			builder.AddAttribute(294, "class", "card-header");
			builder.AddMarkupContent(295, "<div class=\"panel-title\">Results</div>\n");
			builder.OpenElement(296, "a");
			builder.AddAttribute(297, "class", "btn btn-sm btn-primary");
			builder.AddAttribute(298, "href", this.ResultsPdfUrl(a.Id));
			builder.AddContent(299, "Export PDF");
			builder.CloseElement();
			builder.CloseElement();

			if (this.currentResults.Students.Count == 0)
			{
				builder.AddMarkupContent(300, "<p class=\"field-hint\">No students on this class yet.</p>");
			}
			else
			{
				// Columns follow the scenarios' Sequence order, whatever order the API returned
				// them in.
				var orderedScenarios = this.currentResults.Scenarios.OrderBy(s => s.Sequence).ToList();

				builder.OpenComponent<DataTable<AtcTrainer.Contracts.Assignments.StudentAssignmentResultDto>>(301);
				builder.AddComponentParameter(302, "Items", (IReadOnlyList<AtcTrainer.Contracts.Assignments.StudentAssignmentResultDto>)this.currentResults.Students);
				builder.AddComponentParameter(303, "Caption", "Results for " + a.Name);
				builder.AddComponentParameter(304, "ShowCount", false);
				// Rows are keyed by user id so the table can track students across re-renders.
				builder.AddComponentParameter(305, "RowKey", new Func<AtcTrainer.Contracts.Assignments.StudentAssignmentResultDto, object>(x => x.UserId));
				builder.AddAttribute(306, "Columns", (RenderFragment)(columns => RenderResultColumns(columns, orderedScenarios)));
				builder.CloseComponent();
			}
		}

		builder.CloseElement();
		builder.CloseElement();
	}

	/// <summary>
	/// Builds the table columns: Student first, then one per ordered scenario, then Total and
	/// Completed.
	/// </summary>
	private static void RenderResultColumns(
		RenderTreeBuilder builder,
		List<AtcTrainer.Contracts.Assignments.AssignmentScenarioDto> orderedScenarios)
	{
		builder.OpenComponent<DataColumn<AtcTrainer.Contracts.Assignments.StudentAssignmentResultDto>>(307);
		builder.AddComponentParameter(308, "Title", "Student");
		builder.AddComponentParameter(309, "Value", new Func<AtcTrainer.Contracts.Assignments.StudentAssignmentResultDto, object>(x => x.DisplayName));
		builder.CloseComponent();

		foreach (var scenario in orderedScenarios)
		{
			builder.OpenComponent<DataColumn<AtcTrainer.Contracts.Assignments.StudentAssignmentResultDto>>(310);
			// Sequence is zero-based, so a scenario with Sequence 0 named "Approach" is titled "#1
			// Approach".
			builder.AddComponentParameter(311, "Title", $"#{scenario.Sequence + 1} {scenario.ScenarioName}");
			builder.AddComponentParameter(312, "Value", new Func<AtcTrainer.Contracts.Assignments.StudentAssignmentResultDto, object>(student =>
				FormatScenarioResult(student.ScenarioResults.FirstOrDefault(x => x.AssignmentScenarioId == scenario.Id))));
			builder.CloseComponent();
		}

		builder.OpenComponent<DataColumn<AtcTrainer.Contracts.Assignments.StudentAssignmentResultDto>>(313);
		builder.AddComponentParameter(314, "Title", "Total");
		builder.AddComponentParameter(315, "Value", new Func<AtcTrainer.Contracts.Assignments.StudentAssignmentResultDto, object>(x => FormatTotal(x)));
		builder.CloseComponent();
		builder.AddMarkupContent(316, "\n");
		builder.OpenComponent<DataColumn<AtcTrainer.Contracts.Assignments.StudentAssignmentResultDto>>(317);
		builder.AddComponentParameter(318, "Title", "Completed");
		builder.AddComponentParameter(319, "Value", new Func<AtcTrainer.Contracts.Assignments.StudentAssignmentResultDto, object>(x => FormatCompleted(x)));
		builder.CloseComponent();
	}

	/// <summary>
	/// Each input is rendered through FormField's RenderFragment&lt;FormFieldContext&gt;, with the
	/// context's attributes spread onto the control.
	/// </summary>
	private void RenderForm(RenderTreeBuilder builder)
	{
		builder.OpenElement(89, "div");
		builder.AddAttribute(90, "class", "card form-card");
		builder.OpenElement(91, "div");
		builder.AddAttribute(92, "class", "panel-title");
		builder.AddContent(93, this.editingId is null ? "New class" : "Edit class");
		builder.CloseElement();
		if (this.curricula is not null && this.curricula.Count == 0)
		{
			builder.AddMarkupContent(94, "<p class=\"field-hint\">No curricula yet — you can create a class now and attach a curriculum once you've built one.</p>");
		}

		builder.OpenElement(95, "div");
		builder.AddAttribute(96, "class", "field-row");

		builder.OpenComponent<FormField>(97);
		builder.AddComponentParameter(98, "Label", "Name");
		RenderFragment<FormFieldContext> nameField = context => field =>
		{
			field.OpenElement(100, "input");
			field.AddAttribute(101, "class", "input");
			field.AddMultipleAttributes(102, context.Attributes);
			// The usual Blazor two-way binding: the value is formatted in, the onchange binder
			// writes the new text back, and SetUpdatesAttributeName marks "value" as updated by
			// the element itself.
			field.AddAttribute(103, "value", BindConverter.FormatValue(this.form.Name));
			field.AddAttribute(104, "onchange", EventCallback.Factory.CreateBinder(this, value => this.form.Name = value!, this.form.Name));
			field.SetUpdatesAttributeName("value");
			field.CloseElement();
		};
		builder.AddAttribute(99, "ChildContent", nameField);
		builder.CloseComponent();
		builder.AddMarkupContent(105, "\n");

		builder.OpenComponent<FormField>(106);
		builder.AddComponentParameter(107, "Label", "Description");
		RenderFragment<FormFieldContext> descriptionField = context => field =>
		{
			field.OpenElement(109, "input");
			field.AddAttribute(110, "class", "input");
			field.AddAttribute(111, "placeholder", "optional");
			field.AddMultipleAttributes(112, context.Attributes);
			field.AddAttribute(113, "value", BindConverter.FormatValue(this.form.Description));
			field.AddAttribute(114, "onchange", EventCallback.Factory.CreateBinder(this, value => this.form.Description = value!, this.form.Description));
			field.SetUpdatesAttributeName("value");
			field.CloseElement();
		};
		builder.AddAttribute(108, "ChildContent", descriptionField);
		builder.CloseComponent();
		builder.CloseElement();
		builder.AddMarkupContent(115, "\n");

		builder.OpenElement(116, "div");
		builder.AddAttribute(117, "class", "field-row");

		builder.OpenComponent<FormField>(118);
		builder.AddComponentParameter(119, "Label", "Start date");
		RenderFragment<FormFieldContext> startDateField = context => field =>
		{
			field.OpenElement(121, "input");
			field.AddAttribute(122, "type", "date");
			field.AddAttribute(123, "class", "input");
			field.AddMultipleAttributes(124, context.Attributes);
			// HTML date inputs exchange values as yyyy-MM-dd, so formatting and parsing use that
			// pattern with the invariant culture to stay independent of the user's locale.
			field.AddAttribute(125, "value", BindConverter.FormatValue(this.form.StartDate, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture));
			field.AddAttribute(126, "onchange", EventCallback.Factory.CreateBinder(this, value => this.form.StartDate = value, this.form.StartDate, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture));
			field.SetUpdatesAttributeName("value");
			field.CloseElement();
		};
		builder.AddAttribute(120, "ChildContent", startDateField);
		builder.CloseComponent();
		builder.AddMarkupContent(127, "\n");

		builder.OpenComponent<FormField>(128);
		builder.AddComponentParameter(129, "Label", "State");
		RenderFragment<FormFieldContext> stateField = context => field =>
		{
			field.OpenElement(131, "select");
			field.AddAttribute(132, "class", "input");
			field.AddMultipleAttributes(133, context.Attributes);
			field.AddAttribute(134, "value", BindConverter.FormatValue(this.form.State));
			// Option values are the enum names, which the enum binder parses back into
			// AtcClassState on change.
			field.AddAttribute(135, "onchange", EventCallback.Factory.CreateBinder(this, (AtcClassState value) => this.form.State = value, this.form.State));
			field.SetUpdatesAttributeName("value");
			foreach (var state in Enum.GetValues<AtcClassState>())
			{
				field.OpenElement(136, "option");
				field.AddAttribute(137, "value", state);
				field.AddContent(138, state);
				field.CloseElement();
			}

			field.CloseElement();
		};
		builder.AddAttribute(130, "ChildContent", stateField);
		builder.CloseComponent();
		builder.AddMarkupContent(139, "\n");

		builder.OpenComponent<FormField>(140);
		builder.AddComponentParameter(141, "Label", "Curriculum");
		RenderFragment<FormFieldContext> curriculumField = context => field =>
		{
			field.OpenElement(143, "select");
			field.AddAttribute(144, "class", "input");
			field.AddAttribute(145, "value", this.form.CurriculumId?.ToString() ?? "");
			field.AddAttribute(146, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
			{
				// Anything that is not a Guid, such as the empty "none" choice, leaves the class
				// without a curriculum.
				this.form.CurriculumId = Guid.TryParse(e.Value?.ToString(), out var id) ? id : null;
			}));
			field.AddMultipleAttributes(147, context.Attributes);
			field.OpenElement(148, "option");
			field.AddAttribute(149, "value");
			field.AddMarkupContent(150, "— none yet —");
			field.CloseElement();
			foreach (var curriculum in this.curricula ?? [])
			{
				field.OpenElement(151, "option");
				field.AddAttribute(152, "value", curriculum.Id);
				field.AddContent(153, curriculum.Name);
				field.CloseElement();
			}

			field.CloseElement();
		};
		builder.AddAttribute(142, "ChildContent", curriculumField);
		builder.CloseComponent();
		builder.CloseElement();
		builder.AddMarkupContent(154, "\n");

		builder.OpenElement(155, "div");
		builder.AddAttribute(156, "class", "field");
		builder.AddMarkupContent(157, "<label>Students</label>");
		// The hint replaces the picker only once members has loaded and no one qualifies through
		// StudentOptions.
		if (this.members is not null && this.StudentOptions.Count == 0)
		{
			builder.AddMarkupContent(158, "<p class=\"field-hint\">Your organization has no student members yet — a system administrator adds users to your organization.</p>");
		}
		else
		{
			builder.OpenComponent<MultiSelect>(159);
			builder.AddComponentParameter(160, "Options", this.StudentOptions);
			// The form's own set is handed to the picker; SaveAsync later sends the contents of
			// this same set.
			builder.AddComponentParameter(161, "Selected", this.form.MemberIds);
			builder.AddComponentParameter(162, "Placeholder", "Search students…");
			builder.CloseComponent();
		}

		builder.CloseElement();

		if (this.saveError is not null)
		{
			builder.OpenElement(163, "div");
			builder.AddAttribute(164, "class", "alert alert-error form-alert");
			builder.AddAttribute(165, "role", "alert");
			builder.AddContent(166, this.saveError);
			builder.CloseElement();
		}

		builder.OpenElement(167, "div");
		builder.AddAttribute(168, "class", "form-actions");
		builder.OpenElement(169, "button");
		builder.AddAttribute(170, "class", "btn btn-primary");
		// Saving keeps the form open on failure and shows saveError above these buttons.
		builder.AddAttribute(171, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, this.SaveAsync));
		builder.AddContent(172, "Save class");
		builder.CloseElement();
		builder.AddMarkupContent(173, "\n");
		builder.OpenElement(174, "button");
		builder.AddAttribute(175, "class", "btn");
		builder.AddAttribute(176, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, this.CancelForm));
		builder.AddContent(177, "Cancel");
		builder.CloseElement();
		builder.CloseElement();
		builder.CloseElement();
	}

	/// <summary>
	/// Draws the ruleset picker first so it stays usable while the report loads or after an error;
	/// error and loading both return early.
	/// </summary>
	private void RenderReport(RenderTreeBuilder builder, Guid assignmentId)
	{
		builder.OpenComponent<FormField>(333);
		builder.AddComponentParameter(334, "Label", "Grade against ruleset");
		builder.AddComponentParameter(335, "Class", "report-ruleset-picker");
		// The hint names the ruleset the loaded report was scored against, and is omitted while
		// loading.
		builder.AddComponentParameter(336, "Hint", this.currentReport is null ? null : "Currently scored against: " + this.currentReport.RuleSetName);
		RenderFragment<FormFieldContext> ruleSetField = context => field =>
		{
			field.OpenElement(338, "select");
			field.AddAttribute(339, "class", "input");
			field.AddAttribute(340, "value", this.reportRuleSetId?.ToString() ?? "");
			// Changing the choice re-requests the report, passing the dialog's assignment id.
			field.AddAttribute(341, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => this.OnReportRuleSetChangedAsync(assignmentId, e)));
			field.AddMultipleAttributes(342, context.Attributes);
			field.OpenElement(343, "option");
			// The value-less "Default" option yields no Guid, so the report falls back to the
			// assignment's pinned ruleset.
			field.AddAttribute(344, "value");
			field.AddContent(345, "Default");
			field.CloseElement();
			foreach (var ruleSet in this.ruleSets ?? [])
			{
				field.OpenElement(346, "option");
				field.AddAttribute(347, "value", ruleSet.Id);
				field.AddContent(348, ruleSet.Name);
				field.AddContent(349, ruleSet.IsSystemDefault ? " (system default)" : "");
				field.CloseElement();
			}

			field.CloseElement();
		};
		builder.AddAttribute(337, "ChildContent", ruleSetField);
		builder.CloseComponent();

		if (this.reportLoadError is not null)
		{
			builder.OpenElement(350, "div");
			builder.AddAttribute(351, "class", "alert alert-error");
			builder.AddAttribute(352, "role", "alert");
			builder.AddContent(353, this.reportLoadError);
			builder.CloseElement();
			return;
		}

		if (this.currentReport is null)
		{
			builder.OpenComponent<ListSkeleton>(354);
			builder.AddComponentParameter(355, "Rows", 4);
			builder.AddComponentParameter(356, "Label", "Loading report…");
			builder.CloseComponent();
			return;
		}

		// A student counts as attempted when they issued any command, scored non-zero, or drew any
		// finding; a student with zero commands, a 0 score and no findings is left out.
		var attempted = this.currentReport.Students.Count(s =>
			s.Breakdown.Metrics.CommandCount > 0
			|| s.Breakdown.TotalScore != 0d
			|| s.Breakdown.Categories.Any(cat => cat.Findings.Count > 0));

		// The aggregate always renders, even with no students; the empty state below then follows
		// it.
		builder.AddMarkupContent(357, "<div class=\"panel-title\">Class Aggregate</div>\n");
		builder.OpenElement(358, "p");
		builder.AddAttribute(359, "class", "field-hint");
		builder.AddMarkupContent(360, "\nAveraged across ");
		builder.AddContent(361, attempted);
		builder.AddMarkupContent(362, "\nof ");
		builder.AddContent(363, this.currentReport.Students.Count);
		builder.AddMarkupContent(364, " students who attempted at least one scenario.\n");
		builder.CloseElement();
		builder.AddMarkupContent(365, "\n");
		builder.OpenComponent<ScoreBreakdownView>(366);
		builder.AddComponentParameter(367, "Breakdown", this.currentReport.ClassAggregate);
		builder.AddComponentParameter(368, "ShowFindingDetail", false);
		builder.CloseComponent();

		if (this.currentReport.Students.Count == 0)
		{
			builder.OpenComponent<EmptyState>(369);
			builder.AddComponentParameter(370, "Title", "No students on this class yet.");
			builder.AddComponentParameter(371, "Body", "Add students from the class's Edit form.");
			builder.CloseComponent();
		}

		// One section per student, each with the full breakdown, whereas the aggregate hides
		// finding detail.
		foreach (var student in this.currentReport.Students)
		{
			builder.OpenElement(372, "div");
			builder.AddAttribute(373, "class", "report-student-section");
			builder.OpenElement(374, "div");
			builder.AddAttribute(375, "class", "panel-title");
			builder.AddContent(376, student.DisplayName);
			builder.CloseElement();
			builder.AddMarkupContent(377, "\n");
			builder.OpenComponent<ScoreBreakdownView>(378);
			builder.AddComponentParameter(379, "Breakdown", student.Breakdown);
			builder.CloseComponent();
			builder.CloseElement();
		}
	}

	protected override void OnParametersSet()
	{
		// Runs on the first parameter set and on every route parameter change, so the URL is
		// applied before rendering.
		this.SyncWithUrl();
	}

	// The address decides what's showing: the dedicated creation URL opens a blank form, and
	// moving to another class (or off the dedicated URL) backs out of any form in progress.
	private void SyncWithUrl()
	{
		// Any address other than the create URL closes the form, so navigating to another class
		// abandons an unsaved edit.
		this.showForm = this.IsCreateUrl;
		if (this.showForm)
		{
			this.editingId = null;
			this.editingVersion = null;
			// A fresh model with today's date, so nothing from a previous edit leaks into a new
			// class.
			this.form = new ClassFormModel { StartDate = this.Today };
			this.saveError = null;
		}

		// The inline results panel closes on every sync, including a move to another class, whose
		// assignments differ.
		this.viewingResultsForId = null;
		this.currentResults = null;

		var currentId = this.SelectedId;
		var loadedId = this.detail?.Class.Id;

		// Loads only when the URL names a class other than the loaded detail. This runs without
		// being awaited, since LoadDetailAsync re-renders on its own; LoadAsync repeats the same
		// check after the lists arrive.
		if (currentId is not null && currentId != loadedId)
		{
			_ = this.LoadDetailAsync();
		}
	}

	/// <summary>
	/// LocationChanged can fire outside the renderer's synchronization context, so the sync and
	/// re-render are marshalled through InvokeAsync.
	/// </summary>
	private void OnLocationChanged(object? sender, LocationChangedEventArgs e)
	{
		_ = this.InvokeAsync(() =>
		{
			this.SyncWithUrl();
			this.StateHasChanged();
		});
	}

	/// <summary>Loads the selected class's detail (assignments and per-student results).</summary>
	private async Task LoadDetailAsync()
	{
		// The id is captured before the await so the response can be checked against the selection
		// that is current when it arrives.
		var id = this.SelectedId;
		if (id is null)
		{
			return;
		}

		this.detailLoadError = null;

		try
		{
			var result = await this.OrgClient.GetClassAsync(id.Value);

			// If the user moved to another class while this request ran, the late result is
			// dropped rather than overwriting newer state.
			if (this.SelectedId == id)
			{
				this.detail = result;
			}
		}
		catch (Exception ex)
		{
			// The message gets a prefix so it reads clearly inside the assignments section.
			this.detailLoadError = "Could not load this class: " + ApiProblem.Describe(ex);
		}

		// Re-renders through InvokeAsync because SyncWithUrl starts this load without awaiting it.
		await this.InvokeAsync(this.StateHasChanged);
	}

	/// <summary>
	/// Sets the form's default date, subscribes to navigation, and registers persistence before any
	/// await. It then either restores state or checks permissions and loads.
	/// </summary>
	protected override async Task OnInitializedAsync()
	{
		this.form.StartDate = this.Today;
		this.Nav.LocationChanged += this.OnLocationChanged;
		this.persistingSubscription =
			this.ApplicationState.RegisterOnPersisting(this.PersistLoadedState);

		if (this.TryRestoreFromPersistedState())
		{
			// Rebuild the filter groups immediately (instead of waiting for LoadAsync) so they're
			// available the first time the component renders.
			this.BuildFilterGroups();
			return;
		}

		try
		{
			var me = await this.AccountClient.GetMeAsync();
			// Permissions are fetched only for users who may manage organization content; a null
			// permission list counts as empty.
			var permissions = me?.CanManageOrganizationContent == true
				? await this.AccountClient.GetPermissionsAsync() ?? []
				: new List<string>();
			// Access needs the exact "classes.manage" entry.
			this.canManageClasses = permissions.Contains("classes.manage");
		}
		catch (Exception)
		{
			// Any failure while checking permissions is treated as no access, showing the
			// admin-required notice.
			this.canManageClasses = false;
		}

		if (this.canManageClasses)
		{
			// The lists load only with access; OnParametersSet has already run SyncWithUrl, which
			// may have started a detail load.
			await this.LoadAsync();
		}
	}

	/// <summary>
	/// Recovers the page state rendered by the prerender and embedded for the client. Returns
	/// <c>true</c> only when every value is present.
	/// </summary>
	private bool TryRestoreFromPersistedState()
	{
		// No flag means nothing was persisted, for example without a prerender, so the caller does
		// a full load.
		if (!this.ApplicationState.TryTakeFromJson<bool>("canManageClasses", out var manage))
		{
			return false;
		}

		this.canManageClasses = manage;

		// A visitor without access had no lists persisted, so the flag alone completes the
		// restore.
		if (!this.canManageClasses)
		{
			return true;
		}

		// All four lists must be present and non-null. If any is not, the partial restore is abandoned and
		// OnInitializedAsync loads everything again, so the page never mixes restored and missing
		// data.
		if (!this.ApplicationState.TryTakeFromJson<List<AtcTrainer.Contracts.Classes.AtcClassDto>>(
				"classes", out var classes) ||
			!this.ApplicationState.TryTakeFromJson<List<AtcTrainer.Contracts.Curricula.CurriculumDto>>(
				"curricula", out var curricula) ||
			!this.ApplicationState.TryTakeFromJson<List<AtcTrainer.Contracts.Classes.OrganizationMemberDto>>(
				"members", out var members) ||
			!this.ApplicationState.TryTakeFromJson<List<AtcTrainer.Contracts.RuleSets.RuleSetSummaryDto>>(
				"ruleSets", out var ruleSets) ||
			classes is null || curricula is null || members is null || ruleSets is null)
		{
			return false;
		}

		this.classes = classes;
		this.curricula = curricula;
		this.members = members;
		this.ruleSets = ruleSets;
		return true;
	}

	/// <summary>
	/// Writes the same keys TryRestoreFromPersistedState reads, and the four lists only when access
	/// was granted, matching the restore's early return.
	/// </summary>
	private Task PersistLoadedState()
	{
		this.ApplicationState.PersistAsJson("canManageClasses", this.canManageClasses);
		if (this.canManageClasses)
		{
			this.ApplicationState.PersistAsJson("classes", this.classes);
			this.ApplicationState.PersistAsJson("curricula", this.curricula);
			this.ApplicationState.PersistAsJson("members", this.members);
			this.ApplicationState.PersistAsJson("ruleSets", this.ruleSets);
		}

		return Task.CompletedTask;
	}

	/// <summary>
	/// Unhooks the navigation handler so location changes no longer reach a disposed component.
	/// </summary>
	public void Dispose()
	{
		this.Nav.LocationChanged -= this.OnLocationChanged;
		this.persistingSubscription.Dispose();
	}

	/// <summary>
	/// Starts all four requests before awaiting any, so they run concurrently. Classes are awaited
	/// first and rendered at once, letting the list appear before the other lists arrive.
	/// </summary>
	private async Task LoadAsync()
	{
		try
		{
			var listTask = this.OrgClient.GetClassesAsync();
			var curriculaTask = this.OrgClient.GetCurriculaAsync();
			var membersTask = this.OrgClient.GetMembersAsync();
			var ruleSetsTask = this.SessionsClient.GetRuleSetSummariesAsync();
			this.classes = await listTask;
			this.StateHasChanged();
			this.curricula = await curriculaTask;
			this.members = await membersTask;
			this.ruleSets = await ruleSetsTask;
			this.BuildFilterGroups();
			// Reached only when all four requests succeed; a failure keeps earlier values for the
			// lists not yet assigned and skips rebuilding the filter groups.
			this.loadError = null;
		}
		catch (Exception ex)
		{
			this.loadError = ApiProblem.Describe(ex);
		}

		// Runs even after a failure, so a selected class whose detail is missing or belongs to
		// another class still gets loaded.
		if (this.SelectedId is not null && this.SelectedId != this.detail?.Class.Id)
		{
			await this.LoadDetailAsync();
		}
	}

	/// <summary>
	/// Copies the class into a fresh form without changing the URL; the stored version goes out
	/// with the update.
	/// </summary>
	private void StartEdit(AtcTrainer.Contracts.Classes.AtcClassDto c)
	{
		this.editingId = c.Id;
		this.editingVersion = c.Version;
		this.form = new ClassFormModel
		{
			Name = c.Name,
			Description = c.Description ?? "",
			StartDate = c.StartDate,
			State = c.State,
			CurriculumId = c.CurriculumId,
			MemberIds = c.Members.Select(m => m.UserId.ToString()).ToHashSet(),
		};
		this.saveError = null;
		this.showForm = true;
	}

	private void CancelForm()
	{
		this.showForm = false;
		this.editingId = null;
		this.editingVersion = null;
		// Only the create form has its own address; an edit just hides the form and leaves the
		// class selected.
		if (this.IsCreateUrl)
		{
			this.Nav.NavigateTo("/organization/classes");
		}
	}

	private async Task SaveAsync()
	{
		this.saveError = null;
		// A blank description is sent as null; member ids come back from string form with
		// Guid.Parse.
		var body = new AtcTrainer.Contracts.Classes.UpsertAtcClassRequest(
			this.form.Name,
			string.IsNullOrWhiteSpace(this.form.Description) ? null : this.form.Description,
			this.form.StartDate,
			this.form.State,
			this.form.CurriculumId,
			this.form.MemberIds.Select(Guid.Parse).ToList());
		System.Net.Http.HttpResponseMessage response;
		try
		{
			// An update sends the version captured by StartEdit, while a create has no version.
			response = this.editingId is { } id
				? await this.OrgClient.UpdateClassAsync(id, body, version: this.editingVersion)
				: await this.OrgClient.CreateClassAsync(body);
		}
		catch (Exception ex)
		{
			this.saveError = ApiProblem.Describe(ex);
			return;
		}

		if (response.IsSuccessStatusCode)
		{
			// Read before editingId is cleared below, so the toast and navigation know which kind
			// of save this was.
			var creating = this.editingId is null;
			this.Toasts.Success(
				creating
					? $"Created class {this.form.Name}."
					: $"Saved class {this.form.Name}.");
			this.showForm = false;
			this.editingId = null;
			this.editingVersion = null;
			// Clearing the detail forces the selected class's assignments to be fetched again by
			// LoadAsync.
			this.detail = null;
			if (creating)
			{
				this.Nav.NavigateTo("/organization/classes");
			}

			await this.LoadAsync();
		}
		else
		{
			// A non-success response keeps the form open with the server's message.
			this.saveError = await ApiProblem.ReadMessageAsync(response);
		}
	}

	private async Task ConfirmDeleteAsync()
	{
		if (this.pendingDelete is null)
		{
			return;
		}

		var target = this.pendingDelete;
		// Cleared before the request so the confirmation dialog closes whatever the outcome.
		this.pendingDelete = null;
		System.Net.Http.HttpResponseMessage response;
		try
		{
			// Sends the version from the list DTO that was shown in the dialog.
			response = await this.OrgClient.DeleteClassAsync(target.Id, version: target.Version);
		}
		catch (Exception ex)
		{
			this.loadError = ApiProblem.Describe(ex);
			return;
		}

		if (response.IsSuccessStatusCode)
		{
			// Leaves the class's address only if the deleted class is the one shown; otherwise the
			// selection stays.
			if (this.SelectedId == target.Id)
			{
				this.Nav.NavigateTo("/organization/classes");
			}

			this.detail = null;
			this.Toasts.Success($"Deleted class {target.Name}.");
			await this.LoadAsync();
		}
		else
		{
			this.loadError = await ApiProblem.ReadMessageAsync(response);
		}
	}

	/// <summary>
	/// Falls back to Guid.Empty when SelectedId is null; the results panel that uses it appears
	/// only inside a selected class's detail.
	/// </summary>
	private string ResultsPdfUrl(Guid assignmentId) =>
		this.OrgClient.ClassAssignmentResultsPdfUrl(this.SelectedId ?? Guid.Empty, assignmentId);

	/// <summary>Toggles the inline results panel under a derived assignment row.</summary>
	private async Task ToggleResultsAsync(AtcTrainer.Contracts.Assignments.AssignmentDto a)
	{
		// A second click on the open row closes its panel without any request.
		if (this.viewingResultsForId == a.Id)
		{
			this.viewingResultsForId = null;
			this.currentResults = null;
			return;
		}

		// Opening a row replaces any other open panel; clearing the results shows the skeleton
		// until the request finishes.
		this.viewingResultsForId = a.Id;
		this.currentResults = null;
		this.resultsLoadError = null;

		try
		{
			this.currentResults = await this.OrgClient.GetClassAssignmentResultsAsync(
				this.SelectedId ?? Guid.Empty, a.Id);
		}
		catch (Exception ex)
		{
			this.resultsLoadError = ApiProblem.Describe(ex);
		}
	}

	/// <summary>Total score rendered with an explicit sign (+/-) so it reads as a score change.</summary>
	private static string FormatTotal(AtcTrainer.Contracts.Assignments.StudentAssignmentResultDto x) =>
		x.TotalScore.ToString("+0;-0;0");

	/// <summary>Completion cell: a check mark once every scenario is complete, blank otherwise.</summary>
	private static string FormatCompleted(AtcTrainer.Contracts.Assignments.StudentAssignmentResultDto x) =>
		x.CompletedAll ? "✓" : "";

	/// <summary>Formats one per-scenario result cell: best score plus attempt count, or a dash.</summary>
	private static string FormatScenarioResult(AtcTrainer.Contracts.Assignments.ScenarioResultDto? r) =>
		r is { AttemptCount: not 0 }
			? $"{r.BestScore:+0;-0;0} ({r.AttemptCount}x)"
			: "—";

	/// <summary>Opens the report dialog for one derived assignment, covering all its students.</summary>
	private async Task ViewReportAsync(AtcTrainer.Contracts.Assignments.AssignmentDto a)
	{
		// Each opening starts from the pinned ruleset by clearing any override left from a
		// previous report.
		this.reportForAssignmentId = a.Id;
		this.reportAssignmentName = a.Name;
		this.reportRuleSetId = null;
		await this.LoadReportAsync(a.Id);
	}

	private async Task LoadReportAsync(Guid assignmentId)
	{
		// Clearing both first makes RenderReport show the loading skeleton, and removes an old
		// error when the ruleset changes.
		this.currentReport = null;
		this.reportLoadError = null;
		try
		{
			this.currentReport = await this.OrgClient.GetClassAssignmentReportAsync(
				this.SelectedId ?? Guid.Empty, assignmentId, this.reportRuleSetId);
		}
		catch (Exception ex)
		{
			this.reportLoadError = "Could not load the report: " + ApiProblem.Describe(ex);
		}
	}

	private async Task OnReportRuleSetChangedAsync(Guid assignmentId, ChangeEventArgs e)
	{
		// An empty or invalid selection clears the override, returning to the assignment's pinned
		// ruleset.
		this.reportRuleSetId = Guid.TryParse(e.Value?.ToString(), out var ruleSetId) ? ruleSetId : null;
		await this.LoadReportAsync(assignmentId);
	}

	/// <summary>
	/// Includes the override so the downloaded PDF matches the ruleset chosen in the dialog.
	/// </summary>
	private string ReportDownloadUrl(Guid assignmentId) =>
		this.OrgClient.ClassAssignmentReportPdfUrl(this.SelectedId ?? Guid.Empty, assignmentId, this.reportRuleSetId);

	private void CloseReport()
	{
		// Resets every report field so the next dialog opens fresh.
		this.reportForAssignmentId = null;
		this.currentReport = null;
		this.reportLoadError = null;
		this.reportRuleSetId = null;
	}

	/// <summary>
	/// The values bound by the create/edit class form.
	/// </summary>
	private sealed class ClassFormModel
	{
		/// <summary>
		/// StartDate and State take their type defaults here; SyncWithUrl, OnInitializedAsync and
		/// StartEdit set the start date.
		/// </summary>
		public string Name { get; set; } = "";
		public string Description { get; set; } = "";
		public DateOnly StartDate { get; set; }
		public AtcClassState State { get; set; }
		public Guid? CurriculumId { get; set; }
		/// <summary>
		/// Holds member ids as strings to match the picker's option values; SaveAsync parses each
		/// one back into a Guid.
		/// </summary>
		public HashSet<string> MemberIds { get; set; } = [];
	}

	/// <summary>Renders this page interactively on WebAssembly.</summary>
	private sealed class WebAssemblyRenderModeAttribute : RenderModeAttribute
	{
		/// <summary>
		/// Blazor reads Mode from the attribute placed on Classes to decide that the page runs
		/// interactively in WebAssembly.
		/// </summary>
		public override IComponentRenderMode Mode => RenderMode.InteractiveWebAssembly;
	}
}
