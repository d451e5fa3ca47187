/*
 * Blazor card that rerenders whenever its edit session raises Changed, and after each render hands
 * the session its canvas element so the session can prepare the canvas.
 */
using AtcTrainer.Contracts.Enums;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace AtcTrainer.Web.Client.Shared.Editor;

public partial class GroundEditorCard : IDisposable
{
    [Parameter, EditorRequired] public GroundEditSession Session { get; set; } = default!;
    [Parameter] public bool IsAdmin { get; set; }
    [Parameter] public bool IsCurator { get; set; }
    [Parameter] public string? SaveError { get; set; }
    [Parameter] public bool ShowReloadLatest { get; set; }
    [Parameter] public EventCallback OnReloadLatest { get; set; }
    [Parameter] public EventCallback OnSave { get; set; }
    [Parameter] public EventCallback OnCancel { get; set; }
    [Parameter] public EventCallback OnReimport { get; set; }

    private ElementReference canvasElement;

    protected override void OnInitialized() => Session.Changed += OnSessionChanged;
    /// <summary>
    /// InvokeAsync queues the rerender on the component's dispatcher, so Changed may be raised from
    /// outside the render context.
    /// </summary>
    private void OnSessionChanged() => InvokeAsync(StateHasChanged);

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The element reference is only filled in after rendering, so this cannot run in
        // OnInitialized.
        Session.Canvas = canvasElement;
        await Session.EnsureCanvasAsync();
    }

    /// <summary>
    /// Unsubscribing keeps the session from rerendering a disposed component.
    /// </summary>
    public void Dispose() => Session.Changed -= OnSessionChanged;
}
