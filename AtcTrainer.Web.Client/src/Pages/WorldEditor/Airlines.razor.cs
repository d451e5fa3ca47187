/*
 * Supplies the airline-specific parts of a shared world-editor page: the API path, the noun, the
 * id accessor, the persisted-state key, the filter groups and the form mapping. LoadAsync fetches
 * the airline list and the user's settings, and sets showBuiltIns from those settings.
 * FilteredAirlines then applies the built-in visibility, text search, ownership and publish
 * filters in turn. StartCreate and StartEdit fill the form model, and SaveAsync turns it into an
 * upsert request that SubmitAsync sends.
 */
using AtcTrainer.Contracts.Airlines;
using AtcTrainer.Contracts.Enums;
using AtcTrainer.Contracts.Me;
using AtcTrainer.Web.Client.Shared;
using AtcTrainer.Web.Client.Shared.Editor;
using Microsoft.AspNetCore.Authorization;
using System.ComponentModel.DataAnnotations;

namespace AtcTrainer.Web.Client.Pages.WorldEditor;

/// <summary>Airlines admin + view: filterable, paginated list with create, edit, publish and delete. Backed by /api/airlines.</summary>
[Authorize]
public partial class Airlines : WorldEditorPageBase<AirlineDto>
{
    private List<AirlineDto>? airlines;
    private AirlineFormModel form = new();

    protected override string ApiPath => "api/airlines";
    protected override string Noun => "airline";
    protected override Guid IdOf(AirlineDto item) => item.Id;
    /// <summary>
    /// A null list yields no rows, and built-ins are dropped only when showBuiltIns is false.
    /// </summary>
    private IEnumerable<AirlineDto> VisibleAirlines => (airlines ?? []).Where(a => showBuiltIns || !a.IsBuiltIn);

    protected override void BuildFilterGroups()
    {
        List<FilterPopout.Group> groups =
        [
            new() { Label = "Ownership", Options = Enum.GetValues<OwnershipType>().Select(o => (o.ToString(), o.ToString())).ToList() },
            new() { Label = "Library", Options = [("Published", "Published"), ("NotPublished", "Not published")] }
        ];
        // Carries state from the existing filterGroups into the rebuilt groups before they replace
        // them.
        FilterPopout.PreserveSelections(groups, filterGroups);
        filterGroups = groups;
    }

    /// <summary>
    /// Indices 0 and 1 follow the group order in BuildFilterGroups (Ownership, then Library), so
    /// reordering there must be mirrored here. Library matches on the option key "NotPublished",
    /// not the label "Not published".
    /// </summary>
    private List<AirlineDto> FilteredAirlines => [.. VisibleAirlines
        .Where(a => TextMatches(a.IcaoCode, a.AirlineName, a.Country))
        .Where(a => GroupAllows(0, a.OwnershipType.ToString()))
        .Where(a => GroupAllows(1, a.IsPublished ? "Published" : "NotPublished"))];

    protected override bool TryRestoreEntities()
    {
        // The "airlines" key must match the one written by PersistEntities.
        if (!TryTake<List<AirlineDto>>("airlines", out var state)) return false;
        airlines = state;
        return true;
    }

    protected override void PersistEntities() => ApplicationState.PersistAsJson("airlines", airlines);

    protected override async Task LoadAsync()
    {
        // Both start before either is awaited, so the list and "me" requests run in parallel on
        // first load rather than sequentially.
        try
        {
            var listTask = FetchPrimaryListAsync();
            var meTask = AccountClient.GetMeAsync();
            airlines = await listTask;
            // Renders the list before waiting for the me request.
            StateHasChanged();
            MeDto? me = await meTask;
            // Built-ins are shown when no me result comes back.
            showBuiltIns = me?.ShowBuiltIns ?? true;
            BuildFilterGroups();
        }
        catch (Exception exception)
        {
            loadError = $"Could not load airlines: {ApiProblem.Describe(exception)}";
        }
    }

    protected override void StartCreate()
    {
        // Null id and version mark a new airline, whereas StartEdit passes the existing ones.
        OpenForm(null, null);
        form = new AirlineFormModel();
    }

    private void StartEdit(AirlineDto a)
    {
        OpenForm(a.Id, a.Version);
        // For example, IsBuiltIn true with IsCurated true gives MakeBuiltIn false and MakeCurated
        // true, so a curated airline sets only the curated flag.
        form = new AirlineFormModel
        {
            IcaoCode = a.IcaoCode,
            AirlineName = a.AirlineName,
            TelephonyName = a.TelephonyName,
            Country = a.Country,
            MakeBuiltIn = a.IsBuiltIn && !a.IsCurated,
            MakeCurated = a.IsCurated,
            AdditionalTelephonyAliases = AliasListEditor.FromValues(a.AdditionalTelephonyAliases),
            Category = a.Category
        };
    }

    private async Task SaveAsync()
    {
        saveError = null;
        // Alias rows are reduced to plain strings for the request.
        List<string> aliases = AliasListEditor.ToValues(form.AdditionalTelephonyAliases);
        var body = new UpsertAirlineRequest(form.IcaoCode, form.AirlineName, form.TelephonyName, form.Country, form.MakeBuiltIn, form.MakeCurated, aliases, form.Category);
        await SubmitAsync(body);
    }

    private class AirlineFormModel : IOwnershipFlags
    {
        /// <summary>
        /// An empty-string default fails [Required] until the user fills it in.
        /// </summary>
        [Required] public string IcaoCode { get; set; } = "";
        [Required] public string AirlineName { get; set; } = "";
        [Required] public string TelephonyName { get; set; } = "";
        [Required] public string Country { get; set; } = "";
        public bool MakeBuiltIn { get; set; }
        public bool MakeCurated { get; set; }
        public List<AliasFormModel> AdditionalTelephonyAliases { get; set; } = [];
        public AirlineCategory Category { get; set; }
    }
}
