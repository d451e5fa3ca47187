using System.Linq;
using Microsoft.AspNetCore.Components;
using AtcTrainer.Contracts.Airports;
using AtcTrainer.Contracts.Areas;
using AtcTrainer.Contracts.Library;
using AtcTrainer.Web.Client.Services;
using AtcTrainer.Web.Client.Services.Api;

namespace AtcTrainer.Web.Client.Shared.Editor;

/// <summary>
/// The Library page's browse state and logic: the Curated|Community tab, the kind, the per-kind
/// list sets for each tab, the loaded areas/airports (for labelling and the ground-layout folder
/// prerequisite), the filter/paging state and the update action.</summary>
public sealed partial class LibraryBrowseModel
{
    private ILibraryApi library;
    private IWorldEditorApi world;
    private PersistentComponentState state;
    private IToastService toasts;

    public LibraryBrowseModel(ILibraryApi library, IWorldEditorApi world, PersistentComponentState state, IToastService toasts)
    {
        this.library = library;
        this.world = world;
        this.state = state;
        this.toasts = toasts;
        this.airportLists = new("airports", a => a.PublishedByDisplayName);
        this.routeLists = new("routes", r => r.PublishedByDisplayName);
        this.regionLists = new("regions", r => r.PublishedByDisplayName);
        this.scenarioLists = new("scenarios", s => s.PublishedByDisplayName);
        this.aircraftTypeLists = new("aircraft-types", t => t.PublishedByDisplayName);
        this.airlineLists = new("airlines", a => a.PublishedByDisplayName);
        this.groundLayoutLists = new("ground-layouts", g => g.PublishedByDisplayName);
        this.FilterText = "";
        this.Page = 1;
        this.PageSize = 25;
    }

    public event Action? Changed;

    // Which side of the library is shown -- curated content, or community publications.
    // `ActiveTab` and `ActiveKind` are independent: the tab is the library to browse; the kind is
    // what to look at. `ActiveKind` is only set through `SwitchKindAsync`, which drives the refetch.
    public LibraryTab ActiveTab { get; private set; }
    public LibraryKind ActiveKind { get; private set; }

    // Areas and airports, fetched once only if the active kind needs them:
    // areas for the first four kinds, airports for ground layouts.
    public List<AreaDto>? Areas { get; private set; }
    public List<AirportDto>? Airports { get; private set; }

    // Set while updating an item from its curated version.
    public Guid? CloningId { get; private set; }

    // Set when EnsureLoadedAsync fails, for the page's error banner.
    public string? LoadError { get; set; }

    // An inline error near the toolbar for item actions. Cleared at the start of every update
    // attempt and on every tab/kind switch.
    public string? CloneError { get; set; }

    // ---- Filter ---------------------------------------------------------
    public string FilterText { get; private set; }
    public int Page { get; private set; }
    public int PageSize { get; private set; }

    // True on the Curated tab.
    public bool Curated => ActiveTab == LibraryTab.Curated;

    // Each kind's fetched items for the active side.
    public List<LibraryAirportDto>? CurrentAirports => this.airportLists.Get(this.Curated);
    public List<LibraryRouteDto>? CurrentRoutes => this.routeLists.Get(this.Curated);
    public List<LibraryRegionDto>? CurrentRegions => this.regionLists.Get(this.Curated);
    public List<LibraryScenarioDto>? CurrentScenarios => this.scenarioLists.Get(this.Curated);
    public List<LibraryAircraftTypeDto>? CurrentAircraftTypes => this.aircraftTypeLists.Get(this.Curated);
    public List<LibraryAirlineDto>? CurrentAirlines => this.airlineLists.Get(this.Curated);
    public List<LibraryGroundLayoutDto>? CurrentGroundLayouts => this.groundLayoutLists.Get(this.Curated);

    public bool FilterActive =>
        !string.IsNullOrWhiteSpace(this.FilterText) || this.ActiveFilterGroups.Any(g => g.Selected.Count > 0);

    /// <summary>
    /// Maps filter-group labels to server query parameters; a label missing here is filtered only
    /// on the client.
    /// </summary>
    private static readonly Dictionary<string, string> FacetParam = new()
    {
        ["Country"] = "country", ["Area"] = "area", ["Type"] = "type", ["Source area"] = "sourceArea",
        ["Airport"] = "airport", ["Shape"] = "shape", ["Origin"] = "origin", ["Published by"] = "publisher",
        ["Status"] = "status"
    };

