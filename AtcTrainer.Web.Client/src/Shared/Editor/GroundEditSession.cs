/*
 * Holds the state of a ground-layout draft and mirrors it into a JavaScript radar canvas. BeginNew
 * and BeginEdit reset the state through Begin and mark the canvas not ready, and EnsureCanvasAsync
 * then initializes the canvas, pushes the draft and runway backdrop, and draws. Shapes is the
 * draft itself: most edits replace an entry and call PushDraftAsync to resend the whole list and
 * redraw. The JS layer calls the JSInvokable methods back when the user completes, deletes or
 * drags shapes, and Changed tells the dialog to re-render. CloseAsync tears down the canvas but
 * keeps the JS session, which only DisposeAsync releases.
 */
using AtcTrainer.Contracts.Airports;
using AtcTrainer.Contracts.Enums;
using AtcTrainer.Contracts.Ground;
using AtcTrainer.Contracts.Simulation;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using System.Text.Json;

namespace AtcTrainer.Web.Client.Shared.Editor;

/// <summary>
/// State and JS lifecycle for the ground-layout editor: drafting the
/// airport's ground shapes and stands over a runway backdrop.
/// </summary>
public sealed class GroundEditSession : IAsyncDisposable
{
    /// <summary>
    /// Only used to create the radar session lazily in EnsureCanvasAsync.
    /// </summary>
    private readonly IJSRuntime _js;

    /// <summary>
    /// A completed-shape event's payload, deserialized from the JSON
    /// string the JS layer delivers.
    /// </summary>
    private sealed record CompletedShape(string Kind, List<CompletedVertex> Vertices);

    /// <summary>
    /// One vertex of a completed-shape payload, converted to GroundVertex on commit.
    /// </summary>
    private sealed record CompletedVertex(double Lat, double Lon);

    /// <summary>
    /// Passed to draw so the canvas shows no aircraft or conflicts.
    /// </summary>
    private static readonly SimulationSnapshotDto EmptySnapshot = new(
        0, 0, new List<AircraftSnapshotDto>(), new List<ConflictSnapshotDto>());
    /// <summary>
    /// Zoom ladder in ascending order; StepRange's fallbacks to the first and last entries rely on
    /// that order.
    /// </summary>
    private static readonly double[] RangeSteps = [0.2, 0.5, 1, 2, 3, 5, 10, 20];
    /// <summary>
    /// Case-insensitive binding so the JS payload's property names match Kind, Vertices, Lat and
    /// Lon regardless of casing.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOpts = new() { PropertyNameCaseInsensitive = true };
    /// <summary>
    /// ActiveStandType defaults to the first entry.
    /// </summary>
    public static readonly string[] StandTypes = ["gate", "hangar", "tie-down", "misc"];

    /// <summary>
    /// Null until EnsureCanvasAsync first runs; kept across close and reopen and set back to null
    /// only in DisposeAsync.
    /// </summary>
    private RadarJsSession<GroundEditSession>? radar;
    /// <summary>
    /// Supplied by BeginNew or BeginEdit; the airport-derived properties below all read it.
    /// </summary>
    private IReadOnlyList<AirportDto> airports = Array.Empty<AirportDto>();
    /// <summary>
    /// View centre passed to every draw; set by Begin and by OnAirportChangedAsync.
    /// </summary>
    private double centerLat, centerLon;

    public GroundEditSession(IJSRuntime js) => _js = js;

    /// <summary>Fired whenever anything shown by the dialog changes.</summary>
    public event Action? Changed;

    public bool IsOpen { get; private set; }
    /// <summary>
    /// Null for a fresh draft, otherwise the id of the layout being edited.
    /// </summary>
    public Guid? EditingId { get; private set; }
    public string? Version { get; private set; }
    public GroundLayoutSource SourceKind { get; private set; }

    public string? Notice { get; set; }
    public Guid AirportId { get; set; }
    public string Name { get; set; } = "";
    public bool MakeBuiltIn { get; set; }
    public bool MakeCurated { get; set; }

    /// <summary>
    /// The in-progress shape set — everything saved is this list.
    /// </summary>
    public List<GroundShape> Shapes { get; } = [];
    /// <summary>The armed shape kind; null = none armed for drawing.</summary>
    public string? ActiveKind { get; private set; }

