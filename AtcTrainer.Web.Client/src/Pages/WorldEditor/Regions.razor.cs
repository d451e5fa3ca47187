/*
 * Runs the world-editor page for regions: it lists regions with text and group filters and edits
 * one region's point list while drawing it on a preview canvas. LoadAsync fetches regions,
 * airports, waypoints, areas and the user's settings at once, and PersistEntities and
 * TryRestoreEntities store and reload those same five values under matching keys. Airports and
 * waypoints feed PointLookup, which resolves the form's points into preview payloads and fit
 * views. The view's HasFit flag decides whether the next preview update reframes the canvas.
 */
using AtcTrainer.Contracts.Airports;
using AtcTrainer.Contracts.Areas;
using AtcTrainer.Contracts.Enums;
using AtcTrainer.Contracts.Me;
using AtcTrainer.Contracts.Regions;
using AtcTrainer.Contracts.Waypoints;
using AtcTrainer.Web.Client.Shared;
using AtcTrainer.Web.Client.Shared.Editor;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;

namespace AtcTrainer.Web.Client.Pages.WorldEditor;

public partial class Regions : WorldEditorPageBase<RegionDto>
{
    private List<RegionDto>? regions;
    private List<AirportDto>? airports;
    private List<WaypointDto>? waypoints;
    private List<AreaDto>? areas;
    private Guid? defaultAreaId;
    private PreviewCanvasHost? preview;
    protected override string ApiPath => "api/regions";
    protected override string Noun => "region";
    protected override Guid IdOf(RegionDto region) => region.Id;

    /// <summary>
    /// A null list gives an empty sequence, and built-in regions are dropped unless showBuiltIns is
    /// set.
    /// </summary>
    private IEnumerable<RegionDto> VisibleRegions => (regions ?? new List<RegionDto>()).Where(r => showBuiltIns || !r.IsBuiltIn);

    protected override void BuildFilterGroups()
    {
        // FilteredRegions looks groups up by position (0 Area, 1 Shape, 2 Controlled by), so
        // reordering this list changes which value each group filters.
        var groups = new List<FilterPopout.Group>
        {
            new()
            {
                // Area options use the area Id's string as their value, which is what
                // FilteredRegions compares against r.AreaId.ToString().
                Label = "Area",
                Options = (areas ?? new List<AreaDto>()).Select(a => (a.Id.ToString(), a.Name)).ToList()
            },
            new()
            {
                Label = "Shape",
                Options = System.Enum.GetValues<RegionShape>().Select(s => (s.ToString(), s.ToString())).ToList()
            },
            new()
            {
                Label = "Controlled by",
                Options = System.Enum.GetValues<ControllerPositionType>().Select(p => (p.ToString(), p.ToString())).ToList()
            }
        };
        // The previous groups go to PreserveSelections before being replaced, so it can see the
        // selections made on them.
        FilterPopout.PreserveSelections(groups, filterGroups);
        filterGroups = groups;
    }

    private List<RegionDto> FilteredRegions => VisibleRegions
        .Where(r => TextMatches(r.Name))
        .Where(r => GroupAllows(0, r.AreaId.ToString()))
        .Where(r => GroupAllows(1, r.Shape.ToString()))
        .Where(r => GroupAllows(2, r.OwnerPosition.ToString()))
        .ToList();

    private RegionFormModel form = new();

    private readonly PreviewView view = new();

    /// <summary>
    /// Returns true only if all five keys come back; the || chain stops at the first missing key
    /// and returns false with no field assigned.
    /// </summary>
    protected override bool TryRestoreEntities()
    {
        if (!TryTake<List<RegionDto>>("regions", out var restoredRegions) ||
            !TryTake<List<AirportDto>>("airports", out var restoredAirports) ||
            !TryTake<List<WaypointDto>>("waypoints", out var restoredWaypoints) ||
            !TryTake<List<AreaDto>>("areas", out var restoredAreas) ||
            !TryTake<Guid?>("defaultAreaId", out var restoredDefaultAreaId))
        {
            return false;
        }
        regions = restoredRegions;
        airports = restoredAirports;
        waypoints = restoredWaypoints;
        areas = restoredAreas;
        defaultAreaId = restoredDefaultAreaId;
        return true;
    }

