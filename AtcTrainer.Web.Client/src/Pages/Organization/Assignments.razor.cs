/*
 * Runs the organization assignments page: it lists assignments, creates, edits and deletes them,
 * and edits the config overrides stored on each scenario step of an assignment. On start it
 * registers a persistence callback and tries to restore the admin flag and three lists from
 * persisted component state. If that fails, it asks the account API whether the user may manage
 * content, and it loads only for users who may. LoadAsync starts three fetches at once, and every
 * successful save, overrides save or delete runs it again. The edit form and the overrides panel
 * share editingAssignment, and SlotIdFor maps each form slot back to a saved row.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using AtcTrainer.Contracts.Assignments;
using AtcTrainer.Contracts.Me;
using AtcTrainer.Contracts.RuleSets;
using AtcTrainer.Contracts.Scenarios;
using AtcTrainer.Web.Client.Services;
using AtcTrainer.Web.Client.Services.Api;
using AtcTrainer.Web.Client.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace AtcTrainer.Web.Client.Pages.Organization;

[Authorize]
[Route("/organization/assignments")]
public partial class Assignments : IDisposable
{
    /// <summary>
    /// Carries the loaded lists across the persisting step so that the next render can restore them
    /// instead of fetching again.
    /// </summary>
    [Inject] private PersistentComponentState ApplicationState { get; set; } = default!;
    [Inject] private IToastService Toasts { get; set; } = default!;
    [Inject] private IWorldEditorApi WorldClient { get; set; } = default!;
    [Inject] private IOrganizationApi OrgClient { get; set; } = default!;
    [Inject] private ISessionsApi SessionsClient { get; set; } = default!;
    [Inject] private IAccountApi AccountClient { get; set; } = default!;

    /// <summary>
    /// Gates everything: when false the lists stay null and LoadAsync is never called.
    /// </summary>
    private bool isOrgAdmin;
    private List<AssignmentDto>? assignments;
    private List<ScenarioDto>? scenarios;
    private List<RuleSetSummaryDto>? ruleSets;

    private bool showForm;
    /// <summary>
    /// Null means the form is in create mode; SaveAsync and its toast both branch on it.
    /// </summary>
    private Guid? editingId;
    private string? editingVersion;
    /// <summary>
    /// Kept from StartEdit so that slots and overrides can be mapped to saved scenario rows.
    /// </summary>
    private AssignmentDto? editingAssignment;
    private AssignmentFormModel form = new();
    private string? loadError;
    private string? saveError;

    // Per-scenario config overrides panel, one scenario at a time.
    private Guid? openOverridesForId;
    /// <summary>
    /// An unsaved copy that the SetOverride methods replace; it is sent only by SaveOverridesAsync.
    /// </summary>
    private SimConfigOverridesDto? draftOverrides;
    private string? overridesSaveError;

    private string filterText = "";

    private PersistingComponentStateSubscription persistingSubscription;

    protected override async Task OnInitializedAsync()
    {
        // Registered before the restore attempt so that every path, including early returns, can
        // persist state; Dispose releases it.
        persistingSubscription = ApplicationState.RegisterOnPersisting(PersistLoadedState);

        if (TryRestoreFromPersistedState())
        {
            return;
        }

        try
        {
            // Any failure of the account lookup is treated as not being an admin, so nothing
            // further loads.
            var me = await AccountClient.GetMeAsync();
            isOrgAdmin = me?.CanManageOrganizationContent == true;
        }
        catch (Exception)
        {
            isOrgAdmin = false;
        }

        if (!isOrgAdmin)
        {
            return;
        }

        await LoadAsync();
    }

    private bool TryRestoreFromPersistedState()
    {
        // No persisted flag means nothing was saved earlier, so the caller does a full load.
        if (!ApplicationState.TryTakeFromJson("isOrgAdmin", out bool admin))
        {
            return false;
        }

        isOrgAdmin = admin;
        if (!isOrgAdmin)
        {
            // For a non-admin the flag alone is the whole restored state.
            return true;
        }

        // All three lists must restore together; if any one is missing or null, fall through to a full
        // reload instead of showing a partly filled page. The isOrgAdmin key has already been
        // taken by then, and the reload fetches it again.
        if (!ApplicationState.TryTakeFromJson("assignments", out List<AssignmentDto>? a) ||
            !ApplicationState.TryTakeFromJson("scenarios", out List<ScenarioDto>? s) ||
            !ApplicationState.TryTakeFromJson("ruleSets", out List<RuleSetSummaryDto>? rs) ||
            a is null || s is null || rs is null)
        {
            return false;
        }

        assignments = a;
        scenarios = s;
        ruleSets = rs;
        return true;
    }

    private Task PersistLoadedState()
    {
        // The lists are written only for admins, matching the restore, which reads them only when
        // the flag is true.
        ApplicationState.PersistAsJson("isOrgAdmin", isOrgAdmin);
        if (isOrgAdmin)
        {
            ApplicationState.PersistAsJson("assignments", assignments);
            ApplicationState.PersistAsJson("scenarios", scenarios);
            ApplicationState.PersistAsJson("ruleSets", ruleSets);
        }

        return Task.CompletedTask;
    }

    public void Dispose()
    {
        persistingSubscription.Dispose();
    }

    private async Task LoadAsync()
    {
        try
        {
            // All three requests start before any await, so they run concurrently.
            var assignmentsTask = OrgClient.GetAssignmentsAsync();
            var scenariosTask = WorldClient.GetScenariosAsync();
            var ruleSetsTask = SessionsClient.GetRuleSetSummariesAsync();

            assignments = await assignmentsTask;
            // Renders as soon as assignments arrive; until scenarios land, ScenarioName shows
            // "(unknown)".
            StateHasChanged();

            scenarios = await scenariosTask;
            ruleSets = await ruleSetsTask;
            // Cleared only when all three fetches succeed; after a failure, lists from an earlier
            // load keep their old values.
            loadError = null;
        }
        catch (Exception ex)
        {
            loadError = ApiProblem.Describe(ex);
        }
    }

    /// <summary>
    /// Falls back to "(unknown)" both before scenarios load and for ids missing from the list.
    /// </summary>
    private string ScenarioName(Guid id) =>
        scenarios?.FirstOrDefault(s => s.Id == id)?.Name ?? "(unknown)";

    private bool showDiscardConfirm;

    private void ConfirmDiscard()
    {
        showDiscardConfirm = false;
        StartCreate();
    }

    private Task StartCreateAsync()
    {
        // An open form is not replaced silently: the flag asks for confirmation, and
        // ConfirmDiscard then calls StartCreate.
        if (showForm)
        {
            showDiscardConfirm = true;
            return Task.CompletedTask;
        }

        StartCreate();
        return Task.CompletedTask;
    }

    private void StartCreate()
    {
        editingId = null;
        editingVersion = null;
        editingAssignment = null;
        form = new AssignmentFormModel();
        saveError = null;
        // Closes any overrides panel, since it belongs to the previous assignment.
        openOverridesForId = null;
        showForm = true;
    }

    private void StartEdit(AssignmentDto a)
    {
        editingId = a.Id;
        editingVersion = a.Version;
        editingAssignment = a;
        form = new AssignmentFormModel
        {
            Name = a.Name,
            Description = a.Description ?? "",
            RuleSetIdText = a.RuleSetId?.ToString() ?? "",
            Slots = a.Scenarios.OrderBy(s => s.Sequence)
                .Select(s => new SlotRow { ScenarioId = s.ScenarioId })
                .ToList(),
        };
        saveError = null;
        openOverridesForId = null;
        showForm = true;
    }

    private void CancelForm()
    {
        showForm = false;
        openOverridesForId = null;
    }

    /// <summary>
    /// Resolves the AssignmentScenario row id for a form slot. Only valid while
    /// editing (the AssignmentDto still loaded); returns null for a brand-new
    /// assignment or a slot that has not been saved yet.
    /// </summary>
    private Guid? SlotIdFor(int idx)
    {
        // Null also covers a slot with no scenario picked yet.
        if (editingAssignment == null || form.Slots[idx].ScenarioId is not { } scenarioId)
        {
            return null;
        }

        // Matches how Save() sends the scenario id list back: the Nth slot holding a
        // given scenario corresponds to that scenario's Nth row (by sequence) in the
        // persisted assignment.
        int occurrence = form.Slots.Take(idx).Count(slot => slot.ScenarioId == scenarioId);
        return editingAssignment.Scenarios
            .Where(s => s.ScenarioId == scenarioId)
            .OrderBy(s => s.Sequence)
            .Skip(occurrence)
            .Select(s => (Guid?)s.Id)
            .FirstOrDefault();
    }

    private void ToggleOverrides(Guid assignmentScenarioId)
    {
        // Clicking the open row closes the panel; the draft stays but is replaced on the next
        // open.
        if (openOverridesForId == assignmentScenarioId)
        {
            openOverridesForId = null;
            return;
        }

        overridesSaveError = null;
        // Starts from the row's saved overrides, or from an all-null DTO when the row has none or
        // no assignment is being edited.
        draftOverrides = editingAssignment?.Scenarios
            .FirstOrDefault(s => s.Id == assignmentScenarioId)
            ?.ConfigOverrides
            ?? new SimConfigOverridesDto(null, null, null, null, null, null, null, null, null, null, null, null,
                null, null, null, null, null, null, null, null, null, null, null);
        openOverridesForId = assignmentScenarioId;
    }

    /// <summary>
    /// Every setter swaps draftOverrides for whatever apply returns; blank or whitespace input
    /// becomes null, which clears that override.
    /// </summary>
    private void SetOverrideInt(ChangeEventArgs e, Func<SimConfigOverridesDto, int?, SimConfigOverridesDto> apply)
    {
        if (draftOverrides == null)
        {
            return;
        }

        string? raw = e.Value?.ToString();
        int? value = string.IsNullOrWhiteSpace(raw) ? null : int.Parse(raw);
        draftOverrides = apply(draftOverrides, value);
    }

    private void SetOverrideDouble(ChangeEventArgs e, Func<SimConfigOverridesDto, double?, SimConfigOverridesDto> apply)
    {
        if (draftOverrides == null)
        {
            return;
        }

        string? raw = e.Value?.ToString();
        // The invariant culture means a dot is always the decimal separator, whatever the browser
        // locale.
        double? value = string.IsNullOrWhiteSpace(raw) ? null : double.Parse(raw, CultureInfo.InvariantCulture);
        draftOverrides = apply(draftOverrides, value);
    }

    private void SetOverrideBool(ChangeEventArgs e, Func<SimConfigOverridesDto, bool?, SimConfigOverridesDto> apply)
    {
        if (draftOverrides == null)
        {
            return;
        }

        // Only a boxed true counts; any other value, null included, gives false, so this path
        // never stores null.
        bool value = e.Value is true;
        draftOverrides = apply(draftOverrides, value);
    }

    private async Task SaveOverridesAsync(Guid assignmentScenarioId)
    {
        if (editingAssignment == null)
        {
            return;
        }

        overridesSaveError = null;
        HttpResponseMessage response;
        try
        {
            response = await OrgClient.UpdateConfigOverridesAsync(editingAssignment.Id, assignmentScenarioId, draftOverrides);
        }
        catch (Exception ex)
        {
            overridesSaveError = ApiProblem.Describe(ex);
            return;
        }

        if (response.IsSuccessStatusCode)
        {
            AssignmentDto? updated = await response.Content.ReadFromJsonAsync<AssignmentDto>();
            // The server's copy replaces the local one so that later lookups see the saved
            // overrides; if the body is null the old version string is kept.
            editingAssignment = updated;
            editingVersion = updated?.Version ?? editingVersion;
            openOverridesForId = null;
            await LoadAsync();
        }
        else
        {
            overridesSaveError = await ApiProblem.ReadMessageAsync(response);
        }
    }

    private async Task SaveAsync()
    {
        saveError = null;
        // Empty slots are rejected here, and the null-forgiving Value below relies on this check.
        if (form.Slots.Any(slot => slot.ScenarioId == null))
        {
            saveError = "Pick a scenario for every step, or delete the empty ones.";
            return;
        }

        UpsertAssignmentRequest request = new(
            form.Name,
            string.IsNullOrWhiteSpace(form.Description) ? null : form.Description,
            form.RuleSetId,
            form.Slots.Select(slot => slot.ScenarioId!.Value).ToList());

        HttpResponseMessage response;
        try
        {
            // In edit mode the version captured at StartEdit, or updated by an overrides save,
            // goes with the update.
            response = editingId is Guid id
                ? await OrgClient.UpdateAssignmentAsync(id, request, default, editingVersion)
                : await OrgClient.CreateAssignmentAsync(request);
        }
        catch (Exception ex)
        {
            saveError = ApiProblem.Describe(ex);
            return;
        }

        if (response.IsSuccessStatusCode)
        {
            // The form closes only on success; on failure it stays open with the user's input and
            // saveError.
            showForm = false;
            Toasts.Success(editingId is null
                ? $"Created assignment {form.Name}."
                : $"Saved assignment {form.Name}.");
            await LoadAsync();
        }
        else
        {
            saveError = await ApiProblem.ReadMessageAsync(response);
        }
    }

    /// <summary>
    /// Set by RequestDelete and used at most once by ConfirmDeleteAsync.
    /// </summary>
    private AssignmentDto? pendingDelete;

    private void RequestDelete(AssignmentDto a)
    {
        pendingDelete = a;
    }

    private async Task ConfirmDeleteAsync()
    {
        if (pendingDelete is null)
        {
            return;
        }

        AssignmentDto a = pendingDelete;
        // Cleared before the request so that the confirmation closes and a repeated confirm does
        // nothing.
        pendingDelete = null;

        HttpResponseMessage response;
        try
        {
            response = await OrgClient.DeleteAssignmentAsync(a.Id, default, a.Version);
        }
        catch (Exception ex)
        {
            // Delete errors go to the page-level loadError because no form is open to show them.
            loadError = ApiProblem.Describe(ex);
            return;
        }

        if (response.IsSuccessStatusCode)
        {
            Toasts.Success($"Deleted assignment {a.Name}.");
            await LoadAsync();
        }
        else
        {
            loadError = await ApiProblem.ReadMessageAsync(response);
        }
    }

    /// <summary>
    /// Recomputed on each access as a case-insensitive substring match on Name; it is empty while
    /// assignments are unloaded.
    /// </summary>
    private List<AssignmentDto> FilteredAssignments =>
        string.IsNullOrWhiteSpace(filterText)
            ? assignments ?? []
            : (assignments ?? []).Where(a => a.Name.Contains(filterText, StringComparison.OrdinalIgnoreCase)).ToList();

    private static Guid? ParseGuid(ChangeEventArgs e)
    {
        // Empty or malformed input gives null.
        return Guid.TryParse(e.Value?.ToString(), out Guid g) ? g : null;
    }

    private class AssignmentFormModel
    {
        public string Name { get; set; } = "";
        public string Description { get; set; } = "";
        public string RuleSetIdText { get; set; } = "";
        public List<SlotRow> Slots { get; set; } = [];

        /// <summary>
        /// Parsed anew on each read; text that is not a valid Guid gives null, so no rule set is
        /// sent.
        /// </summary>
        public Guid? RuleSetId => Guid.TryParse(RuleSetIdText, out Guid g) ? g : null;
    }

    private class SlotRow
    {
        /// <summary>
        /// Null until a scenario is picked; SaveAsync refuses to save while any slot is still null.
        /// </summary>
        public Guid? ScenarioId { get; set; }
    }
}