    /// <summary>
    /// The active runway stamped on runway-tagged shapes. Empty = none.
    /// </summary>
    public string ActiveRunway { get; set; } = "";
    /// <summary>
    /// These three stand defaults are stamped onto the next completed parking stand; Begin does not
    /// reset them.
    /// </summary>
    public string ActiveStandName { get; set; } = "";
    public double ActiveStandHeading { get; set; }
    public string ActiveStandType { get; set; } = "gate";
    public ElementReference Canvas { get; set; }
    /// <summary>
    /// Gates DrawAsync and PanAsync; false from Begin until EnsureCanvasAsync finishes.
    /// </summary>
    public bool CanvasReady { get; private set; }

    /// <summary>
    /// Not reset by Begin, so a reopened editor keeps its last zoom until ResetViewAsync.
    /// </summary>
    public double RangeNm { get; private set; } = 2;

    /// <summary>A readable range step (0.2 renders as "0.2", not "0").</summary>
    public string FormatRange => RangeNm < 1 ? RangeNm.ToString("0.0") : RangeNm.ToString("0");

    /// <summary>
    /// Airports the user can edit plus built-ins; BeginNew defaults to the first of these.
    /// </summary>
    public IEnumerable<AirportDto> EditableAirports =>
        airports.Where(a => a.CanEdit || a.IsBuiltIn);

    /// <summary>
    /// Null when AirportId matches no airport, e.g. Guid.Empty after BeginNew found no editable
    /// airport.
    /// </summary>
    public AirportDto? SelectedAirport => airports.FirstOrDefault(a => a.Id == AirportId);

    /// <summary>
    /// Yields both ends of each runway and skips blank designators; a runway with ends "09" and
    /// "27" gives both, and duplicates are not removed.
    /// </summary>
    public IEnumerable<string> RunwayDesignators =>
        (SelectedAirport?.Runways ?? [])
        .SelectMany(r => new[] { r.End1Designator, r.End2Designator })
        .Where(d => !string.IsNullOrWhiteSpace(d))
        .Select(d => d!);

    private void Notify() => Changed?.Invoke();

    /// <summary>
    /// Fresh draft on the given airport (the airport combobox picks it).
    /// </summary>
    public void BeginNew(IReadOnlyList<AirportDto> allAirports)
    {
        // Must be set before EditableAirports is read on the next line.
        airports = allAirports;
        // With no editable airport, the draft gets Guid.Empty and a 0,0 centre.
        var first = EditableAirports.FirstOrDefault();
        Begin(null, null, GroundLayoutSource.HandDrawn, first?.Id ?? Guid.Empty, "", [],
              makeBuiltIn: false, makeCurated: false, first?.Latitude ?? 0, first?.Longitude ?? 0);
    }

    /// <summary>
    /// Edit an existing layout (own custom, or the built-in to fork).
    /// </summary>
    public void BeginEdit(GroundLayoutDto g, IReadOnlyList<AirportDto> allAirports)
    {
        airports = allAirports;
        var airport = airports.FirstOrDefault(a => a.Id == g.AirportId);
        // The view centres on the mean of every vertex in the layout; vertices (10,20) and (12,22)
        // give (11,21). With no vertices it falls back to the airport, then to 0,0.
        var vertices = g.Shapes.SelectMany(s => s.Vertices).ToList();
        var center = vertices.Count == 0 ? ((double, double)?)null :
            (vertices.Average(v => v.Lat), vertices.Average(v => v.Lon));
        // Each shape is copied with its own vertex list so the draft shares no vertex lists with
        // g. A curated layout sets MakeCurated and leaves MakeBuiltIn false.
        Begin(g.Id, g.Version, g.SourceKind, g.AirportId, g.Name,
              g.Shapes.Select(s => s with { Vertices = [.. s.Vertices] }).ToList(),
              makeBuiltIn: g.IsBuiltIn && !g.IsCurated,
              makeCurated: g.IsCurated,
              center?.Item1 ?? airport?.Latitude ?? 0,
              center?.Item2 ?? airport?.Longitude ?? 0);
    }

