/*
 * Blazor page for listing, filtering, creating and editing waypoints, built on a shared editor
 * base that provides the API path, form opening, submission, delete handling and persisted-state
 * plumbing. LoadAsync fetches waypoints, airports, areas and the current account at the same time.
 * It renders the list first, then builds the area, airport and function filter groups, whose index
 * order FilteredWaypoints depends on. Restored component state can stand in for loading, using the
 * same three keys that PersistEntities writes. StartCreate and StartEdit fill a private form
 * model, which SaveAsync turns into an upsert request.
 */
using AtcTrainer.Contracts.Airports;
using AtcTrainer.Contracts.Areas;
using AtcTrainer.Contracts.Enums;
using AtcTrainer.Contracts.Me;
using AtcTrainer.Contracts.Waypoints;
using AtcTrainer.Web.Client.Shared;
using AtcTrainer.Web.Client.Shared.Editor;
using static AtcTrainer.Web.Client.Shared.FilterPopout;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using System.ComponentModel.DataAnnotations;
using System.Net.Http.Json;

namespace AtcTrainer.Web.Client.Pages.WorldEditor;

[Authorize]
[Route("/world-editor/waypoints")]
public partial class Waypoints : WorldEditorPageBase<WaypointDto>
{
    private List<WaypointDto>? waypoints;
    private List<AirportDto>? airports;
    private List<AreaDto>? areas;

    private WaypointFormModel form = new();

    protected override string ApiPath => "api/waypoints";
    protected override string Noun => "waypoint";
    protected override Guid IdOf(WaypointDto item) => item.Id;

    /// <summary>
    /// A null list yields no rows, and built-in waypoints stay hidden unless showBuiltIns is set.
    /// </summary>
    private IEnumerable<WaypointDto> VisibleWaypoints => (waypoints ?? []).Where(w => showBuiltIns || !w.IsBuiltIn);

    protected override void BuildFilterGroups()
    {
        // Order matters here: FilteredWaypoints reads these groups by position, with 0 as area, 1
        // as airport and 2 as function.
        var fresh = new List<Group>
        {
            new()
            {
                Label = "Area",
                Options = (areas ?? []).Select(a => (a.Id.ToString(), a.Name)).ToList(),
            },
            new()
            {
                Label = "Airport",
                Options = (airports ?? []).Select(a => (a.Id.ToString(), a.Icao)).ToList(),
            },
            new()
            {
                Label = "Function",
                Options = Enum.GetValues<WaypointFunction>().Select(f => (f.ToString(), f.ToString())).ToList(),
            },
        };
        // The old groups are passed alongside the new ones before being replaced, so selections
        // can be matched against the rebuilt options.
        FilterPopout.PreserveSelections(fresh, filterGroups);
        filterGroups = fresh;
    }

    /// <summary>
    /// The airport test is written out rather than using GroupAllows because AirportId is nullable.
    /// With airport A selected, a waypoint whose AirportId is null is excluded. With nothing
    /// selected, or before any groups exist, every waypoint passes.
    /// </summary>
    private List<WaypointDto> FilteredWaypoints => VisibleWaypoints
        .Where(w => TextMatches(w.Name))
        .Where(w => GroupAllows(0, w.AreaId.ToString()))
        .Where(w => filterGroups.Count == 0 || filterGroups[1].Selected.Count == 0
            || (w.AirportId is { } airportId && filterGroups[1].Selected.Contains(airportId.ToString())))
        .Where(w => GroupAllows(2, w.Function.ToString()))
        .ToList();

    protected override bool TryRestoreEntities()
    {
        // All three keys must be present; if any is missing this returns false and leaves the
        // fields as they were.
        if (!TryTake<List<WaypointDto>>("waypoints", out var restoredWaypoints)
            || !TryTake<List<AirportDto>>("airports", out var restoredAirports)
            || !TryTake<List<AreaDto>>("areas", out var restoredAreas))
        {
            return false;
        }

        waypoints = restoredWaypoints;
        airports = restoredAirports;
        areas = restoredAreas;
        return true;
    }

    protected override void PersistEntities()
    {
        // These keys must match the ones TryRestoreEntities reads.
        ApplicationState.PersistAsJson("waypoints", waypoints);
        ApplicationState.PersistAsJson("airports", airports);
        ApplicationState.PersistAsJson("areas", areas);
    }

