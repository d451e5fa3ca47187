/*
 * Code-behind for an area list page with a create and edit form. LoadAsync requests the area list
 * and the current user's profile at the same time. It shows the list as soon as it arrives, then
 * applies the profile's built-ins preference and builds the ownership filter. FilteredAreas then
 * narrows the visible areas by text and by ownership. StartCreate and StartEdit reset the form,
 * and SaveAsync turns it into an UpsertAreaRequest for SubmitAsync.
 */
using System.ComponentModel.DataAnnotations;
using AtcTrainer.Contracts.Areas;
using AtcTrainer.Contracts.Enums;
using AtcTrainer.Web.Client.Shared;
using AtcTrainer.Web.Client.Shared.Editor;
using static AtcTrainer.Web.Client.Shared.FilterPopout;
using Microsoft.AspNetCore.Components.Web;

namespace AtcTrainer.Web.Client.Pages.WorldEditor;

public partial class Areas
{
    protected override string ApiPath => "api/areas";
    protected override string Noun => "area";
    protected override Guid IdOf(AreaDto item) => item.Id;

    List<AreaDto>? areas;

    // The built-ins visibility preference (GetMe().ShowBuiltIns) decides whether
    // built-in areas are listed at all; hidden ones are skipped from the table.
    IEnumerable<AreaDto> VisibleAreas =>
        (areas ?? []).Where(a => showBuiltIns || !a.IsBuiltIn);

    protected override void BuildFilterGroups()
    {
        // A new single Ownership group is built each time, using every OwnershipType name as both
        // label and value; the old filterGroups go to PreserveSelections before they are replaced.
        var preserved = new List<Group>
        {
            new()
            {
                Label = "Ownership",
                Options = Enum.GetValues<OwnershipType>()
                    .Select(o => (o.ToString(), o.ToString())).ToList(),
            },
        };
        FilterPopout.PreserveSelections(preserved, filterGroups);
        filterGroups = preserved;
    }

    List<AreaDto> FilteredAreas =>
        VisibleAreas
            .Where(a => TextMatches(a.Name))
            .Where(a => GroupAllows(0, a.OwnershipType.ToString()))
            .ToList();

    protected override bool TryRestoreEntities()
    {
        // The "areas" key must match the one written in PersistEntities.
        if (!TryTake("areas", out List<AreaDto> a)) return false;
        areas = a;
        return true;
    }

    protected override void PersistEntities() => ApplicationState.PersistAsJson("areas", areas);

    protected override async Task LoadAsync()
    {
        try
        {
            // Both requests start before either is awaited, so they run concurrently and the table
            // can render before the profile arrives.
            var primary = FetchPrimaryListAsync();
            var meTask = AccountClient.GetMeAsync();

            areas = await primary;
            StateHasChanged();

            var me = await meTask;
            // A null profile falls back to showing built-ins.
            showBuiltIns = me?.ShowBuiltIns ?? true;

            // An exception from either request skips this and ends up in loadError.
            BuildFilterGroups();
        }
        catch (Exception ex)
        {
            loadError = "Could not load areas: " + ApiProblem.Describe(ex);
        }
    }

    AreaFormModel form = new();

    protected override void StartCreate()
    {
        OpenForm(null, null);
        form = new AreaFormModel();
    }

    void StartEdit(AreaDto a)
    {
        OpenForm(a.Id, a.Version);
        form = new AreaFormModel
        {
            Name = a.Name,
            MakeBuiltIn = a.IsBuiltIn && !a.IsCurated,
            MakeCurated = a.IsCurated,
        };
    }

    async Task SaveAsync()
    {
        saveError = null;

        var request = new UpsertAreaRequest(form.Name, form.MakeBuiltIn, form.MakeCurated);

        await SubmitAsync(request, null);
    }

    class AreaFormModel : IOwnershipFlags
    {
        [Required]
        public string Name { get; set; } = "";

        public bool MakeBuiltIn { get; set; }
        public bool MakeCurated { get; set; }
    }
}
