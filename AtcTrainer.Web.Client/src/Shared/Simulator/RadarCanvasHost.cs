using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace AtcTrainer.Web.Client.Shared.Simulator;

/// <summary>
/// The simulator's radar canvas. The page initialises radar.js on <see cref="Canvas"/> itself and
/// draws through <see cref="SimulatorUiState.Radar"/>.
/// </summary>
public class RadarCanvasHost : ComponentBase
{
    [Parameter, EditorRequired] public SimulatorUiState State { get; set; } = null!;

    public ElementReference Canvas { get; private set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "radar-canvas-wrap");
        builder.OpenElement(2, "canvas");
        builder.AddAttribute(3, "id", "radar-canvas");
        builder.AddElementReferenceCapture(4, element => Canvas = element);
        builder.CloseElement();
        builder.CloseElement();
    }
}
