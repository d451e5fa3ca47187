using AtcTrainer.Contracts.Airports;
using AtcTrainer.Contracts.Library;
using AtcTrainer.Contracts.Airlines;
using AtcTrainer.Contracts.Areas;
using AtcTrainer.Contracts.Enums;
using AtcTrainer.Contracts.Routes;
using AtcTrainer.Web.Client.Services;
using AtcTrainer.Web.Client.Services.Api;
using System.Net;

namespace AtcTrainer.Web.Client.Shared.Editor;

/// <summary>
/// The library's clone flow as plain state: the clone dialog's open/closed state, its target
/// options, the chosen target, the in-flight and error flags, and the loaded
/// preview behind it. Opening one per-kind preview populates exactly one
/// <c>Preview*</c> member, so the host's unconditional dialog render is unchanged.
/// Narrow-constructed: exactly
/// what the clone flow touches — the library API, the shared browse model
/// (reload after a clone lands; registration; option lists) and toasts.
/// </summary>
public sealed class LibraryCloneModel
{
    /// <summary>
    /// These are set once by the constructor. The browse model is shared, and every state change
    /// here is announced through its NotifyChanged so the host re-renders.
    /// </summary>
    private ILibraryApi _library;
    private LibraryBrowseModel _browse;
    private IToastService _toasts;

    /// <summary><see cref="LibraryCloneModel"/>: the narrow collaborators
    /// (the library API, the shared browse model and toasts).</summary>
    public LibraryCloneModel(ILibraryApi library, LibraryBrowseModel browse, IToastService toasts)
    {
        _library = library;
        _browse = browse;
        _toasts = toasts;
    }

    /// <summary>Whether the clone dialog is open.</summary>
    public bool IsOpen { get; private set; }

    /// <summary>The library kind the open clone belongs to.</summary>
    public LibraryKind Kind { get; private set; }

    /// <summary>The shared row id being cloned.</summary>
    public Guid SourceId { get; private set; }

    /// <summary>The title shown in the clone dialog's header.</summary>
    public string Title { get; private set; } = "";

    /// <summary>The "source" line shown in the clone dialog's header.</summary>
    public string? SourceLabel { get; private set; }

    /// <summary>The radio-button options the clone dialog offers as targets.</summary>
    public List<LibraryCloneDialog.TargetOption>? TargetOptions { get; private set; }

    /// <summary>The label above the target options.</summary>
    public string TargetLabel { get; private set; } = "Clone into";

    /// <summary>The empty-state message when there are no target options.</summary>
    public string EmptyTargetMessage { get; private set; } = "";

    /// <summary>The chosen target's id, or null when none is selected.</summary>
    public Guid? TargetId { get; set; }

    /// <summary>Whether the preview HTTP call is in flight.</summary>
    public bool LoadingPreview { get; private set; }

    /// <summary>The loaded preview's failure message, or null when not yet failed.</summary>
    public string? Error { get; private set; }

    /// <summary>The preview opened by <see cref="OpenAirportAsync"/>; null otherwise.</summary>
    public LibraryAirportPreviewDto? PreviewAirport { get; private set; }
    /// <summary>The preview opened by <see cref="OpenRouteAsync"/>; null otherwise.</summary>
    public LibraryRoutePreviewDto? PreviewRoute { get; private set; }
    /// <summary>The preview opened by <see cref="OpenRegionAsync"/>; null otherwise.</summary>
    public LibraryRegionPreviewDto? PreviewRegion { get; private set; }
    /// <summary>The preview opened by <see cref="OpenScenarioAsync"/>; null otherwise.</summary>
    public LibraryScenarioDto? PreviewScenario { get; private set; }
    /// <summary>The preview opened by <see cref="OpenGroundLayoutAsync"/>; null otherwise.</summary>
    public LibraryGroundLayoutDto? PreviewGroundLayout { get; private set; }
    /// <summary>The preview opened by <see cref="OpenAircraftTypeAsync"/>; null otherwise.</summary>
    public LibraryAircraftTypeDto? PreviewAircraftType { get; private set; }
    /// <summary>The preview opened by <see cref="OpenAirlineAsync"/>; null otherwise.</summary>
    public LibraryAirlineDto? PreviewAirline { get; private set; }

    /// <summary>Close the clone dialog.</summary>
    public void Close()
    {
        // Only the open flag is cleared. The preview, Kind and TargetId stay until the next Open
        // resets them, and nothing is reloaded.
        IsOpen = false;
        _browse.NotifyChanged();
    }

