/*
 * A Blazor editor page for routes, built on a shared world-editor base that supplies the list,
 * form, filter and submit lifecycle. LoadAsync fetches routes, airports, waypoints, areas and the
 * account together. It shows routes as soon as they arrive, then builds the Area and Type filters
 * from the rest. The same lists are written to persisted application state so they can be restored
 * instead of refetched. The form feeds a canvas preview through a RouteLookup built from those
 * lists. Leg errors, whether from local checks or server validation, are stored by leg index in
 * legRowErrors.
 */
using AtcTrainer.Contracts.Airports;
using AtcTrainer.Contracts.Areas;
using AtcTrainer.Contracts.Enums;
using AtcTrainer.Contracts.Waypoints;
using AtcTrainer.Web.Client.Shared;
using Microsoft.AspNetCore.Components;
using AtcTrainer.Contracts.Routes;
using AtcTrainer.Web.Client.Shared.Editor;

namespace AtcTrainer.Web.Client.Pages.WorldEditor;

public partial class Routes : WorldEditorPageBase<RouteDto>
{
    private List<RouteDto>? routes;
    private List<AirportDto>? airports;
    private List<WaypointDto>? waypoints;
    private List<AreaDto>? areas;
    private RouteFormModel form = new();
    /// <summary>
    /// Reset to null whenever a form opens or a save starts.
    /// </summary>
    private Dictionary<int, List<string>>? legRowErrors;
    private Guid? defaultAreaId;
    private PreviewCanvasHost? preview;
    private readonly PreviewView view = new();

    protected override string ApiPath => "api/routes";
    protected override string Noun => "route";
    protected override Guid IdOf(RouteDto route) => route.Id;

    /// <summary>
    /// Built-ins are hidden only when showBuiltIns is false; a null routes list yields an empty
    /// sequence.
    /// </summary>
    private IEnumerable<RouteDto> VisibleRoutes =>
        (routes ?? [])
            .Where(r => showBuiltIns || !r.IsBuiltIn);

    protected override void BuildFilterGroups()
    {
        List<AtcTrainer.Web.Client.Shared.FilterPopout.Group> groups =
        [
            new AtcTrainer.Web.Client.Shared.FilterPopout.Group
            {
                Label = "Area",
                Options = (areas ?? [])
                    .Select(a => (a.Id.ToString(), a.Name))
                    .ToList(),
            },
            new AtcTrainer.Web.Client.Shared.FilterPopout.Group
            {
                Label = "Type",
                Options = Enum.GetValues<RouteType>()
                    .Select(t => (t.ToString(), t.ToString()))
                    .ToList(),
            },
        ];
        // Runs before filterGroups is replaced, so the previous groups are still there to copy
        // selections from.
        AtcTrainer.Web.Client.Shared.FilterPopout.PreserveSelections(groups, filterGroups);
        filterGroups = groups;
    }

    /// <summary>
    /// Indexes 0 and 1 follow the Area-then-Type order in BuildFilterGroups; reordering the groups
    /// there means changing these.
    /// </summary>
    private List<RouteDto> FilteredRoutes => VisibleRoutes
        .Where(r => TextMatches(r.Name))
        .Where(r => GroupAllows(0, r.AreaId.ToString()))
        .Where(r => GroupAllows(1, r.RouteType.ToString()))
        .ToList();

    protected override bool TryRestoreEntities()
    {
        // The || chain short-circuits, so fields are assigned only when all five keys are present;
        // otherwise nothing changes and false is returned.
        if (!TryTake("routes", out List<RouteDto>? restoredRoutes) ||
            !TryTake("airports", out List<AirportDto>? restoredAirports) ||
            !TryTake("waypoints", out List<WaypointDto>? restoredWaypoints) ||
            !TryTake("areas", out List<AreaDto>? restoredAreas) ||
            !TryTake("defaultAreaId", out Guid? restoredDefaultAreaId))
        {
            return false;
        }
        routes = restoredRoutes;
        airports = restoredAirports;
        waypoints = restoredWaypoints;
        areas = restoredAreas;
        defaultAreaId = restoredDefaultAreaId;

        return true;
    }