    /// <summary>
    /// Resets all per-draft state; clearing CanvasReady forces EnsureCanvasAsync to initialize the
    /// canvas again.
    /// </summary>
    private void Begin(Guid? id, string? version, GroundLayoutSource sourceKind, Guid airportId, string name,
                       List<GroundShape> shapes, bool makeBuiltIn, bool makeCurated, double lat, double lon)
    {
        EditingId = id;
        Version = version;
        SourceKind = sourceKind;
        Notice = null;
        AirportId = airportId;
        Name = name;
        Shapes.Clear();
        Shapes.AddRange(shapes);
        ActiveKind = null;
        ActiveRunway = "";
        MakeBuiltIn = makeBuiltIn;
        MakeCurated = makeCurated;
        centerLat = lat;
        centerLon = lon;
        IsOpen = true;
        CanvasReady = false;
        Notify();
    }

    public async Task CloseAsync()
    {
        // JS teardown only runs on an initialized canvas, and its errors are swallowed so closing
        // still clears the state below.
        if (radar is not null && CanvasReady)
            await SafeAsync(async () =>
            {
                await radar.Radar.InvokeVoidAsync("setGroundEditMode", Canvas, false, null);
                await radar.Radar.InvokeVoidAsync("dispose", Canvas);
            });
        IsOpen = false;
        CanvasReady = false;
        ActiveKind = null;
        Shapes.Clear();
    }

    public async Task EnsureCanvasAsync()
    {
        // The session is created even when the editor is closed; only canvas setup depends on
        // IsOpen.
        radar ??= await RadarJsSession<GroundEditSession>.CreateAsync(_js, this, false);
        if (!IsOpen || CanvasReady) return;
        await radar.InitCanvasAsync(Canvas);
        await radar.Radar.InvokeVoidAsync("setShowCoords", Canvas, true);
        await radar.Radar.InvokeVoidAsync("setGroundDraft", Canvas, Shapes);
        await PushRunwayBackdropAsync();
        // Must be set before DrawAsync, which returns early while the canvas is not ready.
        CanvasReady = true;
        await DrawAsync();
    }

    /// <summary>The faint runway + designator backdrop.</summary>
    public async Task PushRunwayBackdropAsync()
    {
        if (radar is null) return;
        // Projects each runway to both thresholds, designators, width and surface name for the JS
        // backdrop.
        var runways = (SelectedAirport?.Runways ?? [])
            .Select(r => new
            {
                r.End1ThresholdLat, r.End1ThresholdLon, r.End1Designator,
                r.End2ThresholdLat, r.End2ThresholdLon, r.End2Designator,
                r.WidthM, Surface = r.Surface.ToString()
            });
        await radar.Radar.InvokeVoidAsync("setGroundRunwayBackdrop", Canvas, runways);
    }

    /// <summary>The selected airport changed: rebase and backdrop.</summary>
    public async Task OnAirportChangedAsync()
    {
        // Recentres on the new airport's coordinates without touching the drawn shapes.
        var a = SelectedAirport;
        centerLat = a?.Latitude ?? 0;
        centerLon = a?.Longitude ?? 0;
        await PushRunwayBackdropAsync();
        // Also resets the range to 2 and redraws.
        await ResetViewAsync();
    }

    public async Task DrawAsync()
    {
        if (radar is null || !CanvasReady) return;
        // Uses the radar's full draw call with an empty snapshot, so only the ground draft and
        // backdrop appear; the remaining arguments are fixed values passed positionally.
        await radar.Radar.InvokeVoidAsync("draw", Canvas, EmptySnapshot,
            centerLat, centerLon, RangeNm, null, Array.Empty<string>(), Array.Empty<Guid>(), false, true,
            13, false, 120, null);
    }

    /// <summary>Re-sends the draft to the JS layer and redraws.</summary>
    private async Task PushDraftAsync()
    {
        if (radar is not null)
            await radar.Radar.InvokeVoidAsync("setGroundDraft", Canvas, Shapes);
        await DrawAsync();
    }

    private async Task SetEditModeAsync(bool on)
    {
        // The armed kind is only sent when turning edit mode on.
        if (radar is not null) await radar.Radar.InvokeVoidAsync("setGroundEditMode", Canvas, on, on ? ActiveKind : null);
    }

    /// <summary>
    /// Arm a shape kind to draw. Clicking the active kind again cancels.
    /// </summary>
    public async Task SelectKindAsync(string kind)
    {
        // Toggles: selecting the armed kind disarms it, selecting another kind switches to it.
        ActiveKind = ActiveKind == kind ? null : kind;
        await SetEditModeAsync(ActiveKind is not null);
        await DrawAsync();
    }