    /// <summary>
    /// True only after areas have loaded and come back empty; a null list (not yet loaded) never
    /// asks for an area first.
    /// </summary>
    public bool NeedsAreaFirst => NeedsAreas(ActiveKind) && Areas != null && Areas.Count == 0;
    /// <summary>
    /// As with areas, only a loaded, empty airport list counts.
    /// </summary>
    public bool NeedsAirportFirst => ActiveKind == LibraryKind.GroundLayouts && Airports != null && Airports.Count == 0;

    public LibraryBrowseView BrowseView(EventCallback<int> pageChanged, EventCallback<int> pageSizeChanged) => new(
        Curated: this.Curated,
        SourceColumnLabel: this.Curated ? "Source" : "Published by",
        EmptyMessage: this.Curated ? "Nothing curated yet." : "Nothing published to the Library yet.",
        FilterText: this.FilterText,
        Page: this.Page,
        PageSize: this.PageSize,
        PageChanged: pageChanged,
        PageSizeChanged: pageSizeChanged,
        ServerTotal: this.ListsOf(this.ActiveKind).ServerTotal(this.Curated),
        FilterActive: this.FilterActive);

    public void NotifyChanged() => this.Changed?.Invoke();

    // ---- Per-kind lists --------------------------------------------------
    //
    // One KindLists<T> per kind owns that kind's per-tab slots.
    private readonly KindLists<LibraryAirportDto> airportLists;
    private readonly KindLists<LibraryRouteDto> routeLists;
    private readonly KindLists<LibraryRegionDto> regionLists;
    private readonly KindLists<LibraryScenarioDto> scenarioLists;
    private readonly KindLists<LibraryAircraftTypeDto> aircraftTypeLists;
    private readonly KindLists<LibraryAirlineDto> airlineLists;
    private readonly KindLists<LibraryGroundLayoutDto> groundLayoutLists;

    // Picks the instance for a kind, for the shared refresh/persist flow.
    private IKindLists ListsOf(LibraryKind kind) => kind switch
    {
        LibraryKind.Airports => this.airportLists,
        LibraryKind.Routes => this.routeLists,
        LibraryKind.Regions => this.regionLists,
        LibraryKind.Scenarios => this.scenarioLists,
        LibraryKind.AircraftTypes => this.aircraftTypeLists,
        LibraryKind.Airlines => this.airlineLists,
        _ => this.groundLayoutLists
    };

    // All KindLists, with the kind name their state keys are suffixed with.
    private IEnumerable<(string Kind, IKindLists Lists)> AllLists =>
        Enum.GetValues<LibraryKind>().Select(k => (k.ToString(), this.ListsOf(k)));

    /// <summary>True once the server reported a total for the active list: its rows are then one
    /// filtered page, and filtering happens on the server.</summary>
    public bool ServerPaged => this.ListsOf(this.ActiveKind).ServerTotal(this.Curated) != null;

    private static bool NeedsAreas(LibraryKind kind) =>
        kind is LibraryKind.Airports or LibraryKind.Routes or LibraryKind.Regions or LibraryKind.Scenarios;

    // FilterPopout's @bind-Page/@bind-PageSize callbacks.
    public async Task OnPageChangedAsync(int p)
    {
        this.Page = p;
        this.NotifyChanged();
        // Client-filtered lists already hold every item, so paging only needs a re-render.
        if (this.ServerPaged) await this.RefreshAsync();
    }

    public async Task OnPageSizeChangedAsync(int s)
    {
        this.PageSize = s;
        this.NotifyChanged();
        if (this.ServerPaged) await this.RefreshAsync();
    }

    public async Task SwitchTabAsync(LibraryTab tab)
    {
        this.ActiveTab = tab;
        // A new tab shows a different list, so paging starts over; the text filter is kept, unlike
        // a kind switch.
        this.Page = 1;
        this.CloneError = null;
        this.NotifyChanged();
        await this.EnsureLoadedAsync();
        this.NotifyChanged();
    }

