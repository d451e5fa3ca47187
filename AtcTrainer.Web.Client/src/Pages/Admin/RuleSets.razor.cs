/*
 * Admin page that lists scoring rulesets, filters them by text and by source, and edits them
 * through a form that holds the rules as JSON text. Loading and deleting go through the base class
 * hooks below. StartCreate or StartEdit fills the form fields, and SaveAsync parses the JSON
 * before submitting a create or an update. The Version read from a ruleset is sent with its update
 * and its delete.
 */
#pragma warning disable BL0005
using AtcTrainer.Contracts.RuleSets;
using AtcTrainer.Web.Client.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace AtcTrainer.Web.Client.Pages.Admin;

public partial class RuleSets : AdminListPageBase<RuleSetDto>
{
    private string formName = "";
    private string formDescription = "";
    private string formRulesJson = "[]";
    private bool formRulesInvalid;
    /// <summary>
    /// Version of the ruleset being edited, sent with the update; null while creating.
    /// </summary>
    private string? editingVersion;
    private List<FilterPopout.Group> filterGroups = new();

    protected override string Permission => "rulesets.manage";
    /// <summary>
    /// Yields "new" while creating, otherwise the edited id as text.
    /// </summary>
    private string EditorKey => editingId?.ToString() ?? "new";

    protected override void OnItemsLoaded()
    {
        List<FilterPopout.Group> fresh = [
            new() { Label = "Source", Options = [("System", "System"), ("Admin", "Admin")] }
        ];
        FilterPopout.PreserveSelections(fresh, filterGroups);
        filterGroups = fresh;
    }

    /// <summary>
    /// Both filters must pass. Blank text, or a group with nothing selected, lets every ruleset
    /// through. A null Description never matches the text. For example, with only "System"
    /// selected, just rulesets with IsSystemDefault set remain.
    /// </summary>
    private List<RuleSetDto> FilteredRuleSets => (items ?? [])
        .Where(r => string.IsNullOrWhiteSpace(filterText)
                    || r.Name.Contains(filterText, StringComparison.OrdinalIgnoreCase)
                    || (r.Description?.Contains(filterText, StringComparison.OrdinalIgnoreCase) ?? false))
        .Where(r => filterGroups.Count == 0 || filterGroups[0].Selected.Count == 0
                    || filterGroups[0].Selected.Contains(r.IsSystemDefault ? "System" : "Admin"))
        .ToList();

    protected override string ItemsKey => "ruleSets";
    protected override Task<List<RuleSetDto>> FetchItemsAsync() => AdminClient.GetRuleSetsAsync();
    protected override Task<HttpResponseMessage> DeleteItemAsync(RuleSetDto item)
        => AdminClient.DeleteRuleSetAsync(item.Id, default, item.Version);
    protected override string DeletedMessage(RuleSetDto item) => $"Deleted ruleset {item.Name}.";

    private void StartCreate()
    {
        editingId = null;
        editingVersion = null;
        formName = "";
        formDescription = "";
        formRulesJson = "[]";
        formRulesInvalid = false;
        formError = null;
        showForm = true;
    }

    private void StartEdit(RuleSetDto r)
    {
        editingId = r.Id;
        editingVersion = r.Version;
        formName = r.Name;
        formDescription = r.Description ?? "";
        // Indented so the admin edits readable JSON; SaveAsync reads it back with case-insensitive
        // property names.
        formRulesJson = System.Text.Json.JsonSerializer.Serialize(r.Rules,
            new System.Text.Json.JsonSerializerOptions { WriteIndented = true });
        formRulesInvalid = false;
        formError = null;
        showForm = true;
    }

    private async Task SaveAsync()
    {
        // The flag is set outside this method and stops the save without setting a new message.
        if (formRulesInvalid) return;
        List<ScoringRuleDto>? rules;
        try
        {
            rules = System.Text.Json.JsonSerializer.Deserialize<List<ScoringRuleDto>>(
                formRulesJson, new System.Text.Json.JsonSerializerOptions { PropertyNameCaseInsensitive = true });
        }
        catch (System.Text.Json.JsonException ex)
        {
            formError = $"Rules don't match the expected shape: {ex.Message}";
            return;
        }

        // JSON text "null" deserializes to null, which is sent as an empty rule list.
        var request = new UpsertRuleSetRequest(formName, formDescription, rules ?? []);
        // A null editingId means create; otherwise the update carries editingVersion.
        await SubmitFormAsync(
            () => editingId is null
                ? AdminClient.CreateRuleSetAsync(request)
                : AdminClient.UpdateRuleSetAsync(editingId.Value, request, default, editingVersion),
            editingId is null ? "Ruleset created." : "Ruleset saved.");
    }
}
