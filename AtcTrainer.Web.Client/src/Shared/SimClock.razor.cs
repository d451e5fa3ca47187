using AtcTrainer.Web.Client.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace AtcTrainer.Web.Client.Shared;

/// <summary>
/// Sim-time clock — shows the sim time of the latest session snapshot as minutes:seconds and
/// re-renders whenever the active simulation reports a change.
/// A component (rather than a markup partial) so the pages that use it keep their code-behind free
/// of markup, per project convention.
/// </summary>
public class SimClock : ComponentBase, IDisposable
{
    [Inject] private ActiveSimulationService Sim { get; set; } = null!;

    /// <summary>
    /// Pairs with the unsubscribe in Dispose so the service does not keep a disposed clock alive.
    /// </summary>
    protected override void OnInitialized() => Sim.Changed += HandleChanged;

    private void HandleChanged() => _ = InvokeAsync(StateHasChanged);

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "span");
        __builder.AddAttribute(1, "class", "sim-clock");
        // With no snapshot yet the clock reads 00:00.
        __builder.AddContent(2, FormatClock(Sim.LatestSnapshot?.SimTime ?? 0));
        __builder.CloseElement();
    }

    public void Dispose() => Sim.Changed -= HandleChanged;

    private static string FormatClock(double simTimeSeconds)
    {
        var t = TimeSpan.FromSeconds(simTimeSeconds);
        // Whole minutes are not wrapped at an hour, so 3725 seconds shows as 62:05 rather than
        // 1:02:05.
        return $"{(int)t.TotalMinutes:00}:{t.Seconds:00}";
    }
}