    protected override void PersistEntities()
    {
        ApplicationState.PersistAsJson("routes", routes);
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
            var routesTask = FetchPrimaryListAsync();
            var airportsTask = WorldClient.GetAirportsAsync();
            var waypointsTask = WorldClient.GetWaypointsAsync();
            var areasTask = WorldClient.GetAreasAsync();
            var meTask = AccountClient.GetMeAsync();

            routes = await routesTask;
            // Renders the route list before the supporting data finishes loading.
            StateHasChanged();

            airports = await airportsTask;
            waypoints = await waypointsTask;
            areas = await areasTask;
            var me = await meTask;
            // With no account result, built-ins are shown and no default area applies.
            showBuiltIns = me?.ShowBuiltIns ?? true;
            defaultAreaId = me?.DefaultAreaId;
            // Built only after areas arrive, because the Area options come from them.
            BuildFilterGroups();
        }
        catch (Exception ex)
        {
            // Routes may already be set when a later request fails; the error covers the whole
            // load.
            loadError = $"Could not load routes: {ApiProblem.Describe(ex)}";
        }
    }

    /// <summary>
    /// A new lookup on each access, so it always reflects the current lists.
    /// </summary>
    private RouteLookup Lookup => new(airports, waypoints, routes);

    private async Task UpdatePreviewAsync()
    {
        // Returns without drawing until the canvas host exists and reports ready.
        if (preview is not { IsReady: true })
        {
            return;
        }
        object payload = Lookup.PreviewPayload(form, out int resolved);
        await this.preview.CallAsync("setRoutePreview", payload);
        // The auto-fit happens once per form, the first time at least one leg resolves, so later
        // edits keep the current view.
        if (!view.HasFit && resolved > 0)
        {
            FitToCurrentRoute();
            view.HasFit = true;
        }
        await this.preview.DrawAsync();
    }

    private void FitToCurrentRoute() => view.Set(Lookup.FitView(form));

    private async Task AddLegAsync(int index)
    {
        form.Legs.Insert(index, new RouteLegFormModel());
        await UpdatePreviewAsync();
    }

    private async Task RemoveLegAsync(int index)
    {
        form.Legs.RemoveAt(index);
        await UpdatePreviewAsync();
    }

    protected override void StartCreate()
    {
        OpenForm(null, null);
        // Picks the account's default area if it is among the loaded areas, otherwise the first
        // area, otherwise Guid.Empty. For example, a default area that is missing from areas falls
        // through to the first area.
        Guid areaId = areas?.FirstOrDefault(a => a.Id == defaultAreaId)?.Id
                  ?? areas?.FirstOrDefault()?.Id
                  ?? Guid.Empty;
        form = new RouteFormModel { AreaId = areaId };
        legRowErrors = null;
        preview?.Restart();
        // New routes start from the area view with HasFit false, so the first resolvable leg
        // triggers a fit. Edits fit at once instead.
        view.Set(PreviewView.DefaultAreaView(areaId, airports, waypoints));
        view.HasFit = false;
    }

    private void StartEdit(RouteDto r)
    {
        OpenForm(r.Id, r.Version);
        form = RouteFormModel.From(r);
        legRowErrors = null;
        preview?.Restart();
        FitToCurrentRoute();
        view.HasFit = true;
    }

    private async Task SaveAsync()
    {
        saveError = null;
        legRowErrors = null;
        Dictionary<int, List<string>> constraintErrors = form.ConstraintTextErrors();
        // Local constraint-text errors block the save entirely, and no request is sent.
        if (constraintErrors.Count > 0)
        {
            legRowErrors = constraintErrors;
            return;
        }
        await SubmitAsync(
            form.ToRequest(),
            ShowValidationErrorsAsync);
    }

    private async Task ShowValidationErrorsAsync(HttpResponseMessage response)
    {
        (Dictionary<int, List<string>> byLeg, Dictionary<string, string[]> rest) =
            ValidationErrorFormatter.ExtractArray(
                await ValidationErrorFormatter.ParseAsync(response),
                nameof(RouteFormModel.Legs),
                RouteEditorText.LegFieldLabel);
        // Errors under Legs go to the per-row map and the rest are summarized into saveError;
        // empty results become null.
        legRowErrors = byLeg.Count > 0 ? byLeg : null;
        string message = ValidationErrorFormatter.Summarize(rest);
        saveError = message.Length > 0 ? message : null;
    }
}
