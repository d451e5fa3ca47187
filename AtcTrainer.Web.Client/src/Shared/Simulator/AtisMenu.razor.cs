/*
 * Renders the ATIS airport picker as a hand-written render tree: one button per traffic airport in
 * the active simulation. The airport that currently carries the ATIS is highlighted, and a click
 * sends that airport's ICAO code to the session seam. Permission comes from
 * SimulatorUiState.CanControlAtis, which disables every button and adds the shared denial notice.
 * Nothing is stored here; the tree is rebuilt from State on each render.
 */
using AtcTrainer.Web.Client.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace AtcTrainer.Web.Client.Shared.Simulator;

public class AtisMenu : ComponentBase
{
    [Parameter, EditorRequired] public SimulatorUiState State { get; set; } = null!;

    private ActiveSimulationService Sim => State.Sim;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "settings-menu");
        builder.AddMarkupContent(2, "<div class=\"settings-menu-title\">ATIS Airport</div>");

        // The notice and each button's disabled flag read the same CanControlAtis value, so they
        // always agree.
        if (!State.CanControlAtis)
        {
            builder.OpenElement(3, "p");
            builder.AddAttribute(4, "class", "empty-state");
            builder.AddContent(5, SimulatorUiState.AtisDeniedReason);
            builder.CloseElement();
        }

        if (Sim.TrafficAirports.Count == 0)
            builder.AddMarkupContent(6, "<p class=\"empty-state\">No traffic airports in this scenario.</p>");

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "position-btn-row atis-airport-row");
        foreach (var airport in Sim.TrafficAirports)
        {
            builder.OpenElement(9, "button");
            builder.AddAttribute(10, "type", "button");
            // Sim.Atis may be null when no ATIS is set; then no button gets the "mine" class.
            builder.AddAttribute(11, "class", "position-btn " + (Sim.Atis?.AirportIcao == airport.Icao ? "mine" : ""));
            builder.AddAttribute(12, "disabled", !State.CanControlAtis);
            builder.AddAttribute(13, "title", State.AtisTitle);
            builder.AddAttribute(14, "onclick",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => State.Session.SetAtisAirportAsync(airport.Icao)));
            builder.AddContent(15, airport.Icao);
            builder.AddMarkupContent(16, " — ");
            builder.AddContent(17, airport.Name);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.CloseElement();
    }
}