    protected override void PersistEntities()
    {
        ApplicationState.PersistAsJson("regions", regions);
        ApplicationState.PersistAsJson("airports", airports);
        ApplicationState.PersistAsJson("waypoints", waypoints);
        ApplicationState.PersistAsJson("areas", areas);
        ApplicationState.PersistAsJson("defaultAreaId", defaultAreaId);
    }

    protected override async Task LoadAsync()
    {
        try
        {
            // All five requests start before any await, so they run concurrently.
            var regionsTask = FetchPrimaryListAsync();
            var airportsTask = WorldClient.GetAirportsAsync();
            var waypointsTask = WorldClient.GetWaypointsAsync();
            var areasTask = WorldClient.GetAreasAsync();
            var meTask = AccountClient.GetMeAsync();

            regions = await regionsTask;
            // Renders the region list as soon as it arrives, before the slower lookups finish.
            StateHasChanged();

            airports = await airportsTask;
            waypoints = await waypointsTask;
            areas = await areasTask;
            var me = await meTask;
            // With no account data, built-ins are shown and there is no default area.
            showBuiltIns = me?.ShowBuiltIns ?? true;
            defaultAreaId = me?.DefaultAreaId;
            // Built after the areas arrive so the Area group has options.
            BuildFilterGroups();
        }
        catch (Exception ex)
        {
            // Any failed request lands here, and fields assigned before the failure keep their
            // values.
            loadError = $"Could not load regions: {ApiProblem.Describe(ex)}";
        }
    }

    /// <summary>
    /// Built fresh on each access, so it always reads the current airport and waypoint lists.
    /// </summary>
    private RegionPoints PointLookup => new(airports, waypoints);

    private async Task UpdatePreviewAsync()
    {
        // Does nothing until the canvas reports ready.
        if (preview is null || !preview.IsReady) return;
        var region = PointLookup.PreviewPayload(form);
        await preview.CallAsync("setRegionPreview", region);
        if (!view.HasFit && region is not null)
        {
            // Frame the region once its points resolve; later edits leave the view alone.
            FitToCurrentShape();
            view.HasFit = true;
        }
        await preview.DrawAsync();
    }

    private void FitToCurrentShape() => view.Set(PointLookup.FitView(form));

    private async Task InsertPointAsync(int index)
    {
        form.Points.Insert(index, new RegionPointFormModel());
        await UpdatePreviewAsync();
    }

    private async Task RemovePointAsync(int index)
    {
        form.Points.RemoveAt(index);
        await UpdatePreviewAsync();
    }

    protected override void StartCreate()
    {
        // Picks the user's default area if it is still in the list, else the first area, else
        // Guid.Empty; a default pointing at a missing area falls back to the first.
        var initialAreaId = (areas?.FirstOrDefault(a => a.Id == defaultAreaId)?.Id ?? areas?.FirstOrDefault()?.Id) ?? Guid.Empty;
        OpenForm();
        form = new RegionFormModel { AreaId = initialAreaId };
        preview?.Restart();
        view.Set(PreviewView.DefaultAreaView(initialAreaId, airports, waypoints));
        // Cleared so that the first update whose points resolve frames the new shape.
        view.HasFit = false;
    }

    private void StartEdit(RegionDto r)
    {
        OpenForm(r.Id, r.Version);
        form = RegionFormModel.From(r);
        preview?.Restart();
        // An existing region is framed right away and marked fitted, so later edits keep the view.
        FitToCurrentShape();
        view.HasFit = true;
    }

    private async Task SaveAsync()
    {
        // Clears the last error first; the callback replaces it with a summary built from the
        // response.
        saveError = null;
        await SubmitAsync(form.ToRequest(), async response =>
        {
            saveError = await ValidationErrorFormatter.SummarizeAsync(response);
        });
    }
}