    public async Task SwitchKindAsync(string value)
    {
        // An unknown kind name is ignored, leaving all state unchanged.
        if (Enum.TryParse<LibraryKind>(value, out var kind))
        {
            this.ActiveKind = kind;
            // Search text is reset because each kind matches different fields.
            this.FilterText = "";
            this.Page = 1;
            this.CloneError = null;
            // The first notify shows the switch at once; the second follows the load.
            this.NotifyChanged();
            await this.EnsureLoadedAsync();
            this.NotifyChanged();
        }
    }

    // The search box; server-paged kinds refetch after a debounce.
    public async Task OnFilterTextChangedAsync(string? text)
    {
        this.FilterText = text ?? "";
        // Any filter change returns to page 1 so the user is not left on a page past the end of
        // fewer results.
        this.Page = 1;
        this.NotifyChanged();
        if (this.ServerPaged) await this.DebouncedRefreshAsync();
    }

    // FilterPopout's @bind-Groups -- applies immediately, no debounce on a click.
    public async Task OnFilterGroupsChangedAsync()
    {
        // The groups have already changed in place through the binding; this only resets paging
        // and refetches.
        this.Page = 1;
        this.NotifyChanged();
        if (this.ServerPaged) await this.RefreshAsync();
    }

    // The server query for the active kind's current page: page/pageSize, the trimmed text
    // filter and each selected facet value.
    private string BuildQuery()
    {
        var parts = new List<string> { $"page={this.Page}", $"pageSize={this.PageSize}" };
        // The text is trimmed only for the server; the local TextMatches uses FilterText as typed.
        // Example: " kjfk " sends q=kjfk.
        if (!string.IsNullOrWhiteSpace(this.FilterText)) parts.Add("q=" + Uri.EscapeDataString(this.FilterText.Trim()));
        foreach (var group in this.ActiveFilterGroups)
        {
            // Groups with no server parameter are left out of the query instead of failing it.
            if (!FacetParam.TryGetValue(group.Label, out var param)) continue;
            // Status values are sent lowercase.
            parts.AddRange(group.Selected.Select(v => param + "=" + Uri.EscapeDataString(
                group.Label == "Status" ? v.ToLowerInvariant() : v)));
        }
        return string.Join('&', parts);
    }

    // Fetch the active kind's current page from the server, then its facets if server-paged and
    // not yet loaded. Unless forced, an already-loaded list is kept when `keepLoaded` is set or
    // when it is not server-paged.
    public async Task RefreshAsync(bool force = false, bool keepLoaded = false)
    {
        var lists = this.ListsOf(this.ActiveKind);
        // A list already loaded is only reused when it is client-filtered (no server total) or the
        // caller asked to keep it; server-paged lists otherwise refetch so the page, query and
        // facets in view match the current state.
        if (!force && lists.IsLoaded(this.Curated) && (keepLoaded || lists.ServerTotal(this.Curated) == null))
            return;
        // Cancel before replacing the source so a slower earlier fetch cannot overwrite the newer
        // page when it finishes; the cancelled one ends in the catch below.
        this.refreshCts?.Cancel();
        this.refreshCts = new();
        var ct = this.refreshCts.Token;
        try
        {
            await lists.LoadPageAsync(this.library, this.Curated, this.BuildQuery(), ct);
            // Facets are fetched only once per tab for server-paged lists, and only after the page
            // load, because ServerTotal being non-null is what marks the list as server-paged.
            if (lists.ServerTotal(this.Curated) != null && !lists.HasFacets(this.Curated))
                await lists.LoadFacetsAsync(this.library, this.Curated, ct);
        }
        catch (OperationCanceledException) { /* a superseded refresh */ }
        // Runs after a cancellation as well, so the view re-renders whichever result is current.
        this.NotifyChanged();
    }

    private async Task DebouncedRefreshAsync()
    {
        // Each keystroke cancels the previous wait, so only the last change inside 300 ms reaches
        // RefreshAsync.
        this.debounceCts?.Cancel();
        this.debounceCts = new();
        try
        {
            await Task.Delay(300, this.debounceCts.Token);
            await this.RefreshAsync();
        }
        catch (OperationCanceledException) { /* superseded by a newer keystroke -- only the last one fires */ }
    }

