/*
 * Shows the current simulation's ATIS as one line of spans, and adds a SYNTHETIC tag when the data
 * is generated. The component subscribes to the service's Changed event when it initialises and
 * re-renders on each event. It unsubscribes in Dispose. When the service reports no ATIS, it
 * renders nothing, so the panel disappears without any separate visibility flag.
 */
using AtcTrainer.Web.Client.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace AtcTrainer.Web.Client.Shared;

/// <summary>
/// ATIS display for the current simulation — airport, info letter, QNH, and wind — with a
/// SYNTHETIC tag when generated weather is shown instead of live data. Rendered only while
/// ATIS information is available.
/// </summary>
public class AtisPanel : ComponentBase, IDisposable
{
    private const string Scope = "b-pldg5vknib";

    [Inject] private ActiveSimulationService Sim { get; set; } = null!;

    protected override void OnInitialized() => Sim.Changed += HandleChanged;

    /// <summary>
    /// The "000" format pads the rounded direction to three digits, and the speed is rounded to a
    /// whole number. For example, 45.6° at 12.3 kt gives "046°/12KT". Math.Round rounds midpoints
    /// to even, so 12.5 kt shows as 12.
    /// </summary>
    private static string FormatWind(Contracts.Simulation.AtisDto atis)
        => $"{Math.Round(atis.WindDirectionDeg):000}°/{Math.Round(atis.WindSpeedKt)}KT";

    /// <summary>
    /// Changed may be raised outside the renderer's context, so the re-render is queued through
    /// InvokeAsync.
    /// </summary>
    private void HandleChanged() => InvokeAsync(StateHasChanged);

    public void Dispose() => Sim.Changed -= HandleChanged;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var atis = Sim.Atis;
        if (atis is null)
            return;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "atis-panel");
        // A null title makes Blazor omit the attribute, so live data gets no tooltip.
        builder.AddAttribute(2, "title",
            atis.IsFallbackData ? "Live weather unavailable — showing a generated substitute" : null);
        builder.AddAttribute(3, Scope);

        builder.OpenElement(4, "span");
        builder.AddAttribute(5, "class", "atis-airport");
        builder.AddAttribute(6, Scope);
        builder.AddContent(7, atis.AirportIcao);
        builder.CloseElement();
        builder.AddContent(8, " ");

        builder.OpenElement(9, "span");
        builder.AddAttribute(10, "class", "atis-letter");
        builder.AddAttribute(11, Scope);
        builder.AddContent(12, "INFO ");
        builder.AddContent(13, atis.InfoLetter);
        builder.CloseElement();
        builder.AddContent(14, " ");

        builder.OpenElement(15, "span");
        builder.AddAttribute(16, "class", "atis-field");
        builder.AddAttribute(17, Scope);
        builder.AddContent(18, "QNH ");
        builder.AddContent(19, Math.Round(atis.QnhHpa));
        builder.CloseElement();
        builder.AddContent(20, " ");

        builder.OpenElement(21, "span");
        builder.AddAttribute(22, "class", "atis-field");
        builder.AddAttribute(23, Scope);
        builder.AddContent(24, "WIND ");
        builder.AddContent(25, FormatWind(atis));
        builder.CloseElement();

        // Sequence numbers 26 to 29 belong only to this optional tag, which keeps diffing stable
        // whether or not it appears.
        if (atis.IsFallbackData)
        {
            builder.OpenElement(26, "span");
            builder.AddAttribute(27, "class", "atis-fallback-tag");
            builder.AddAttribute(28, Scope);
            builder.AddContent(29, "SYNTHETIC");
            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