    /// <summary>
    /// If the in-progress shape has its minimum vertices, complete it.
    /// </summary>
    public async Task FinishShapeAsync()
    {
        // Returns nothing; a finished shape reaches Shapes only through OnGroundShapeCompleted.
        if (radar is not null) await radar.Radar.InvokeVoidAsync("finishGroundShapeIfPossible", Canvas);
    }

    /// <summary>
    /// Stop drawing entirely: cancel the armed kind.
    /// </summary>
    public async Task StopDrawingAsync()
    {
        ActiveKind = null;
        await SetEditModeAsync(false);
        await DrawAsync();
    }

    /// <summary>Removes the last in-progress vertex, else the last shape.</summary>
    public async Task UndoAsync()
    {
        // True from JS means an in-progress vertex was removed; otherwise, or with no session, the
        // last completed shape is removed.
        if (radar is not null && await radar.Radar.InvokeAsync<bool>("popGroundDraftVertex", Canvas))
            return;
        await OnUndoLastGroundShape();
    }

    public void SetShapeRunway(int idx, string? value)
    {
        // Out-of-range indices are ignored, blank values become null, and nothing is pushed to JS
        // or redrawn here.
        if (idx >= 0 && idx < Shapes.Count)
            Shapes[idx] = Shapes[idx] with { RunwayName = string.IsNullOrWhiteSpace(value) ? null : value.Trim() };
    }

    public async Task SetStandNameAsync(int idx, string? value)
    {
        if (idx < 0 || idx >= Shapes.Count) return;
        Shapes[idx] = Shapes[idx] with { Name = string.IsNullOrWhiteSpace(value) ? null : value.Trim() };
        await PushDraftAsync();
    }

    public async Task SetStandHeadingAsync(int idx, string? value)
    {
        // Unparseable input is ignored; parsing uses the current culture.
        if (idx >= 0 && idx < Shapes.Count && double.TryParse(value, out var h))
        {
            // Normalizes into 0 to 360: -90 gives (−90 + 360) % 360 = 270, and 725 gives 5.
            Shapes[idx] = Shapes[idx] with { HeadingDeg = ((h % 360) + 360) % 360 };
            await PushDraftAsync();
        }
    }

    public async Task RemoveShapeAsync(int idx)
    {
        if (idx < 0 || idx >= Shapes.Count) return;
        Shapes.RemoveAt(idx);
        await PushDraftAsync();
        // Callers OnGroundShapeDeleted and OnUndoLastGroundShape notify again after this.
        Notify();
    }

    private void StepRange(int direction)
    {
        // Picks the next step up or down, clamping at the ends: from 2 upward gives 3, from 20
        // upward stays 20, from 0.2 downward stays 0.2.
        RangeNm = direction >= 0
            ? RangeSteps.Where(r => r > RangeNm).DefaultIfEmpty(RangeSteps[^1]).Min()
            : RangeSteps.Where(r => r < RangeNm).DefaultIfEmpty(RangeSteps[0]).Max();
    }

    /// <summary>
    /// Zooming in means a smaller range, so it steps down the ladder.
    /// </summary>
    public async Task ZoomInAsync() { StepRange(-1); await DrawAsync(); }
    public async Task ZoomOutAsync() { StepRange(1); await DrawAsync(); }

    public async Task PanAsync((double x, double y) step)
    {
        if (radar is null || !CanvasReady) return;
        // Each unit step pans 15% of the range: at 2 nm, a step of (1,0) pans 0.3 nm. No redraw is
        // requested here.
        var panNm = RangeNm * 0.15;
        await radar.Radar.InvokeVoidAsync("panBy", Canvas, step.x * panNm, step.y * panNm);
    }

    public async Task ResetViewAsync()
    {
        RangeNm = 2;
        if (radar is not null) await radar.Radar.InvokeVoidAsync("resetView", Canvas);
        await DrawAsync();
    }