    // Hydrate all KindLists + areas + airports from the persisted component state.
    public void Restore()
    {
        // Each kind restores under its own kind-name suffix, so the key sets of different kinds
        // never overlap.
        foreach (var (kind, lists) in this.AllLists)
            lists.Restore(this.state, kind);
        // A missing entry leaves Areas null, which lets EnsureLoadedAsync fetch it.
        this.Areas = this.state.TryTakeFromJson<List<AreaDto>>("Areas", out var a) ? a : null;
        this.Airports = this.state.TryTakeFromJson<List<AirportDto>>("Airports", out var ap) ? ap : null;
    }

    public void Persist()
    {
        foreach (var (kind, lists) in this.AllLists)
            lists.Persist(this.state, kind);
        // A null list is persisted too, and restores as null so it will load again.
        this.state.PersistAsJson("Areas", this.Areas);
        this.state.PersistAsJson("Airports", this.Airports);
    }

    // Refresh the active kind and fetch what it still needs: areas for the first four kinds,
    // airports for GroundLayouts, each skipped while already loaded.
    public async Task EnsureLoadedAsync(bool initial = false)
    {
        try
        {
            // The list refresh and the area/airport loads run in parallel; if any of them throws,
            // the whole call reports through LoadError rather than escaping to the page.
            await Task.WhenAll(
                this.RefreshAsync(force: this.ServerPaged && !initial, keepLoaded: initial),
                NeedsAreas(this.ActiveKind) && this.Areas == null ? this.LoadAreasAsync() : Task.CompletedTask,
                this.ActiveKind == LibraryKind.GroundLayouts && this.Airports == null ? this.LoadAirportsAsync() : Task.CompletedTask);
        }
        catch (Exception ex)
        {
            // A cancelled refresh never lands here, since RefreshAsync catches
            // OperationCanceledException itself.
            this.LoadError = $"Could not load the Library: {ApiProblem.Describe(ex)}";
        }
    }

    // The areas and airports loaders.
    private async Task LoadAreasAsync() => this.Areas = await this.world.GetAreasAsync();
    private async Task LoadAirportsAsync() => this.Airports = await this.world.GetAirportsAsync();

    // Clears the kind's cached list, then forces a refetch.
    public async Task ReloadKindAsync()
    {
        // This clears the slot for the opposite tab to the one shown, while the forced refresh
        // below reloads the shown tab.
        this.ListsOf(this.ActiveKind).Clear(!this.Curated);
        await this.RefreshAsync(force: true);
    }

    // Pull one item's newer curated version, then reload the active kind.
    public async Task UpdateFromCuratedAsync(string kindSegment, Guid id, string label)
    {
        // Clear the last error and mark the item busy before the request so the toolbar shows
        // progress at once.
        this.CloneError = null;
        this.CloningId = id;
        this.NotifyChanged();
        try
        {
            var response = await this.library.UpdateFromCuratedAsync(kindSegment, id);
            // A failed update stays inline through CloneError with no toast and no reload; the
            // finally block still clears CloningId.
            if (!response.IsSuccessStatusCode)
            {
                // The status code becomes the fallback text when the response carries no readable
                // problem message.
                this.CloneError = await ApiProblem.ReadMessageAsync(response, $"Update failed ({response.StatusCode}).");
                return;
            }
            this.toasts.Success($"Updated {label} to the latest curated version.");
            // Reloading makes the updated item show its new owned/update state.
            await this.ReloadKindAsync();
        }
        finally { this.CloningId = null; this.NotifyChanged(); }
    }

    // ---- Filter popout infrastructure -----------------------------------

    // One cached group list per (kind, tab), together with the dataset it was built from.
    private readonly Dictionary<(LibraryKind Kind, LibraryTab Tab), (object Src, List<FilterPopout.Group> Groups)> filterGroupCache = new();

