/*
 * Renders a checkbox for each runway whose airport lies within `State.RangeNm` of the view centre
 * (`State.CenterLat`/`CenterLon`), grouped under airport headers. Groups are ordered by
 * `AirportIcao` and runways by `Name`. Each box is checked when the runway's id is in
 * `Sim.View.ActiveRunwayIds`, and toggling it calls `State.Session.ToggleRunwayActiveAsync`.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using AtcTrainer.Contracts.Simulation;

namespace AtcTrainer.Web.Client.Shared.Simulator;

public class RunwaysMenu : ComponentBase
{
    /// <summary>
    /// The session state container. Provides live access to <c>Sim</c> and the
    /// center/range the menu filters by.
    /// </summary>
    [Parameter, EditorRequired] public SimulatorUiState State { get; set; } = null!;

    private Services.ActiveSimulationService Sim => State.Sim;

    /// <summary>
    /// The query is deferred, so it runs again on each access. `BuildRenderTree` reads it twice,
    /// once for `Any` and once for the loop.
    /// </summary>
    private IEnumerable<IGrouping<string, RunwaySnapshotDto>> NearbyRunwaysByAirport =>
        Sim.Runways
            .Where(rw => DistanceNm(State.CenterLat, State.CenterLon, rw.AirportLat, rw.AirportLon) <= State.RangeNm)
            .GroupBy(rw => rw.AirportIcao)
            .OrderBy(g => g.Key);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "settings-menu");

        if (!NearbyRunwaysByAirport.Any())
        {
            builder.AddMarkupContent(2, "<p class=\"empty-state\">No runways within range of the current view.</p>");
        }

        // Inside the loops each call site reuses its constant sequence number on every pass, which
        // is how Blazor expects repeated content to be numbered.
        foreach (var airport in NearbyRunwaysByAirport)
        {
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "runway-menu-airport-header");
            builder.AddContent(5, airport.Key);
            builder.AddContent(6, " ");
            // `First` cannot fail here because `GroupBy` never yields an empty group.
            builder.AddContent(7, airport.First().AirportName);
            builder.CloseElement();

            foreach (var rw in airport.OrderBy(r => r.Name))
            {
                builder.OpenElement(8, "label");
                builder.AddAttribute(9, "class", "settings-menu-item runway-menu-item");

                builder.OpenElement(10, "input");
                builder.AddAttribute(11, "type", "checkbox");
                builder.AddAttribute(12, "class", "toggle-switch");
                builder.AddAttribute(13, "checked", Sim.View.ActiveRunwayIds.Contains(rw.Id));
                builder.AddAttribute(14, "onchange",
                    EventCallback.Factory.Create<ChangeEventArgs>(this, () => State.Session.ToggleRunwayActiveAsync(rw.Id)));
                builder.CloseElement();

                builder.AddMarkupContent(15, "\n                ");
                builder.AddContent(16, rw.Name);
                builder.CloseElement();
            }
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Uses a flat-earth estimate where one degree of latitude is 60 nm and longitude is scaled by
    /// the cosine of `lat1`. For example, at latitude 60, one degree of longitude gives 60 × 0.5 =
    /// 30 nm.
    /// </summary>
    private static double DistanceNm(double lat1, double lon1, double lat2, double lon2)
    {
        var dLat = (lat2 - lat1) * 60.0;
        var dLon = (lon2 - lon1) * 60.0 * Math.Cos(lat1 * Math.PI / 180.0);
        return Math.Sqrt((dLat * dLat) + (dLon * dLon));
    }
}