    [JSInvokable]
    public async Task OnGroundShapeCompleted(string json)
    {
        var shape = System.Text.Json.JsonSerializer.Deserialize<CompletedShape>(json, JsonOpts);
        // An empty or null payload adds nothing.
        if (shape is null || shape.Vertices.Count == 0) return;
        // An unrecognized kind falls back to the enum's default value.
        var kind = Enum.TryParse<GroundShapeKind>(shape.Kind, out var k) ? k : default;
        // Stamp the active runway on runway-tagged shapes (hold line /
        // runway protection area).
        var runway = kind is GroundShapeKind.HoldShort or GroundShapeKind.RunwayExit
                     && !string.IsNullOrWhiteSpace(ActiveRunway) ? ActiveRunway : null;

        var committedVertices = shape.Vertices.Select(v => new GroundVertex(v.Lat, v.Lon)).ToList();
        // Non-stand shapes carry the runway stamp; parking stands carry name, heading and type
        // instead and never a runway.
        Shapes.Add(kind is not GroundShapeKind.ParkingStand
            ? new GroundShape(kind, null, runway, null, null, committedVertices,
                null, null, null, null, null, null, null, null, GroundShapeOrigin.Authored)
            : new GroundShape(kind,
                string.IsNullOrWhiteSpace(ActiveStandName) ? null : ActiveStandName.Trim(),
                null, null, null, committedVertices, ActiveStandHeading, ActiveStandType,
                null, null, null, null, null, null, GroundShapeOrigin.Authored));
        // Placement of these kinds is one shape per arming: disarm after each.
        if (kind is >= GroundShapeKind.HoldShort and <= GroundShapeKind.ParkingStand)
        {
            // The range test depends on enum order, so every kind valued from HoldShort to
            // ParkingStand disarms after one placement.
            ActiveKind = null;
            await SetEditModeAsync(false);
        }
        await PushDraftAsync();   // re-pushes the draft and redraws
        Notify();
    }

    [JSInvokable]
    public async Task OnGroundShapeDeleted(int shapeIndex)
    {
        await RemoveShapeAsync(shapeIndex);
        Notify();
    }

    [JSInvokable]
    public async Task OnGroundVertexMoved(int shapeIndex, int vertexIndex, double lat, double lon)
    {
        // Out-of-range indices from JS are ignored.
        if (shapeIndex < 0 || shapeIndex >= Shapes.Count) return;
        var shape = Shapes[shapeIndex];
        if (vertexIndex < 0 || vertexIndex >= shape.Vertices.Count) return;
        // The vertex list is copied and the record replaced, so the previous shape value is not
        // mutated.
        var vertices = shape.Vertices.ToList();
        vertices[vertexIndex] = new GroundVertex(lat, lon);
        Shapes[shapeIndex] = shape with { Vertices = vertices };
        await PushDraftAsync();
        Notify();
    }

    /// <summary>Undoes the last completed shape.</summary>
    [JSInvokable]
    public async Task OnUndoLastGroundShape()
    {
        if (Shapes.Count > 0)
        {
            await RemoveShapeAsync(Shapes.Count - 1);
            Notify();
        }
    }

    /// <summary>
    /// These radar callbacks do nothing in the ground editor.
    /// </summary>
    [JSInvokable]
    public Task OnRadarClicked() => Task.CompletedTask;

    [JSInvokable]
    public Task OnAircraftClicked(string callsign) => Task.CompletedTask;

    [JSInvokable]
    public Task OnFullscreenChanged(bool isFullscreen) => Task.CompletedTask;

    [JSInvokable]
    public Task OnToolDeactivated() => Task.CompletedTask;

    [JSInvokable]
    public async Task OnWheelZoom(int direction)
    {
        // A positive wheel direction zooms out to a larger range; zero or negative zooms in.
        StepRange(direction > 0 ? 1 : -1);
        await DrawAsync();
    }

    /// <summary>
    /// Swallows only JS disconnect, JS and disposed-object errors; any other exception propagates.
    /// </summary>
    private static async Task SafeAsync(Func<Task> action)
    {
        try { await action(); }
        catch (JSDisconnectedException) { }
        catch (JSException) { }
        catch (ObjectDisposedException) { }
    }

    public async ValueTask DisposeAsync()
    {
        if (radar is not null)
        {
            // The canvas is passed only if it was initialized; clearing radar makes a second
            // dispose a no-op.
            await radar.ReleaseAsync(CanvasReady ? Canvas : null, null);
            radar = null;
        }
    }
}