    /// <summary>The active kind's filter-popout groups, cached per (kind, tab) against
    /// the identity of the backing dataset. A rebuild keeps the previous selections through
    /// PreserveSelections.</summary>
    public List<FilterPopout.Group> ActiveFilterGroups
    {
        get
        {
            var key = (this.ActiveKind, this.ActiveTab);
            var src = this.ListsOf(this.ActiveKind).For(this.Curated);
            this.filterGroupCache.TryGetValue(key, out var cached);
            // Groups are reused only while the backing list is the very same instance; any reload
            // that swaps in a new list rebuilds them.
            if (cached.Groups != null && cached.Src == src)
                return cached.Groups;
            var groups = this.BuildFilterGroups();
            // Carry the user's ticked options over to the rebuilt groups, so a refetch does not
            // silently drop the active filter.
            if (cached.Groups != null)
                FilterPopout.PreserveSelections(groups, cached.Groups);
            // Stored per (kind, tab), so each tab of each kind keeps its own selections.
            this.filterGroupCache[key] = (src, groups);
            return groups;
        }
    }

    // The active kind's groups: a server-paged list offers the server's facet values, any other
    // list the distinct values of its loaded rows.
    private List<FilterPopout.Group> BuildFilterGroups()
    {
        var lists = this.ListsOf(this.ActiveKind);
        FilterPopout.Group Field(string label, IEnumerable<string?> values) => Group(label,
            this.ServerPaged ? lists.FacetOptions(this.Curated, FacetParam[label]) : DistinctOptions(values!));
        var status = Group("Status", [("Available", "Available"), ("Owned", "Owned"), ("Update", "Update available")]);
        var publishedBy = Field("Published by", lists.PublishedBy(this.Curated));
        return this.ActiveKind switch
        {
            LibraryKind.Airports => [Field("Country", (this.CurrentAirports ?? []).Select(a => a.Country)),
                Field("Area", (this.CurrentAirports ?? []).Select(a => a.AreaName)), publishedBy, status],
            LibraryKind.Routes => [Group("Type", EnumOptions<AtcTrainer.Contracts.Enums.RouteType>()),
                Field("Source area", (this.CurrentRoutes ?? []).Select(r => r.SourceAreaName)),
                Field("Airport", (this.CurrentRoutes ?? []).Select(r => r.AirportIcao)), publishedBy, status],
            LibraryKind.Regions => [Group("Shape", EnumOptions<AtcTrainer.Contracts.Enums.RegionShape>()),
                Field("Source area", (this.CurrentRegions ?? []).Select(r => r.SourceAreaName)), publishedBy, status],
            LibraryKind.Scenarios => [Field("Source area", (this.CurrentScenarios ?? []).Select(s => s.SourceAreaName)), publishedBy, status],
            LibraryKind.GroundLayouts => [Field("Airport", (this.CurrentGroundLayouts ?? []).Select(g => g.SourceAirportIcao)),
                Group("Origin", EnumOptions<AtcTrainer.Contracts.Enums.GroundLayoutSource>()), publishedBy, status],
            _ => [publishedBy, status],
        };
    }

    // Sorted, case-insensitively distinct non-blank options for a text field.
    private static List<(string Key, string Label)> DistinctOptions(IEnumerable<string> values)
        => values.Where(v => !string.IsNullOrWhiteSpace(v))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(v => v, StringComparer.OrdinalIgnoreCase)
            .Select(v => (v, v))
            .ToList();

    // Options from a known enum -- every value is offered.
    private static List<(string Key, string Label)> EnumOptions<T>() where T : struct, Enum
        => Enum.GetValues<T>().Select(v => (v.ToString(), v.ToString())).ToList();

    /// <summary>The status key from an item's owned/update-available flags.</summary>
    private static string StatusKey(bool alreadyOwned, bool updateAvailable)
        => updateAvailable ? "Update" : alreadyOwned ? "Owned" : "Available";

    private static FilterPopout.Group Group(string label, List<(string Key, string Label)> options) => new() { Label = label, Options = options };

    // A group passes when nothing is selected, or the item's key is selected.
    private bool InGroup(string label, string? key)
    {
        var g = this.ActiveFilterGroups.FirstOrDefault(g => g.Label == label);
        // Selected keys compare case-insensitively, matching how DistinctOptions merges options
        // that differ only in case. A null key fails any group that has a selection.
        return g == null || g.Selected.Count == 0 || (key != null && g.Selected.Contains(key, StringComparer.OrdinalIgnoreCase));
    }

