using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace AtcTrainer.Web.Client.Shared.Editor;

/// <summary>
/// The JS-module lifecycle shared by every radar-canvas component: importing <c>radar.js</c> (and, when wanted,
/// <c>basemap.js</c>), the <c>init</c> → <c>setStaticGeometry</c> sequence, wrapping
/// <see cref="DotNetObjectReference.Create{TValue}"/>, and the release-with-tolerated-disconnect teardown. A concrete
/// component keeps all its own business state and only routes its JS calls onto the canvas through
/// <see cref="Radar"/>.
/// </summary>
/// <typeparam name="T">The host component itself, the <c>[JSInvokable]</c> callback target.</typeparam>
public sealed class RadarJsSession<T> where T : class
{
    private RadarJsSession(
        IJSObjectReference radar, IJSObjectReference? basemap, DotNetObjectReference<T> dotNetRef)
    {
        Radar = radar;
        Basemap = basemap;
        DotNetRef = dotNetRef;
    }

    public IJSObjectReference Radar { get; }

    /// <summary>Non-null only when created with <c>withBasemap: true</c>.</summary>
    public IJSObjectReference? Basemap { get; }

    public DotNetObjectReference<T> DotNetRef { get; }

    /// <summary>
    /// Imports the module(s) and takes the host component's <see cref="DotNetObjectReference"/>.
    /// </summary>
    public static async Task<RadarJsSession<T>> CreateAsync(IJSRuntime js, T target, bool withBasemap)
    {
        var radar = await js.InvokeAsync<IJSObjectReference>("import", "./js/radar.js");
        var basemap = withBasemap
            ? await js.InvokeAsync<IJSObjectReference>("import", "./js/basemap.js")
            : null;

        return new RadarJsSession<T>(radar, basemap, DotNetObjectReference.Create(target));
    }

    /// <summary>
    /// Runs <c>init</c> on the canvas, then hands it empty static geometry.
    /// </summary>
    public async Task InitCanvasAsync(ElementReference canvas)
    {
        // init must run before setStaticGeometry, because it registers the canvas and the callback
        // reference on the JS side.
        await Radar.InvokeVoidAsync("init", canvas, DotNetRef);

        await Radar.InvokeVoidAsync("setStaticGeometry", canvas,
            Array.Empty<object>(), Array.Empty<object>(),
            Array.Empty<object>(), Array.Empty<object>());
    }

    /// <summary>
    /// Disposes the canvas and basemap in JS and the modules themselves, tolerating a disconnected or failing JS side,
    /// then releases the callback reference.
    /// </summary>
    public async ValueTask ReleaseAsync(ElementReference? canvas = null, ElementReference? basemapElement = null)
    {
        // Each teardown step has its own try block, so one JS failure or disconnect does not stop
        // the remaining disposals or the release of DotNetRef.
        try
        {
            // With no canvas given, the JS dispose call is skipped and only the module is
            // released.
            if (canvas is { } cv)
            {
                await Radar.InvokeVoidAsync("dispose", cv);
            }
        }
        catch (JSDisconnectedException)
        {
        }
        catch (JSException)
        {
        }

        try
        {
            await Radar.DisposeAsync();
        }
        catch (JSDisconnectedException)
        {
        }
        catch (JSException)
        {
        }

        // Basemap exists only when the session was created with withBasemap, so its teardown is
        // skipped otherwise.
        if (Basemap is not null)
        {
            try
            {
                if (basemapElement is { } m)
                {
                    await Basemap.InvokeVoidAsync("destroyBasemap", m);
                }
            }
            catch (JSDisconnectedException)
            {
            }
            catch (JSException)
            {
            }

            try
            {
                await Basemap.DisposeAsync();
            }
            catch (JSDisconnectedException)
            {
            }
            catch (JSException)
            {
            }
        }

        // The callback reference is released last, after the JS side has been told to dispose, and
        // this step is always reached.
        DotNetRef.Dispose();
    }
}
