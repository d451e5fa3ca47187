/*
 * Shows a pan-and-zoom radar preview of runways, an optional route and an optional region, drawn
 * on a canvas over a basemap layer, all through JavaScript modules held by a RadarJsSession. After
 * the first render, OnAfterRenderAsync creates the session, prepares the canvas and basemap, then
 * calls RefreshAsync and starts a delayed basemap health check. RefreshAsync sends every layer,
 * refits the view with FitToContent and calls DrawAsync. The zoom, pan and reset handlers change
 * the shared center and range state and redraw. The cleanedUp and canvasReady flags gate every
 * JavaScript call, so calls made before setup or after cleanup return without acting.
 */
using System.Runtime.InteropServices;
using AtcTrainer.Contracts.Routes;
using AtcTrainer.Contracts.Simulation;
using AtcTrainer.Web.Client.Shared.Editor;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace AtcTrainer.Web.Client.Shared;

public partial class LibraryPreviewMap : ComponentBase, IAsyncDisposable
{
    public LibraryPreviewMap()
    {
    }

    [Inject] private IJSRuntime JS { get; set; } = default!;

    [Parameter] public List<RoutePoint>? RoutePoints { get; set; }

    [Parameter] public List<RunwayBackdrop>? Runways { get; set; }
    [Parameter] public RegionShape? Region { get; set; }
    [Parameter] public string Height { get; set; } = "320px";

    /// <summary>
    /// Owns both JS modules; radarModule and basemapModule stay null until OnAfterRenderAsync
    /// creates the session.
    /// </summary>
    private RadarJsSession<LibraryPreviewMap>? session;
    private IJSObjectReference? radarModule => session?.Radar;
    private IJSObjectReference? basemapModule => session?.Basemap;
    private ElementReference canvasElement;
    private ElementReference basemapElement;
    /// <summary>
    /// Set only after the canvas is initialized; until then refresh, draw, pan and cleanup skip
    /// their JS calls.
    /// </summary>
    private bool canvasReady;
    private static readonly SimulationSnapshotDto EmptySnapshot = new(
        0, 0, [], []);

    private double centerLat;
    private double centerLon;
    private double rangeNm = 20;
    /// <summary>
    /// Set by CleanupAsync before its awaits, so work still in flight sees it and stops.
    /// </summary>
    private bool cleanedUp;

    /// <summary>
    /// StepRange falls back to the first and last entries as the minimum and maximum range, so this
    /// list must stay in ascending order.
    /// </summary>
    private static readonly double[] RangeSteps =
        [0.5, 1, 2, 3, 5, 10, 20, 30, 50, 80, 120, 240, 480];