    protected override async Task LoadAsync()
    {
        try
        {
            // All four requests start before the first await, so they run concurrently rather than
            // one after another.
            var waypointsTask = FetchPrimaryListAsync();
            var airportsTask = WorldClient.GetAirportsAsync();
            var areasTask = WorldClient.GetAreasAsync();
            var meTask = AccountClient.GetMeAsync();

            waypoints = await waypointsTask;
            // Render the primary list as soon as it is in. The lookups below
            // (used only for the form's dropdowns and the filters) can settle
            // afterwards without re-blocking the page.
            StateHasChanged();
            airports = await airportsTask;
            areas = await areasTask;
            // Show built-in waypoints when the account can't be
            // reached, matching the stored-preference default.
            showBuiltIns = (await meTask)?.ShowBuiltIns ?? true;
            // This comes last because the area and airport options are built from the lists just
            // awaited.
            BuildFilterGroups();
        }
        catch (Exception error)
        {
            // A failure from any of the four awaits ends up here, possibly after the waypoint list
            // has already rendered.
            loadError = "Could not load waypoints: " + ApiProblem.Describe(error);
        }
    }

    /// <summary>
    /// Returns only airports whose AreaId equals the form's current area; this is empty when the
    /// lookups have not loaded.
    /// </summary>
    private List<AirportDto> AirportsForSelectedArea()
        => (airports ?? []).Where(a => a.AreaId == form.AreaId).ToList();

    protected override void StartCreate()
    {
        // The form is replaced after OpenForm. If no areas are loaded, AreaId falls back to
        // Guid.Empty and the airport options stay empty.
        OpenForm();
        // The Airport picker is scoped to the chosen area, and no area is
        // selected by default — so a new waypoint's area has to be seeded, or
        // the (blank) airport options never show.
        form = new WaypointFormModel
        {
            AreaId = (areas ?? []).FirstOrDefault()?.Id ?? Guid.Empty,
        };
    }

    private void StartEdit(WaypointDto w)
    {
        // The row's version goes to OpenForm along with its id, and the form copies every editable
        // field from the row.
        OpenForm(w.Id, w.Version);
        form = new WaypointFormModel
        {
            AreaId = w.AreaId,
            AirportId = w.AirportId,
            Name = w.Name,
            Latitude = w.Latitude,
            Longitude = w.Longitude,
            Function = w.Function,
            // Curated rows are never built-in; their clones are.
            MakeBuiltIn = w.IsBuiltIn && !w.IsCurated,
            MakeCurated = w.IsCurated,
            AdditionalTelephonyAliases = AliasListEditor.FromValues(w.AdditionalTelephonyAliases),
        };
    }

    private async Task SaveAsync()
    {
        // A save error from an earlier attempt is cleared first, and the alias rows are flattened
        // back to plain values for the request.
        saveError = null;
        var aliases = AliasListEditor.ToValues(form.AdditionalTelephonyAliases);
        var request = new UpsertWaypointRequest(form.AreaId, form.AirportId, form.Name,
            form.Latitude, form.Longitude, form.Function, form.MakeBuiltIn, form.MakeCurated, aliases);
        await SubmitAsync(request);
    }

    protected override Task AfterDeleteSucceededAsync()
    {
        // Clears any message left by an earlier failed delete.
        loadError = null;
        return Task.CompletedTask;
    }

    protected override async Task AfterDeleteFailedAsync(HttpResponseMessage response)
        => loadError = await ApiProblem.ReadMessageAsync(response);

    /// <summary>
    /// Backs the create/edit form; the validation attributes supply the messages shown to the user.
    /// </summary>
    private class WaypointFormModel : IOwnershipFlags
    {
        [Required(ErrorMessage = "Choose an area.")]
        public Guid AreaId { get; set; }
        /// <summary>
        /// Null means the waypoint is not tied to any airport.
        /// </summary>
        public Guid? AirportId { get; set; }
        [Required(ErrorMessage = "Enter a name.")] public string Name { get; set; } = "";
        /// <summary>
        /// Range bounds are inclusive, so exactly -90 and 90 are accepted.
        /// </summary>
        [Range(-90, 90, ErrorMessage = "Latitude must be between -90 and 90.")] public double Latitude { get; set; }
        [Range(-180, 180, ErrorMessage = "Longitude must be between -180 and 180.")] public double Longitude { get; set; }
        public WaypointFunction Function { get; set; }
        public bool MakeBuiltIn { get; set; }
        public bool MakeCurated { get; set; }
        public List<AliasFormModel> AdditionalTelephonyAliases { get; set; } = [];
    }
}
