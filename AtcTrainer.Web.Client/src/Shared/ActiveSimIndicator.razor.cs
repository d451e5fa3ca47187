using AtcTrainer.Web.Client.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace AtcTrainer.Web.Client.Shared;

/// <summary>
/// Top-nav slim badge announcing that a simulation is running. Rendered only while there is an
/// active simulation — invisible otherwise.
/// Clicking it jumps straight back to the active simulation. Subscribes to the registry so it
/// appears/updates instantly when the first simulation starts or the last one ends.
/// </summary>
public class ActiveSimIndicator : ComponentBase, IDisposable
{
    /// <summary>
    /// Scope attribute that makes the component's scoped CSS apply to these hand-built elements; it
    /// must match the generated stylesheet.
    /// </summary>
    private const string Scope = "b-qrvw9xdrv1";

    [Inject] private ActiveSimulationService Sim { get; set; } = null!;

    /// <summary>
    /// Paired with Dispose; a missed unsubscribe would keep this component alive through the
    /// service's event.
    /// </summary>
    protected override void OnInitialized() => Sim.Changed += HandleChanged;

    /// <summary>
    /// Changed may fire off the renderer's context, so the re-render is marshalled through
    /// InvokeAsync.
    /// </summary>
    private void HandleChanged() => InvokeAsync(StateHasChanged);

    public void Dispose() => Sim.Changed -= HandleChanged;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // No markup at all while idle, so the badge takes no space in the nav.
        if (!Sim.IsActive)
            return;

        builder.OpenElement(0, "a");
        builder.AddAttribute(1, "href", Sim.ActiveRoute);
        builder.AddAttribute(2, "class", "active-sim-badge");
        builder.AddAttribute(3, Scope);
        builder.OpenElement(4, "span");
        builder.AddAttribute(5, "class", "dot");
        builder.AddAttribute(6, Scope);
        builder.CloseElement();
        builder.AddContent(7, " ");
        builder.OpenElement(8, "span");
        builder.AddAttribute(9, "class", "active-sim-label-long");
        builder.AddAttribute(10, Scope);
        // Kept in its own span so CSS can hide "Active " on narrow screens and leave only "Sim".
        builder.AddContent(11, "Active ");
        builder.CloseElement();
        builder.AddContent(12, "Sim");
        builder.CloseElement();
    }
}