    /// <summary>
    /// The target pre-selection is the SOURCE row's own area or
    /// airport (by name — the shared projections carry the source's
    /// presentation names, not its ids). Case-insensitive; null/unmatched
    /// leaves the picker without a selection.
    /// </summary>
    private Guid? PreselectAreaId(string? sourceAreaName)
        => string.IsNullOrEmpty(sourceAreaName) ? null
            : _browse.Areas?.FirstOrDefault(a => string.Equals(a.Name, sourceAreaName, StringComparison.OrdinalIgnoreCase))?.Id;

    /// <summary>
    /// Same rule as the area preselection, matched on ICAO: empty or unmatched input, or no loaded
    /// airports, gives null.
    /// </summary>
    private Guid? PreselectAirportId(string? sourceIcao)
        => string.IsNullOrEmpty(sourceIcao) ? null
            : _browse.Airports?.FirstOrDefault(a => string.Equals(a.Icao, sourceIcao, StringComparison.OrdinalIgnoreCase))?.Id;

    /// <summary>Clears every per-preview member and open-state so a new Open-* call
    /// starts from a known-empty state — only one preview is ever loaded at a time.</summary>
    private void Reset()
    {
        PreviewAirport = null;
        PreviewRoute = null;
        PreviewRegion = null;
        PreviewScenario = null;
        PreviewGroundLayout = null;
        PreviewAircraftType = null;
        PreviewAirline = null;
        Error = null;
        TargetId = null;
    }

    /// <summary>Shared open-state initialisation for every Open-* below — only the
    /// per-kind labels, target options and which <c>Preview*</c> member the caller
    /// then fills in differ.</summary>
    private void Open(LibraryKind kind, Guid sourceId, string title, string? sourceLabel,
        CloneTarget target, string? preselectBy = null)
    {
        // Reset must run first. Every Preview member is cleared, so after the Open call below
        // exactly one gets filled and an earlier Error or TargetId never leaks into the new
        // dialog.
        Reset();
        Kind = kind;
        SourceId = sourceId;
        Title = title;
        SourceLabel = sourceLabel;
        switch (target)
        {
            case CloneTarget.Area:
                TargetLabel = "Clone into";
                EmptyTargetMessage = "Create an area first — a clone needs somewhere to land.";
                // A null area list on the browse model gives an empty option list, not null, so
                // the dialog shows EmptyTargetMessage rather than hiding the picker.
                TargetOptions = (_browse.Areas ?? new List<AreaDto>()).Select(ar => new LibraryCloneDialog.TargetOption(ar.Id, ar.Name)).ToList();
                // Preselection runs after the options are built and matches by name. A source area
                // the caller doesn't own leaves TargetId null.
                TargetId = PreselectAreaId(preselectBy);
                break;
            case CloneTarget.Airport:
                TargetLabel = "Clone onto";
                EmptyTargetMessage = "Create an airport first — a ground layout clone needs somewhere to land.";
                // Airport options are labelled "ICAO — Name", for example "EGLL — Heathrow", while
                // preselection matches on the ICAO alone.
                TargetOptions = (_browse.Airports ?? new List<AirportDto>()).Select(ap => new LibraryCloneDialog.TargetOption(ap.Id, ap.Icao + " — " + ap.Name)).ToList();
                TargetId = PreselectAirportId(preselectBy);
                break;
            default:
                // Aircraft types and airlines pick no target. A null TargetOptions tells the
                // dialog to show no picker, which differs from an empty list. TargetLabel and
                // EmptyTargetMessage keep their previous values.
                TargetOptions = null;
                break;
        }

        // The dialog opens before any preview load, so the header and picker render while
        // LoadingPreview is still true.
        IsOpen = true;
        _browse.NotifyChanged();
    }

    /// <summary>Shared preview-load for every Open-* preview below: fetch
    /// the <paramref name="segment"/> kind's preview of <paramref name="id"/>,
    /// surfacing load failures via <see cref="Error"/>
    /// rather than propagating, and always signalling that the flag flipped.</summary>
    private async Task<T?> LoadPreviewAsync<T>(string segment, Guid id)
        where T : class
    {
        // Error is the only failure signal here, and the returned null just leaves the Preview
        // member empty. Exceptions never reach the caller.
        LoadingPreview = true;
        try
        {
            return await _library.GetPreviewAsync<T>(segment, id);
        }
        catch (Exception ex)
        {
            Error = "Could not load preview: " + ApiProblem.Describe(ex);
            return null;
        }
        finally
        {
            // This runs on success and on failure, so the spinner always clears and the host
            // re-renders with the Error; the caller notifies again once it has stored the preview.
            LoadingPreview = false;
            _browse.NotifyChanged();
        }
    }

    /// <summary>Opens the clone dialog's preview for <paramref name="a"/>.</summary>
    public async Task OpenAirportAsync(LibraryAirportDto a)
    {
        // The dialog is opened synchronously, then the airport's richer preview is fetched. Only
        // this kind and routes and regions make an HTTP call.
        Open(LibraryKind.Airports, a.Id, a.Icao + " — " + a.Name, "From: " + a.AreaName, CloneTarget.Area, preselectBy: a.AreaName);
        PreviewAirport = await LoadPreviewAsync<LibraryAirportPreviewDto>("airports", a.Id);
        _browse.NotifyChanged();
    }

