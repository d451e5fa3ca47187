/*
 * Renders the Library table for whichever kind `Model.ActiveKind` selects, as one generic
 * `LibraryKindTable<TItem>` per render pass. `BuildRenderTree` hands `RenderKindTable` that kind's
 * current and filtered lists, a metadata extractor, column definitions and two per-row actions.
 * `RenderKindTable` wraps each row's action in a `LibraryAdoptButton`, and `AddColumn` emits the
 * `DataColumn` children of the columns fragment. Previews go through the `Clone` model. Updates go
 * to `Model.UpdateFromCuratedAsync` with a kind slug, the row id and a label. `Model.CloningId`
 * marks which single row shows as updating.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AtcTrainer.Contracts.Library;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace AtcTrainer.Web.Client.Shared.Editor;

/// <summary>
/// The per-kind data tables of the Library browse component.
/// <see cref="LibraryBrowseModel.ActiveKind"/> selects which kind's table renders.
/// </summary>
public class LibraryTables : ComponentBase
{
    /// <summary>
    /// Supplies the active kind, each kind's current and filtered lists, the `Curated` flag,
    /// `CloningId` and the update call used by every row button.
    /// </summary>
    [Parameter, EditorRequired]
    public LibraryBrowseModel Model { get; set; } = default!;

    /// <summary>
    /// Supplies the per-kind preview openers wired to each row's `OnPreview`.
    /// </summary>
    [Parameter, EditorRequired]
    public LibraryCloneModel Clone { get; set; } = default!;

    /// <summary>
    /// The Library's own <c>LibraryBrowseView</c>, passed through to each kind's
    /// <c>LibraryKindTable</c>.
    /// </summary>
    [Parameter, EditorRequired]
    public LibraryBrowseView Browse { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Every case returns straight after its table, so exactly one table is emitted per render.
        switch (Model.ActiveKind)
        {
            case LibraryKind.Airports:
                // Airports is the only kind that passes a clones hint; every other kind passes
                // null, so its table never receives a `ClonesHint` parameter.
                RenderKindTable<LibraryAirportDto>(
                    builder,
                    Model.CurrentAirports,
                    Model.FilteredAirports,
                    "airports",
                    "How many people have cloned this exact entry, a rough signal of which of several same-ICAO entries is the trusted one.",
                    a => (a.Id, a.CloneCount, a.PublishedByDisplayName, a.UpdatedAtUtc),
                    columns =>
                    {
                        AddColumn<LibraryAirportDto>(columns, "ICAO", a => a.Icao);
                        AddColumn<LibraryAirportDto>(columns, "Name", a => a.Name);
                        AddColumn<LibraryAirportDto>(columns, "City", a => a.City);
                        AddColumn<LibraryAirportDto>(columns, "Area", a => a.AreaName);
                        // The "num" class marks numeric columns; text columns pass no class and
                        // get none.
                        AddColumn<LibraryAirportDto>(columns, "Runways", a => a.RunwayCount, "num");
                    },
                    a => (a.AlreadyOwned, a.UpdateAvailable, a.Id),
                    a => Clone.OpenAirportAsync(a),
                    a => Model.UpdateFromCuratedAsync("airports", a.Id, a.Icao));
                return;

            case LibraryKind.Routes:
                RenderKindTable<LibraryRouteDto>(
                    builder,
                    Model.CurrentRoutes,
                    Model.FilteredRoutes,
                    "routes",
                    null,
                    r => (r.Id, r.CloneCount, r.PublishedByDisplayName, r.UpdatedAtUtc),
                    columns =>
                    {
                        AddColumn<LibraryRouteDto>(columns, "Name", r => r.Name);
                        AddColumn<LibraryRouteDto>(columns, "Type", r => r.RouteType);
                        AddColumn<LibraryRouteDto>(columns, "Legs", r => r.LegCount, "num");
                        AddColumn<LibraryRouteDto>(columns, "Source area", r => r.SourceAreaName);
                        // Routes without an airport show an em dash instead of an empty cell.
                        AddColumn<LibraryRouteDto>(columns, "Airport", r => r.AirportIcao ?? "—");
                    },
                    r => (r.AlreadyOwned, r.UpdateAvailable, r.Id),
                    r => Clone.OpenRouteAsync(r),
                    r => Model.UpdateFromCuratedAsync("routes", r.Id, r.Name));
                return;

            case LibraryKind.Regions:
                RenderKindTable<LibraryRegionDto>(
                    builder,
                    Model.CurrentRegions,
                    Model.FilteredRegions,
                    "regions",
                    null,
                    r => (r.Id, r.CloneCount, r.PublishedByDisplayName, r.UpdatedAtUtc),
                    columns =>
                    {
                        AddColumn<LibraryRegionDto>(columns, "Name", r => r.Name);
                        AddColumn<LibraryRegionDto>(columns, "Shape", r => r.Shape);
                        AddColumn<LibraryRegionDto>(columns, "Source area", r => r.SourceAreaName);
                    },
                    r => (r.AlreadyOwned, r.UpdateAvailable, r.Id),
                    r => Clone.OpenRegionAsync(r),
                    r => Model.UpdateFromCuratedAsync("regions", r.Id, r.Name));
                return;

            case LibraryKind.Scenarios:
                // This hint is emitted at sequence 0, ahead of the table, and appears only on the
                // scenarios tab.
                builder.AddMarkupContent(0, "<p class=\"field-hint\">Cloning (or updating) a scenario also clones or reuses every route, region, aircraft type and airline it references.</p>\n        ");
                RenderKindTable<LibraryScenarioDto>(
                    builder,
                    Model.CurrentScenarios,
                    Model.FilteredScenarios,
                    "scenarios",
                    null,
                    s => (s.Id, s.CloneCount, s.PublishedByDisplayName, s.UpdatedAtUtc),
                    columns =>
                    {
                        AddColumn<LibraryScenarioDto>(columns, "Name", s => s.Name);
                        // The `Value` delegate still yields the raw minutes, while the custom cell
                        // renders the number followed by " min". A 45-minute scenario therefore
                        // displays "45 min".
                        AddColumn<LibraryScenarioDto>(columns, "Duration", s => s.DurationMinutes, "num",
                            s => cell =>
                            {
                                cell.AddContent(0, s.DurationMinutes);
                                cell.AddContent(1, " min");
                            });
                        AddColumn<LibraryScenarioDto>(columns, "Source area", s => s.SourceAreaName);
                    },
                    s => (s.AlreadyOwned, s.UpdateAvailable, s.Id),
                    s => Clone.OpenScenarioAsync(s),
                    s => Model.UpdateFromCuratedAsync("scenarios", s.Id, s.Name));
                return;

            case LibraryKind.AircraftTypes:
                RenderKindTable<LibraryAircraftTypeDto>(
                    builder,
                    Model.CurrentAircraftTypes,
                    Model.FilteredAircraftTypes,
                    "aircraft types",
                    null,
                    t => (t.Id, t.CloneCount, t.PublishedByDisplayName, t.UpdatedAtUtc),
                    columns =>
                    {
                        AddColumn<LibraryAircraftTypeDto>(columns, "Code", t => t.Code);
                        AddColumn<LibraryAircraftTypeDto>(columns, "Name", t => t.Name);
                    },
                    t => (t.AlreadyOwned, t.UpdateAvailable, t.Id),
                    t => Clone.OpenAircraftTypeAsync(t),
                    t => Model.UpdateFromCuratedAsync("aircraft-types", t.Id, t.Code));
                return;

            case LibraryKind.Airlines:
                RenderKindTable<LibraryAirlineDto>(
                    builder,
                    Model.CurrentAirlines,
                    Model.FilteredAirlines,
                    "airlines",
                    null,
                    a => (a.Id, a.CloneCount, a.PublishedByDisplayName, a.UpdatedAtUtc),
                    columns =>
                    {
                        AddColumn<LibraryAirlineDto>(columns, "ICAO", a => a.IcaoCode);
                        AddColumn<LibraryAirlineDto>(columns, "Airline", a => a.AirlineName);
                    },
                    a => (a.AlreadyOwned, a.UpdateAvailable, a.Id),
                    a => Clone.OpenAirlineAsync(a),
                    a => Model.UpdateFromCuratedAsync("airlines", a.Id, a.IcaoCode));
                return;

            // Any `ActiveKind` not matched above, not only ground layouts, falls through to the
            // ground-layouts table.
            default:
                RenderKindTable<LibraryGroundLayoutDto>(
                    builder,
                    Model.CurrentGroundLayouts,
                    Model.FilteredGroundLayouts,
                    "ground layouts",
                    null,
                    g => (g.Id, g.CloneCount, g.PublishedByDisplayName, g.UpdatedAtUtc),
                    columns =>
                    {
                        AddColumn<LibraryGroundLayoutDto>(columns, "Name", g => g.Name);
                        AddColumn<LibraryGroundLayoutDto>(columns, "Airport", g => g.SourceAirportIcao);
                        AddColumn<LibraryGroundLayoutDto>(columns, "Shapes", g => g.ShapeCount, "num");
                    },
                    g => (g.AlreadyOwned, g.UpdateAvailable, g.Id),
                    g => Clone.OpenGroundLayoutAsync(g),
                    g => Model.UpdateFromCuratedAsync("ground-layouts", g.Id, g.Name));
                return;
        }
    }

    /// <summary>
    /// Builds one `LibraryKindTable&lt;TItem&gt;` from kind-specific delegates, so all seven kinds
    /// share a single table layout. `meta` returns id, clone count, publisher name and update time
    /// for each row. `state` returns the ownership and update flags plus the id that `CloningId` is
    /// compared against.
    /// </summary>
    private void RenderKindTable<TItem>(
        RenderTreeBuilder builder,
        IReadOnlyList<TItem> current,
        IReadOnlyList<TItem> filtered,
        string nounPlural,
        string? clonesHint,
        Func<TItem, (Guid, int, string, DateTimeOffset?)> meta,
        RenderFragment columns,
        Func<TItem, (bool AlreadyOwned, bool UpdateAvailable, Guid Id)> state,
        Func<TItem, Task> onPreview,
        Func<TItem, Task> onUpdate)
    {
        builder.OpenComponent<LibraryKindTable<TItem>>(1);
        builder.AddComponentParameter(2, "Current", current);
        builder.AddComponentParameter(3, "Filtered", filtered);
        builder.AddComponentParameter(4, "NounPlural", nounPlural);
        // The parent's `Browse` view is forwarded unchanged to every kind's table.
        builder.AddComponentParameter(5, "Browse", Browse);
        // When `clonesHint` is null the parameter is left out entirely rather than set to null.
        if (clonesHint is not null)
        {
            builder.AddComponentParameter(6, "ClonesHint", clonesHint);
        }
        builder.AddComponentParameter(7, "Meta", meta);
        // `columns` is a fragment that the table renders itself, so the `DataColumn` components
        // added by `AddColumn` appear inside `LibraryKindTable`.
        builder.AddAttribute(8, "Columns", columns);
        // The `Action` fragment runs once per row at render time, so `state(item)` is read fresh
        // on every render.
        builder.AddAttribute(9, "Action", (RenderFragment<TItem>)(item => button =>
        {
            var (alreadyOwned, updateAvailable, id) = state(item);
            button.OpenComponent<LibraryAdoptButton>(0);
            button.AddComponentParameter(1, "AlreadyOwned", alreadyOwned);
            button.AddComponentParameter(2, "UpdateAvailable", updateAvailable);
            button.AddComponentParameter(3, "Curated", Model.Curated);
            // Only the row whose id equals `Model.CloningId` shows as updating. When `CloningId`
            // matches no row, every button shows `Updating` false.
            button.AddComponentParameter(4, "Updating", Model.CloningId == id);
            // Creating the callback with `this` as receiver makes this component re-render once
            // the handler's task completes. Each lambda captures its own row's `item`.
            button.AddComponentParameter(5, "OnPreview", EventCallback.Factory.Create(this, () => onPreview(item)));
            button.AddComponentParameter(6, "OnUpdate", EventCallback.Factory.Create(this, () => onUpdate(item)));
            button.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Adds one `DataColumn&lt;TItem&gt;` inside the columns fragment. Its sequence numbers 0–4 are
    /// local to that fragment's builder. `Class` and `Cell` are set only when supplied, so columns
    /// without them keep the column's defaults.
    /// </summary>
    private static void AddColumn<TItem>(
        RenderTreeBuilder builder,
        string title,
        Func<TItem, object?> value,
        string? cssClass = null,
        RenderFragment<TItem>? cell = null)
    {
        builder.OpenComponent<DataColumn<TItem>>(0);
        builder.AddComponentParameter(1, "Title", title);
        builder.AddComponentParameter(2, "Value", value);
        if (cssClass is not null)
        {
            builder.AddComponentParameter(3, "Class", cssClass);
        }
        if (cell is not null)
        {
            builder.AddAttribute(4, "Cell", cell);
        }
        builder.CloseComponent();
    }
}