    /// <summary>
    /// Lays out the basemap div beneath the canvas, with the view controls wired to the pan, zoom
    /// and reset handlers; the captured element references are what every JS call targets.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "library-preview-map-wrap");
        // Height goes into the style attribute exactly as given, so it needs a CSS unit, as in the
        // default "320px".
        __builder.AddAttribute(2, "style", "height: " + (Height) + ";");
        __builder.AddAttribute(3, "b-2ojkkjggi5");
        __builder.OpenElement(4, "div");
        __builder.AddAttribute(5, "class", "preview-basemap");
        __builder.AddAttribute(6, "b-2ojkkjggi5");
        __builder.AddElementReferenceCapture(7, __value => { basemapElement = __value; });
        __builder.CloseElement();
        __builder.AddMarkupContent(8, "\n    ");
        __builder.OpenElement(9, "canvas");
        __builder.AddAttribute(10, "b-2ojkkjggi5");
        __builder.AddElementReferenceCapture(11, __value => { canvasElement = __value; });
        __builder.CloseElement();
        __builder.AddMarkupContent(12, "\n    ");
        __builder.OpenComponent<RadarViewControls>(13);
        __builder.AddComponentParameter(14, "OnPan", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<(double X, double Y)>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<(double X, double Y)>(this, PanAsync)));
        __builder.AddComponentParameter(15, "OnZoomIn", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, ZoomInAsync)));
        __builder.AddComponentParameter(16, "OnZoomOut", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, ZoomOutAsync)));
        __builder.AddComponentParameter(17, "OnReset", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, ResetViewAsync)));
        __builder.AddComponentParameter(18, "RangeText", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(this.FormatRange));
        __builder.CloseComponent();
        __builder.CloseElement();
    }

    // ── Data models ──────────────────────────────────────────────────────────

    public record RoutePoint(double Lat, double Lon, string? Name = null, LevelConstraint? Altitude = null, LevelConstraint? Speed = null);

    public record RunwayBackdrop(double End1Lat, double End1Lon, string End1Designator,
        double? End2Lat = null, double? End2Lon = null, string? End2Designator = null);

    public record RegionShape(
        string Shape, string ColorHex, int FillOpacityPercent, int LineWidth, string LineStyle,
        double? CenterLat, double? CenterLon, double? RadiusNm,
        List<(double Lat, double Lon)> Points);

    /// <summary>
    /// Runs setup only after the first render, because the element references are filled in only
    /// once the elements exist.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender) return;

        try
        {
            session = await RadarJsSession<LibraryPreviewMap>.CreateAsync(JS, this, true);
            var radarModule = session.Radar;
            var basemapModule = session.Basemap;

            // Waits for the canvas size to settle before the canvas is initialized.
            await radarModule.InvokeAsync<bool>("waitForStableSize", canvasElement);

            await session.InitCanvasAsync(canvasElement);

            canvasReady = true;

            // Initialize basemap
            var basemapOk = await basemapModule.InvokeAsync<bool>("initBasemap", basemapElement, "dark");

            // If initBasemap reports false, the dark style is applied with a separate call.
            if (!basemapOk)
            {
                await basemapModule.InvokeVoidAsync("setBasemapStyle", basemapElement, "dark");
            }

            await radarModule.InvokeVoidAsync("setBasemapActive", canvasElement, true, basemapElement);
        }
        catch (JSDisconnectedException)
        {
            return;
        }
        catch (ObjectDisposedException)
        {
            return;
        }

        // If cleanup ran during setup, it skipped the JS calls while canvasReady was false;
        // resetting the flag lets it run again now that the canvas exists.
        if (cleanedUp) { cleanedUp = false; await CleanupAsync(); return; }

        await RefreshAsync();
        // Not awaited, so the two-second delay does not hold up the first render's completion.
        _ = CheckBasemapHealthAsync();
    }

    /// <summary>
    /// After two seconds, asks the basemap whether it is healthy. If it is not, or the check throws
    /// a JSException, this turns the basemap off on the canvas, destroys it and redraws without it.
    /// </summary>
    private async Task CheckBasemapHealthAsync()
    {
        await Task.Delay(2000);
        if (cleanedUp || basemapModule == null || radarModule == null) return;

        var healthy = false;
        try
        {
            healthy = await basemapModule.InvokeAsync<bool>("isBasemapHealthy", basemapElement);
        }
        catch (ObjectDisposedException)
        {
            return;
        }
        catch (JSDisconnectedException)
        {
            return;
        }
        catch (JSException)
        {
            // Treat a failing health check as unhealthy and fall back to
            // the canvas backdrop.
            healthy = false;
        }

        if (healthy) return;

        try
        {
            await radarModule.InvokeVoidAsync("setBasemapActive", canvasElement, false, null);
            await basemapModule.InvokeVoidAsync("destroyBasemap", basemapElement);
            await DrawAsync();
        }
        catch (ObjectDisposedException)
        {
        }
        catch (JSDisconnectedException)
        {
            // Circuit already disconnected — nothing to clean up
        }
        catch (JSException)
        {
        }
    }

    /// <summary>
    /// Before setup finishes nothing is sent; the first refresh after setup picks up the parameters
    /// current at that time.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        if (!canvasReady) return;
        await RefreshAsync();
    }

    /// <summary>
    /// Sends runways, route and region in that order on every call, then refits the view and draws,
    /// so any zoom the user chose is replaced by the fitted range.
    /// </summary>
    private async Task RefreshAsync()
    {
        if (radarModule == null || !canvasReady || cleanedUp) return;

        try
        {
            // Runways
            var runwayData = (Runways ?? []).Select(r => new
            {
                end1Lat = r.End1Lat,
                end1Lon = r.End1Lon,
                end1Designator = r.End1Designator,
                end2Lat = r.End2Lat,
                end2Lon = r.End2Lon,
                end2Designator = r.End2Designator
            }).ToList();
            await radarModule.InvokeVoidAsync("setGroundRunwayBackdrop", canvasElement, runwayData);

            // Route points
            var routeData = RoutePoints is { Count: >= 2 }
                ? RoutePoints.Select(p => new
                {
                    lat = p.Lat,
                    lon = p.Lon,
                    name = p.Name,
                    altitude = ToJs(p.Altitude),
                    speed = ToJs(p.Speed)
                }).ToList()
                : null;
            await radarModule.InvokeVoidAsync("setRoutePreview", canvasElement, routeData);

            // Region
            object? regionData = Region is { } reg
                ? new
                {
                    shape = reg.Shape,
                    colorHex = reg.ColorHex,
                    fillOpacityPercent = reg.FillOpacityPercent,
                    lineWidth = reg.LineWidth,
                    lineStyle = reg.LineStyle,
                    centerLat = reg.CenterLat,
                    centerLon = reg.CenterLon,
                    radiusNm = reg.RadiusNm,
                    points = reg.Points.Select(p => new { lat = p.Lat, lon = p.Lon })
                }
                : null;
            await radarModule.InvokeVoidAsync("setRegionPreview", canvasElement, regionData);

            FitToContent();
            await DrawAsync();
        }
        catch (ObjectDisposedException) { }
        catch (JSDisconnectedException) { }
    }

    /// <summary>
    /// Gathers every coordinate the preview shows and takes the center and range from
    /// GeoPreview.FitBounds. A runway's second end and a region's center are counted only when both
    /// their latitude and longitude are set.
    /// </summary>
    private void FitToContent()
    {
        var points = new List<(double Lat, double Lon)>();
        points.AddRange((RoutePoints ?? []).Select(p => (p.Lat, p.Lon)));
        foreach (var rwy in Runways ?? [])
        {
            points.Add((rwy.End1Lat, rwy.End1Lon));
            if (rwy.End2Lat is { } e2Lat && rwy.End2Lon is { } e2Lon)
                points.Add((e2Lat, e2Lon));
        }

        if (Region is { } reg)
        {
            if (reg.CenterLat is { } cLat && reg.CenterLon is { } cLon)
                points.Add((cLat, cLon));
            points.AddRange(reg.Points);
        }

        var (lat, lon, r) = GeoPreview.FitBounds(points);
        centerLat = lat;
        centerLon = lon;
        rangeNm = r;
    }

    /// <summary>
    /// The only values that change between calls are centerLat, centerLon and rangeNm; the snapshot
    /// and arrays are fixed empty values.
    /// </summary>
    private async Task DrawAsync()
    {
        if (radarModule == null || !canvasReady || cleanedUp) return;
        try
        {
            await radarModule.InvokeVoidAsync(
                "draw",
                canvasElement,
                EmptySnapshot,
                centerLat,
                centerLon,
                rangeNm,
                null,
                Array.Empty<string>(),
                Array.Empty<Guid>(),
                false,
                true,
                13,
                false,
                120,
                null);
        }
        catch (ObjectDisposedException)
        {
        }
        catch (JSDisconnectedException) { }
    }

    /// <summary>
    /// This callback and the three below it accept calls from the script and do nothing.
    /// </summary>
    [JSInvokable]
    public Task OnRadarClicked()
    {
        return Task.CompletedTask;
    }

    [JSInvokable]
    public Task OnAircraftClicked(string callsign)
    {
        return Task.CompletedTask;
    }

    [JSInvokable]
    public Task OnFullscreenChanged(bool isFullscreen)
    {
        return Task.CompletedTask;
    }

    [JSInvokable]
    public Task OnToolDeactivated()
    {
        return Task.CompletedTask;
    }

    /// <summary>
    /// A direction of zero or more widens the range, and a negative direction narrows it.
    /// </summary>
    [JSInvokable]
    public async Task OnWheelZoom(int direction)
    {
        StepRange(direction);
        await DrawAsync();
    }

    // ── View controls ────────────────────────────────────────────────

    private void StepRange(int direction)
    {
        // Picks the nearest step beyond the current range. At 20 nm, widening gives 30 and
        // narrowing gives 10. A fitted 7.3 gives 10 or 5, and at 480 or 0.5 the range stays where
        // it is.
        rangeNm = direction >= 0
            ? RangeSteps.Where(r => r > rangeNm).DefaultIfEmpty(RangeSteps[^1]).Min()
            : RangeSteps.Where(r => r < rangeNm).DefaultIfEmpty(RangeSteps[0]).Max();
    }

    /// <summary>
    /// Ranges under 1 nm keep one decimal, so 0.5 shows as "0.5", while 7.3 shows as "7".
    /// </summary>
    private string FormatRange => rangeNm < 1 ? rangeNm.ToString("0.0") : rangeNm.ToString("0");

    /// <summary>
    /// Zooming in means a smaller range, so this steps down.
    /// </summary>
    private async Task ZoomInAsync()
    {
        StepRange(-1);
        await DrawAsync();
    }

    private async Task ZoomOutAsync()
    {
        StepRange(1);
        await DrawAsync();
    }

    /// <summary>
    /// The pan offset is 15% of the current range per unit of step: at 20 nm, a step of (1, 0)
    /// sends panBy 3 and 0. centerLat and centerLon are left unchanged.
    /// </summary>
    private async Task PanAsync((double X, double Y) step)
    {
        var (dxNorm, dyNorm) = step;
        if (radarModule == null || !canvasReady || cleanedUp) return;
        var panNm = rangeNm * 0.15;
        try
        {
            await radarModule.InvokeVoidAsync("panBy", canvasElement, dxNorm * panNm, dyNorm * panNm);
        }
        catch (ObjectDisposedException) { }
        catch (JSDisconnectedException) { }
    }

    /// <summary>
    /// Refits to the content and asks the script to reset its view, which clears any offsets from
    /// panBy, then redraws.
    /// </summary>
    private async Task ResetViewAsync()
    {
        FitToContent();
        if (radarModule != null && !cleanedUp)
        {
            try
            {
                await radarModule.InvokeVoidAsync("resetView", canvasElement);
            }
            catch (ObjectDisposedException) { }
            catch (JSDisconnectedException) { }
        }
        await DrawAsync();
    }

    /// <summary>
    /// Runs once, guarded by the flag. The dispose and destroy calls go out only if the canvas was
    /// initialized, and JS failures are swallowed.
    /// </summary>
    public async Task CleanupAsync()
    {
        if (cleanedUp) return;
        cleanedUp = true;

        if (radarModule != null && canvasReady)
        {
            try
            {
                await radarModule.InvokeVoidAsync("dispose", canvasElement);
            }
            catch (JSDisconnectedException)
            {
            }
            catch (JSException)
            {
            }
        }

        if (basemapModule != null && canvasReady)
        {
            try
            {
                await basemapModule.InvokeVoidAsync("destroyBasemap", basemapElement);
            }
            catch (JSDisconnectedException)
            {
            }
            catch (JSException)
            {
            }
        }
    }

    /// <summary>
    /// Cleanup runs before the session is released, so the dispose calls still have their modules.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        await CleanupAsync();
        if (session != null)
            await session.ReleaseAsync();
    }

    /// <summary>
    /// Maps a level constraint to a camelCase object for the script, or to null when none is given.
    /// </summary>
    public static object? ToJs(LevelConstraint? c) =>
        c is { } a ? new { code = a.Code, value = a.Value, maxValue = a.MaxValue } : null;
}
