using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace AtcTrainer.Web.Client.Shared;

/// <summary>
/// The accessible, modal dialog shell.
///
/// The shell owns its header, body and footer — consumers pass content and
/// actions rather than rebuilding that structure.
/// </summary>
public class Dialog : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Static across all dialogs, so each instance gets its own title id even when dialogs are
    /// stacked.
    /// </summary>
    private static int nextId;
    /// <summary>
    /// The id pairs the h2 with aria-labelledby; a clash between open dialogs would label one with
    /// another's title.
    /// </summary>
    private readonly string titleId = $"dlg-title-{Interlocked.Increment(ref nextId)}";
    private ElementReference card;
    private IJSObjectReference? module;
    private bool activated;

    /// <summary>
    /// Rendered as the <c>&lt;h2&gt;</c> that labels the dialog
    /// (<c>aria-labelledby</c>): a modal must name what it is.
    /// </summary>
    [Parameter, EditorRequired] public required string Title { get; set; }
    /// <summary>
    /// ARIA role for the card. A deletion confirmation passes "alertdialog" so
    /// assistive technology announces it as the consequential interruption it is.
    /// </summary>
    [Parameter] public string Role { get; set; } = "dialog";
    [Parameter, EditorRequired] public required EventCallback OnClose { get; set; }
    /// <summary>Optional <c>id</c> of element describing the dialog body (e.g. confirm text).</summary>
    [Parameter] public string? DescribedById { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter] public RenderFragment? Footer { get; set; }
    /// <summary>While false, dismissal paths no-op: the close button is disabled and backdrop / Escape do not close. Used while a dialog action is in flight.</summary>
    [Parameter] public bool Dismissible { get; set; } = true;
    /// <summary>Whether to render the in-header close button. Hidden for dialogs with their own dismissal control (e.g. the confirm dialog's Cancel button).</summary>
    [Parameter] public bool ShowClose { get; set; } = true;
    /// <summary>Extra classes on the card (width, flavour).</summary>
    [Parameter] public string? CardClass { get; set; }

    [Inject] private IJSRuntime JS { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "modal-overlay");
        // Clicks on the overlay close the dialog; clicks inside the card do not reach here because
        // the card stops propagation.
        __builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, BackdropClick));
        // The key handler sits on the overlay so Escape pressed anywhere inside the card bubbles
        // up to it.
        __builder.AddAttribute(3, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyDown));
        __builder.OpenElement(4, "div");
        __builder.AddAttribute(5, "class", "modal-card " + CardClass);
        // tabindex -1 lets the card take focus from script without joining the tab order.
        __builder.AddAttribute(6, "tabindex", "-1");
        __builder.AddAttribute(7, "role", Role);
        __builder.AddAttribute(8, "aria-modal", "true");
        __builder.AddAttribute(9, "aria-labelledby", titleId);
        __builder.AddAttribute(10, "aria-describedby", DescribedById);
        __builder.AddEventStopPropagationAttribute(11, "onclick", true);
        // The captured reference is only valid after render, which is why activation waits for
        // OnAfterRenderAsync.
        __builder.AddElementReferenceCapture(12, value => card = value);
        __builder.OpenElement(13, "div");
        __builder.AddAttribute(14, "class", "modal-card-header");
        __builder.OpenElement(15, "h2");
        __builder.AddAttribute(16, "class", "panel-title");
        __builder.AddAttribute(17, "id", titleId);
        __builder.AddContent(18, Title);
        __builder.CloseElement();
        if (ShowClose)
        {
            __builder.OpenElement(19, "button");
            __builder.AddAttribute(20, "type", "button");
            __builder.AddAttribute(21, "class", "modal-close-btn");
            __builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
            // Close also checks Dismissible, so the disabled state is display only; both must
            // agree.
            __builder.AddAttribute(23, "disabled", !Dismissible);
            __builder.AddAttribute(24, "aria-label", "Close dialog");
            __builder.AddMarkupContent(25, "<span aria-hidden=\"true\">&times;</span>");
            __builder.CloseElement();
        }
        __builder.CloseElement();
        __builder.AddMarkupContent(26, "\n        ");
        __builder.OpenElement(27, "div");
        __builder.AddAttribute(28, "class", "modal-card-body");
        __builder.AddContent(29, ChildContent);
        __builder.CloseElement();
        if (Footer is not null)
        {
            __builder.OpenElement(30, "div");
            __builder.AddAttribute(31, "class", "modal-card-footer");
            __builder.AddContent(32, Footer);
            __builder.CloseElement();
        }
        __builder.CloseElement();
        __builder.CloseElement();
    }

    /// <summary>
    /// Load the dialog script and activate it on the card once, after the
    /// first render.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Activation runs once; later renders reuse the same card element.
        if (!firstRender) return;
        try
        {
            module = await JS.InvokeAsync<IJSObjectReference>("import", "./js/dialog.js");
            await module.InvokeVoidAsync("activate", card);
            // Set only after activate succeeds, so disposal calls deactivate only for a card that
            // was activated.
            activated = true;
        }
        // The component can be torn down before this render completes (fast tab
        // switching, a navigation mid-interop), which is not an error here.
        catch (Exception ex) when (ex is JSException or InvalidOperationException or JSDisconnectedException or TaskCanceledException) { }
    }

    private async Task Close()
    {
        // Backdrop, Escape and the close button all come through here, so one check blocks every
        // dismissal while an action is in flight.
        if (Dismissible) await OnClose.InvokeAsync();
    }

    private Task BackdropClick() => Close();

    private Task OnKeyDown(KeyboardEventArgs e)
    {
        if (e.Key != "Escape") return Task.CompletedTask;
        return Close();
    }

    public async ValueTask DisposeAsync()
    {
        // If the import never completed there is no script to release.
        if (module is null) return;
        try
        {
            if (activated) await module.InvokeVoidAsync("deactivate", card);
            await module.DisposeAsync();
        }
        catch (Exception ex) when (ex is JSDisconnectedException or JSException or InvalidOperationException or TaskCanceledException) { }
    }
}