    // Case-insensitive "contains" for the text filter box.
    private static bool TextMatches(string text, params string?[] fields)
        => string.IsNullOrWhiteSpace(text) || fields.Any(f => f?.Contains(text, StringComparison.OrdinalIgnoreCase) == true);

    // The filtered list per kind. Server-paged lists are already the filtered page; otherwise
    // FilterText and the filter groups are applied locally. An unloaded list reads as empty.

    public List<LibraryAirportDto> FilteredAirports => this.ServerPaged
        ? this.CurrentAirports ?? []
        : (this.CurrentAirports ?? []).Where(a => TextMatches(this.FilterText, a.Icao, a.Name, a.City))
            .Where(a => this.InGroup("Country", a.Country) && this.InGroup("Area", a.AreaName)
                && this.InGroup("Published by", a.PublishedByDisplayName) && this.InGroup("Status", StatusKey(a.AlreadyOwned, a.UpdateAvailable))).ToList();

    public List<LibraryRouteDto> FilteredRoutes => this.ServerPaged
        ? this.CurrentRoutes ?? []
        : (this.CurrentRoutes ?? []).Where(r => TextMatches(this.FilterText, r.Name))
            .Where(r => this.InGroup("Type", r.RouteType.ToString()) && this.InGroup("Source area", r.SourceAreaName)
                && this.InGroup("Airport", r.AirportIcao) && this.InGroup("Published by", r.PublishedByDisplayName)
                && this.InGroup("Status", StatusKey(r.AlreadyOwned, r.UpdateAvailable))).ToList();

    public List<LibraryRegionDto> FilteredRegions => this.ServerPaged
        ? this.CurrentRegions ?? []
        : (this.CurrentRegions ?? []).Where(r => TextMatches(this.FilterText, r.Name))
            .Where(r => this.InGroup("Shape", r.Shape.ToString()) && this.InGroup("Source area", r.SourceAreaName)
                && this.InGroup("Published by", r.PublishedByDisplayName)
                && this.InGroup("Status", StatusKey(r.AlreadyOwned, r.UpdateAvailable))).ToList();

    public List<LibraryScenarioDto> FilteredScenarios => this.ServerPaged
        ? this.CurrentScenarios ?? []
        : (this.CurrentScenarios ?? []).Where(s => TextMatches(this.FilterText, s.Name))
            .Where(s => this.InGroup("Source area", s.SourceAreaName)
                && this.InGroup("Published by", s.PublishedByDisplayName) && this.InGroup("Status", StatusKey(s.AlreadyOwned, s.UpdateAvailable))).ToList();

    public List<LibraryAircraftTypeDto> FilteredAircraftTypes => this.ServerPaged
        ? this.CurrentAircraftTypes ?? []
        : (this.CurrentAircraftTypes ?? []).Where(t => TextMatches(this.FilterText, t.Code, t.Name))
            .Where(t => this.InGroup("Published by", t.PublishedByDisplayName) && this.InGroup("Status", StatusKey(t.AlreadyOwned, t.UpdateAvailable))).ToList();

    public List<LibraryAirlineDto> FilteredAirlines => this.ServerPaged
        ? this.CurrentAirlines ?? []
        : (this.CurrentAirlines ?? []).Where(a => TextMatches(this.FilterText, a.IcaoCode, a.AirlineName))
            .Where(a => this.InGroup("Published by", a.PublishedByDisplayName) && this.InGroup("Status", StatusKey(a.AlreadyOwned, a.UpdateAvailable))).ToList();

    public List<LibraryGroundLayoutDto> FilteredGroundLayouts => this.ServerPaged
        ? this.CurrentGroundLayouts ?? []
        : (this.CurrentGroundLayouts ?? []).Where(g => TextMatches(this.FilterText, g.Name, g.SourceAirportIcao))
            .Where(g => this.InGroup("Airport", g.SourceAirportIcao) && this.InGroup("Origin", g.SourceKind.ToString())
                && this.InGroup("Published by", g.PublishedByDisplayName)
                && this.InGroup("Status", StatusKey(g.AlreadyOwned, g.UpdateAvailable))).ToList();

    // One in-flight refetch at a time, and one pending debounce: each new one cancels the
    // previous through its CancellationTokenSource.
    private CancellationTokenSource? refreshCts, debounceCts;
}
