/*
 * Hosts a radar canvas that previews an editor view. It creates a JS session on the first render
 * and attaches the canvas once the session exposes a radar module. Toolbar buttons, wheel zoom and
 * the basemap switcher each change either the bound PreviewView or the basemap style, and most of
 * them then redraw through DrawAsync, which sends the view's centre and range together with an
 * empty traffic snapshot. The canvasReady and disposed flags gate the JS calls: drawing is skipped
 * until the canvas is attached and once disposal has begun. Disposal releases the session and
 * passes element references only if the canvas had been attached.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AtcTrainer.Contracts.Simulation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace AtcTrainer.Web.Client.Shared.Editor;

/// <summary>
///     Radar canvas host embeddable in the area editor: the radar JS session plus a
///     zoom/pan toolbar and a basemap style switcher. Draws the current view through
///     <see cref="PreviewView" />.
/// </summary>
public class PreviewCanvasHost : ComponentBase, IAsyncDisposable
{
    private const string ScopeAttribute = "b-4ap0yfky5d";

    /// <summary>
    /// One shared snapshot with no aircraft or conflicts, so every preview draw shows the map
    /// alone.
    /// </summary>
    private static readonly SimulationSnapshotDto EmptySnapshot =
        new(0, 0, new List<AircraftSnapshotDto>(), new List<ConflictSnapshotDto>());

    /// <summary>
    /// The first item of each pair is the key sent to JS, and the second is the button text. The
    /// "none" key is handled specially by ApplyBasemapStyleAsync.
    /// </summary>
    private static readonly (string Style, string Label)[] BasemapStyleOptions =
    [
        ("dark", "Dark"),
        ("light", "Light"),
        ("osm", "OSM"),
        ("none", "None")
    ];

    [Inject]
    private IJSRuntime JS { get; set; } = null!;

    [Parameter]
    [EditorRequired]
    public PreviewView View { get; set; } = null!;

    [Parameter]
    public EventCallback OnCanvasReady { get; set; }

    /// <summary>Tooltip for the re-centre button; what it re-centres to depends on
    /// the host.</summary>
    [Parameter]
    public string ResetTitle { get; set; } = "Fit to the current shape";
    [Parameter]
    public EventCallback OnResetView { get; set; }

    /// <summary>
    /// Null before the first render and again after release. radarModule and basemapModule are read
    /// through it, so both are also null then.
    /// </summary>
    private RadarJsSession<PreviewCanvasHost>? session;
    private ElementReference canvasElement;
    private ElementReference basemapElement;
    /// <summary>
    /// Set only after InitCanvasAsync finishes. Restart clears it so that the next render attaches
    /// the canvas again.
    /// </summary>
    private bool canvasReady;
    private bool disposed;
    private string basemapStyle = "dark";

    private IJSObjectReference? radarModule => session?.Radar;
    private IJSObjectReference? basemapModule => session?.Basemap;

    /// <summary>True once the radar canvas has been initialised and can accept
    /// <see cref="DrawAsync" /> calls. Hosted views must check this before the first
    /// <see cref="DrawAsync" />, because <see cref="OnAfterRenderAsync" /> doesn't run
    /// until <em>after</em> the first render, so an earlier draw would otherwise reach
    /// JS before the canvas is set up.</summary>
    public bool IsReady => !disposed && radarModule != null && canvasReady;

    /// <summary>Host re-parented us into a different container after the canvas was
    /// already set up; reset so OnAfterRenderAsync's next InitCanvasAsync call
    /// re-attaches the coordinator to the new element.</summary>
    public void Restart() => canvasReady = false;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "editor-preview-canvas-wrap");
        builder.AddAttribute(2, ScopeAttribute);

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "preview-basemap");
        builder.AddAttribute(5, ScopeAttribute);
        // Element references are filled in during rendering, which is why canvas setup waits for
        // OnAfterRenderAsync.
        builder.AddElementReferenceCapture(6, element => basemapElement = element);
        builder.CloseElement();
        builder.AddMarkupContent(7, "\n    ");

        builder.OpenElement(8, "canvas");
        builder.AddAttribute(9, "id", "radar-canvas");
        builder.AddAttribute(10, ScopeAttribute);
        builder.AddElementReferenceCapture(11, element => canvasElement = element);
        builder.CloseElement();
        builder.AddMarkupContent(12, "\n    ");

        builder.OpenComponent<RadarViewControls>(13);
        builder.AddComponentParameter(14, "OnPan", EventCallback.Factory.Create<(double, double)>(this, PanAsync));
        builder.AddComponentParameter(15, "OnZoomIn", EventCallback.Factory.Create(this, ZoomInAsync));
        builder.AddComponentParameter(16, "OnZoomOut", EventCallback.Factory.Create(this, ZoomOutAsync));
        builder.AddComponentParameter(17, "OnReset", EventCallback.Factory.Create(this, ResetViewAsync));
        builder.AddComponentParameter(18, "ResetTitle", ResetTitle);
        builder.AddComponentParameter(19, "RangeText", View.FormatRange);
        builder.CloseComponent();
        builder.AddMarkupContent(20, "\n    ");

        builder.OpenElement(21, "div");
        builder.AddAttribute(22, "class", "basemap-style-switcher");
        builder.AddAttribute(23, ScopeAttribute);
        // Sequence numbers 24 to 29 repeat on each iteration. Each button's lambda captures its
        // own deconstructed style value.
        foreach (var (style, label) in BasemapStyleOptions)
        {
            builder.OpenElement(24, "button");
            builder.AddAttribute(25, "type", "button");
            // Only the button for the current style gets btn-primary, so the selection is
            // highlighted after each re-render.
            builder.AddAttribute(26, "class", "btn btn-sm " + (basemapStyle == style ? "btn-primary" : ""));
            builder.AddAttribute(27, "onclick",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => SetBasemapStyleAsync(style)));
            builder.AddAttribute(28, ScopeAttribute);
            builder.AddContent(29, label);
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The session is created once. Later renders reuse it.
        if (firstRender)
            session = await RadarJsSession<PreviewCanvasHost>.CreateAsync(JS, this, true);

        // If DisposeAsync ran while CreateAsync was still awaiting, it found no session to
        // release. The session is therefore released here instead.
        if (disposed)
        {
            if (session != null)
            {
                await session.ReleaseAsync();
                session = null;
            }

            return;
        }

        // Runs after the first render and again after a Restart. Because canvasReady is then set,
        // each attachment happens only once.
        if (radarModule is not null && !canvasReady)
        {
            await session!.InitCanvasAsync(canvasElement);
            // Disposal can happen during the await. Leaving canvasReady false in that case makes
            // DisposeAsync pass null elements.
            if (disposed)
                return;
            canvasReady = true;
            await ApplyBasemapStyleAsync();
            // The host is notified only after the basemap is applied, so its first DrawAsync
            // reaches a ready canvas.
            await OnCanvasReady.InvokeAsync();
        }
    }

    /// <summary>Invokes a radar module function with the canvas element as the first
    /// argument; does nothing until the canvas is ready.</summary>
    public async Task CallAsync(string function, params object[] args)
    {
        if (!IsReady)
            return;
        // The canvas is prepended to the arguments. For example, CallAsync("panBy", 6.0, -6.0)
        // sends (canvasElement, 6.0, -6.0).
        var jsArgs = new object[1 + args.Length];
        jsArgs[0] = canvasElement;
        Array.Copy(args, 0, jsArgs, 1, args.Length);
        await radarModule!.InvokeVoidAsync(function, jsArgs);
    }

    public async Task DrawAsync()
    {
        if (!IsReady)
            return;
        await radarModule!.InvokeVoidAsync("draw",
            canvasElement, EmptySnapshot, View.CenterLat, View.CenterLon, View.RangeNm,
            null, Array.Empty<string>(), Array.Empty<Guid>(), false, true, 13, false, 120, null);
    }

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
        // A positive wheel direction calls Step(+1), the same as the zoom-out button.
        View.Step(direction > 0 ? +1 : -1);
        await DrawAsync();
    }

    private async Task ZoomInAsync()
    {
        View.Step(-1);
        await DrawAsync();
    }

    private async Task ZoomOutAsync()
    {
        View.Step(+1);
        await DrawAsync();
    }

    private async Task PanAsync((double dx, double dy) step)
    {
        // Each pan step is 15% of the current range. At a 40 nm range, a step of (1, 0) pans by 6
        // nm on x. This method issues no DrawAsync of its own.
        var panNm = View.RangeNm * 0.15;
        await CallAsync("panBy", step.dx * panNm, step.dy * panNm);
    }

    private async Task ResetViewAsync()
    {
        // The host callback runs first, so any change it makes to View is picked up by the redraw
        // below.
        await OnResetView.InvokeAsync();
        // Checks only that the module exists, not IsReady, so resetView can run before the canvas
        // is attached.
        if (radarModule is not null)
            await radarModule.InvokeVoidAsync("resetView", canvasElement);
        await DrawAsync();
    }

    private async Task SetBasemapStyleAsync(string style)
    {
        basemapStyle = style;
        await ApplyBasemapStyleAsync();
        await DrawAsync();
    }

    private async Task ApplyBasemapStyleAsync()
    {
        if (disposed || basemapModule is null)
            return;

        // With "none", the basemap is destroyed and the radar is told that no basemap is active.
        if (basemapStyle == "none")
        {
            await basemapModule.InvokeVoidAsync("destroyBasemap", basemapElement);
            if (radarModule is not null)
                await radarModule.InvokeVoidAsync("setBasemapActive", canvasElement, false);
            return;
        }

        // When initBasemap returns false, setBasemapStyle is then called with the same element and
        // style.
        var ready = await basemapModule.InvokeAsync<bool>("initBasemap", basemapElement, basemapStyle);
        if (!ready)
            await basemapModule.InvokeVoidAsync("setBasemapStyle", basemapElement, basemapStyle);
        // The basemap element is passed along so the radar can use it as its active basemap.
        if (radarModule is not null)
            await radarModule.InvokeVoidAsync("setBasemapActive", canvasElement, true, basemapElement);
    }

    public async ValueTask DisposeAsync()
    {
        // Setting this first stops any OnAfterRenderAsync or ApplyBasemapStyleAsync still in
        // progress from making further JS calls.
        disposed = true;
        if (session != null)
        {
            // The field is cleared before the await so that a render running at the same time
            // cannot release the same session again.
            var s = session;
            session = null;
            await s.ReleaseAsync(canvasReady ? canvasElement : null, canvasReady ? basemapElement : null);
        }
    }
}
