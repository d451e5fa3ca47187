/*
 * Backs the world-editor page for aircraft types, filling in the hooks that WorldEditorPageBase
 * needs: the API path, id lookup, state persistence, loading and the form. LoadAsync fetches the
 * type list and the caller's profile at the same time. It shows the list as soon as it arrives,
 * then applies the built-in visibility preference and rebuilds the ownership filter. FilteredTypes
 * applies text search and that filter on top of the visibility rule. StartCreate or StartEdit
 * fills a form model, and SaveAsync copies it into an upsert request.
 */
using System.ComponentModel.DataAnnotations;
using AtcTrainer.Contracts.AircraftTypes;
using AtcTrainer.Contracts.Enums;
using AtcTrainer.Contracts.Me;
using AtcTrainer.Web.Client.Shared;
using AtcTrainer.Web.Client.Shared.Editor;

namespace AtcTrainer.Web.Client.Pages.WorldEditor;

public partial class AircraftTypes : WorldEditorPageBase<AircraftTypeDto>
{
    private List<AircraftTypeDto>? types;

    protected override string ApiPath => "api/aircraft-types";
    protected override string Noun => "aircraft type";
    protected override Guid IdOf(AircraftTypeDto item) => item.Id;

    /// <summary>
    /// When showBuiltIns is false, built-in types are dropped. A null list yields an empty
    /// sequence, so the page can render before loading finishes.
    /// </summary>
    private IEnumerable<AircraftTypeDto> VisibleTypes =>
        (types ?? []).Where(t => showBuiltIns || !t.IsBuiltIn);

    protected override void BuildFilterGroups()
    {
        // This is the only group, so it sits at index 0, which FilteredTypes passes to
        // GroupAllows. Adding a group ahead of it would shift that index.
        var groups = new List<FilterPopout.Group>
        {
            new()
            {
                Label = "Ownership",
                Options = Enum.GetValues<OwnershipType>()
                    .Select(o => (o.ToString(), o.ToString())).ToList()
            }
        };
        // Carries selections over from the previous filterGroups, so a rebuild keeps choices
        // already made.
        FilterPopout.PreserveSelections(groups, filterGroups);
        filterGroups = groups;
    }

    private List<AircraftTypeDto> FilteredTypes => VisibleTypes
        .Where(t => TextMatches(t.Code, t.Name))
        .Where(t => GroupAllows(0, t.OwnershipType.ToString()))
        .ToList();

    protected override bool TryRestoreEntities()
    {
        // Uses the same "types" key that PersistEntities writes, so the two must stay in step.
        if (!TryTake("types", out List<AircraftTypeDto> t)) return false;
        types = t;
        return true;
    }

    protected override void PersistEntities() => ApplicationState.PersistAsJson("types", types);

    protected override async Task LoadAsync()
    {
        try
        {
            // Both requests start before either is awaited, so they run concurrently.
            var listTask = FetchPrimaryListAsync();
            var meTask = AccountClient.GetMeAsync();
            types = await listTask;
            // Renders the list before waiting on the profile.
            StateHasChanged();
            MeDto? me = await meTask;
            // Without a profile, built-ins stay visible.
            showBuiltIns = me?.ShowBuiltIns ?? true;
            BuildFilterGroups();
        }
        catch (Exception ex)
        {
            // A failure in either request lands here and becomes a page message.
            loadError = "Could not load aircraft types: " + ApiProblem.Describe(ex);
        }
    }

    // ---- form --------------------------------------------------------------

    private AircraftTypeFormModel form = new();

    protected override void StartCreate()
    {
        OpenForm();
        form = new AircraftTypeFormModel();
    }

    private void StartEdit(AircraftTypeDto t)
    {
        OpenForm(t.Id, t.Version);
        // MakeBuiltIn is set only for built-in types that are not curated. For example, a curated
        // built-in type yields MakeBuiltIn false and MakeCurated true.
        form = new AircraftTypeFormModel
        {
            Code = t.Code,
            Name = t.Name,
            ClimbSpeedKt = t.ClimbSpeedKt,
            CruiseSpeedKt = t.CruiseSpeedKt,
            DescentSpeedKt = t.DescentSpeedKt,
            MaxSpeedKt = t.MaxSpeedKt,
            ClimbRateFpm = t.ClimbRateFpm,
            DescentRateFpm = t.DescentRateFpm,
            TurnRateDegPerSec = t.TurnRateDegPerSec,
            AccelerationKtPerSec = t.AccelerationKtPerSec,
            DecelerationKtPerSec = t.DecelerationKtPerSec,
            RotationSpeedKt = t.RotationSpeedKt,
            MakeBuiltIn = t.IsBuiltIn && !t.IsCurated,
            MakeCurated = t.IsCurated,
        };
    }

    private async Task SaveAsync()
    {
        // Clears the previous save error before a new attempt.
        saveError = null;
        var request = new UpsertAircraftTypeRequest(
            form.Code, form.Name,
            form.ClimbSpeedKt, form.CruiseSpeedKt, form.DescentSpeedKt,
            form.MaxSpeedKt, form.ClimbRateFpm, form.DescentRateFpm,
            form.TurnRateDegPerSec,
            form.AccelerationKtPerSec, form.DecelerationKtPerSec,
            form.RotationSpeedKt,
            form.MakeBuiltIn, form.MakeCurated);

        await SubmitAsync(request);
    }

    // ---- form model --------------------------------------------------------

    private class AircraftTypeFormModel : IOwnershipFlags
    {
        [Required] public string Code { get; set; } = "";
        [Required] public string Name { get; set; } = "";
        public double ClimbSpeedKt { get; set; }
        public double CruiseSpeedKt { get; set; }
        public double DescentSpeedKt { get; set; }
        public double MaxSpeedKt { get; set; }
        public double ClimbRateFpm { get; set; }
        public double DescentRateFpm { get; set; }
        public double TurnRateDegPerSec { get; set; }
        /// <summary>
        /// These three may be left empty, unlike the non-nullable doubles above, which default to
        /// 0.
        /// </summary>
        public double? AccelerationKtPerSec { get; set; }
        public double? DecelerationKtPerSec { get; set; }
        public double? RotationSpeedKt { get; set; }
        public bool MakeBuiltIn { get; set; }
        public bool MakeCurated { get; set; }
    }
}