    /// <summary>Opens the clone dialog's preview for <paramref name="r"/>.</summary>
    public async Task OpenRouteAsync(LibraryRouteDto r)
    {
        Open(LibraryKind.Routes, r.Id, r.Name, "From: " + r.SourceAreaName, CloneTarget.Area, preselectBy: r.SourceAreaName);
        PreviewRoute = await LoadPreviewAsync<LibraryRoutePreviewDto>("routes", r.Id);
        _browse.NotifyChanged();
    }

    /// <summary>Opens the clone dialog's preview for <paramref name="r"/>.</summary>
    public async Task OpenRegionAsync(LibraryRegionDto r)
    {
        Open(LibraryKind.Regions, r.Id, r.Name, "From: " + r.SourceAreaName, CloneTarget.Area, preselectBy: r.SourceAreaName);
        PreviewRegion = await LoadPreviewAsync<LibraryRegionPreviewDto>("regions", r.Id);
        _browse.NotifyChanged();
    }

    /// <summary>
    /// The scenario's list projection already carries every preview fact
    /// (rating, weather, every element) — the SAME data that flows into
    /// LibraryScenarioDto is what the preview body renders from this model.
    /// Clone flow otherwise matches Open-Airport/Route/Region.
    /// </summary>
    public Task OpenScenarioAsync(LibraryScenarioDto s)
    {
        Open(LibraryKind.Scenarios, s.Id, s.Name, "From: " + s.SourceAreaName, CloneTarget.Area, preselectBy: s.SourceAreaName);
        // No fetch is made because the list row already carries the preview data. The extra
        // NotifyChanged is needed because Open notified before this member was set.
        PreviewScenario = s;
        _browse.NotifyChanged();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Aircraft type detail — the id is the SHARED LibraryAircraftType.Id.
    /// No target is picked: the clone lands without an area or airport.
    /// </summary>
    public Task OpenAircraftTypeAsync(LibraryAircraftTypeDto t)
    {
        // The source label is null because these rows have no owning area. No preselect argument
        // is passed since there is no target.
        Open(LibraryKind.AircraftTypes, t.Id, t.Code + " — " + t.Name, null, CloneTarget.None);
        PreviewAircraftType = t;
        _browse.NotifyChanged();
        return Task.CompletedTask;
    }

    /// <summary>Airline detail — like aircraft types, no target is picked.</summary>
    public Task OpenAirlineAsync(LibraryAirlineDto a)
    {
        Open(LibraryKind.Airlines, a.Id, a.IcaoCode + " — " + a.AirlineName, null, CloneTarget.None);
        PreviewAirline = a;
        _browse.NotifyChanged();
        return Task.CompletedTask;
    }

    /// <summary>Clones the shared ground layout onto one of the caller's airports (the
    /// cloned layout takes the target's ICAO).</summary>
    public Task OpenGroundLayoutAsync(LibraryGroundLayoutDto g)
    {
        // The target is an airport, not an area. Preselection matches the source airport's ICAO
        // against the caller's airports, case-insensitively.
        Open(LibraryKind.GroundLayouts, g.Id, g.Name, "From airport: " + g.SourceAirportIcao, CloneTarget.Airport,
            preselectBy: g.SourceAirportIcao);
        PreviewGroundLayout = g;
        _browse.NotifyChanged();
        return Task.CompletedTask;
    }

    /// <summary>
    /// The per-kind noun used in the clone dialog's two user-facing strings —
    /// the quota's 403 message and the success toast &mdash; so adding a new
    /// <see cref="LibraryKind"/> doesn't silently read as "resource" in either
    /// place.
    /// </summary>
    private string ResourceLabel => Kind switch
    {
        LibraryKind.Airports => "airport",
        LibraryKind.Routes => "route",
        LibraryKind.Regions => "region",
        LibraryKind.Scenarios => "scenario",
        LibraryKind.AircraftTypes => "aircraft type",
        LibraryKind.Airlines => "airline",
        LibraryKind.GroundLayouts => "ground layout",
        _ => "resource",
    };

    /// <summary>Returns a user-facing error message, or null on success.</summary>
    public async Task<string?> ConfirmAsync()
    {
        // Throws rather than returning a message for a kind not listed, so each new LibraryKind
        // needs its own arm. The area- and airport-target kinds dereference TargetId, so
        // confirming them with no target selected throws InvalidOperationException here.
        HttpResponseMessage resp = Kind switch
        {
            LibraryKind.Airports => await _library.CloneAsync("airports", SourceId, new CloneAirportRequest(TargetId!.Value)),
            LibraryKind.Routes => await _library.CloneAsync("routes", SourceId, new CloneRouteRequest(TargetId!.Value)),
            LibraryKind.Regions => await _library.CloneAsync("regions", SourceId, new CloneRegionRequest(TargetId!.Value)),
            LibraryKind.Scenarios => await _library.CloneAsync("scenarios", SourceId, new CloneScenarioRequest(TargetId!.Value)),
            LibraryKind.GroundLayouts => await _library.CloneAsync("ground-layouts", SourceId, new CloneGroundLayoutRequest(TargetId!.Value)),
            LibraryKind.AircraftTypes => await _library.CloneAsync("aircraft-types", SourceId),
            LibraryKind.Airlines => await _library.CloneAsync("airlines", SourceId),
            _ => throw new InvalidOperationException($"Unhandled Library kind {Kind}"),
        };
        // A 403 is read as the tier quota being full and is checked before the generic failure
        // path, so it never falls through to the server's problem text. For example, on a full
        // route quota this reads "You've reached your route quota for your current tier."
        if (resp.StatusCode == HttpStatusCode.Forbidden) return $"You've reached your {ResourceLabel} quota for your current tier.";
        // Any other non-success status is turned into the server's message, or "Clone failed (…)."
        // with the status name when none can be read. The dialog stays open and no toast fires.
        if (!resp.IsSuccessStatusCode) return await ApiProblem.ReadMessageAsync(resp, $"Clone failed ({resp.StatusCode}).");
        // The toast is raised only on success. Title carries the per-kind header, so an airport
        // clone reads "Cloned airport EGLL — Heathrow."
        _toasts.Success($"Cloned {ResourceLabel} {Title}.");
        return null;
    }

    /// <summary>Close the dialog and refresh the kind the clone landed in.</summary>
    public async Task SucceededAsync()
    {
        // The browse model is not notified here before the reload. The host relies on
        // ReloadKindAsync to refresh the grid the clone landed in.
        IsOpen = false;
        await _browse.ReloadKindAsync();
    }

    /// <summary>Pure markup row data for the library previews' map surface
    /// — built fresh each render from the loaded preview.</summary>
    public List<LibraryPreviewMap.RunwayBackdrop>? AirportRunways
        => PreviewAirport?.Runways.Select(r => new LibraryPreviewMap.RunwayBackdrop(
            r.End1ThresholdLat, r.End1ThresholdLon, r.End1Designator,
            r.End2ThresholdLat, r.End2ThresholdLon, r.End2Designator)).ToList();

    /// <summary>
    /// A value with no kind is treated as an "At" constraint. When nothing is set at all the cell
    /// shows "—". For example, value 5000 with unit " ft" reads as an At-5000 constraint followed
    /// by " ft".
    /// </summary>
    public static string ConstraintText(LevelConstraintKind? kind, double? value, double? max, string unit)
        => LevelConstraint.FromParts(kind ?? (value is null ? null : LevelConstraintKind.At), value, max) is { } c
            ? c.ToText() + unit
            : "—";

    /// <summary>Pure markup row data for the routes leg map — only
    /// the resolved fixes, built fresh each render from the loaded preview.</summary>
    public List<LibraryPreviewMap.RoutePoint>? RoutePoints
        => PreviewRoute?.Legs
            .Where(l => l.Latitude is not null && l.Longitude is not null)
            .Select(l => new LibraryPreviewMap.RoutePoint(
                l.Latitude!.Value, l.Longitude!.Value, l.Name,
                LevelConstraint.FromParts(
                    l.AltitudeConstraintKind ?? (l.AltitudeConstraintFt is null ? null : LevelConstraintKind.At),
                    l.AltitudeConstraintFt, l.AltitudeConstraintMaxFt),
                LevelConstraint.FromParts(
                    l.SpeedConstraintKind ?? (l.SpeedConstraintKt is null ? null : LevelConstraintKind.At),
                    l.SpeedConstraintKt, l.SpeedConstraintMaxKt)))
            .ToList();

    /// <summary>Pure markup row data for the regions map — the loaded polygon
    /// shaped the same way the editor's save path builds the payload.</summary>
    public LibraryPreviewMap.RegionShape? RegionShape
        => PreviewRegion is { } r
            ? new LibraryPreviewMap.RegionShape(
                r.Shape.ToString(), r.ColorHex, r.FillOpacityPercent,
                r.LineWidth, r.LineStyle.ToString(),
                r.CenterLatitude, r.CenterLongitude, r.RadiusNm,
                r.Points.Where(p => p.Latitude is not null && p.Longitude is not null)
                    .Select(p => (p.Latitude!.Value, p.Longitude!.Value)).ToList())
            : null;
}
