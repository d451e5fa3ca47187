using AtcTrainer.Web.Client.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace AtcTrainer.Web.Client.Shared;

/// <summary>
/// A "start a session" link that swaps to a disabled, explained button while the learner is at a
/// session cap — so the button never lets them click through to a server rejection. A
/// component (rather than a markup partial) so the pages that use it keep their code-behind free
/// of markup, per project convention.
/// </summary>
public class SessionStartLink : ComponentBase, IDisposable
{
    [Inject] private CapacityService Capacity { get; set; } = null!;

    /// <summary>Where the link points — the host page, typically with a lesson/scenario id.</summary>
    [Parameter, EditorRequired] public string Href { get; set; } = "";

    [Parameter] public string Class { get; set; } = "btn btn-primary";

    [Parameter] public string Text { get; set; } = "Host session";

    /// <summary>
    /// Subscribing here pairs with the unsubscribe in Dispose; without it the service would keep a
    /// reference to this component after it leaves the page.
    /// </summary>
    protected override void OnInitialized() => Capacity.Changed += HandleChanged;

    /// <summary>
    /// The service may raise Changed off the renderer's context, so the re-render is marshalled
    /// through InvokeAsync; the returned task is deliberately discarded.
    /// </summary>
    private void HandleChanged() => _ = InvokeAsync(StateHasChanged);

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // The link and the button use separate sequence numbers because they are different
        // elements and must not be diffed as the same node.
        if (Capacity.CanStartSession)
        {
            __builder.OpenElement(0, "a");
            __builder.AddAttribute(1, "class", Class);
            __builder.AddAttribute(2, "href", Href);
            __builder.AddContent(3, Text);
            __builder.CloseElement();
            return;
        }

        __builder.OpenElement(4, "button");
        __builder.AddAttribute(5, "type", "button");
        __builder.AddAttribute(6, "class", Class);
        // A disabled button with the capacity message as its tooltip explains the block instead of
        // letting the click reach the server.
        __builder.AddAttribute(7, "disabled");
        __builder.AddAttribute(8, "title", Capacity.Message);
        // A bare marker attribute, so styles or tests can find a capacity-blocked button.
        __builder.AddAttribute(9, "data-capacity-blocked");
        __builder.AddContent(10, Text);
        __builder.CloseElement();
    }

    public void Dispose() => Capacity.Changed -= HandleChanged;
}
