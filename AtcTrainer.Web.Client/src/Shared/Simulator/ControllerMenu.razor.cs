/*
 * Renders the controller-seat picker: one button per seat definition in the simulation. Each seat
 * is marked as mine, taken by another user, or not available, and a click asks the session seam to
 * toggle that seat. Holders are looked up in Sim.Seats by seat name, and the heading reads
 * "Spectating" until this user holds at least one seat.
 */
using AtcTrainer.Web.Client.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace AtcTrainer.Web.Client.Shared.Simulator;

public class ControllerMenu : ComponentBase
{
    [Parameter, EditorRequired] public SimulatorUiState State { get; set; } = null!;

    private ActiveSimulationService Sim => State.Sim;

    // Seat families not available yet: shown disabled with a "will be added
    // later" notice.
    private static readonly HashSet<string> PositionsNotYetAvailable = new() { "Ground" };

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "settings-menu");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "settings-menu-title");
        builder.AddContent(4, State.MyPositions.Count == 0 ? "Spectating" : "Controlling");
        builder.CloseElement();
        builder.AddMarkupContent(5, "\n    ");

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "position-btn-row");
        foreach (var seat in Sim.SeatDefinitions)
        {
            // A seat missing from the map has no holder. While MyUserId is null, a held seat never
            // counts as mine and so shows as taken.
            var holder = Sim.Seats.GetValueOrDefault(seat.SeatName);
            var mine = holder.HasValue && holder == State.MyUserId;
            var taken = holder.HasValue && !mine;
            var holderName = holder is { } holderId
                ? Sim.DisplayNames.GetValueOrDefault(holderId, "another user")
                : null;
            var notYetAvailable = PositionsNotYetAvailable.Contains(seat.Family);
            var noTowerSupport = seat.Family == "Tower" && Sim.GroundLayouts.Count == 0;

            // The first matching reason wins: Tower with no ground layouts, then a family not yet
            // available, then taken, then the seat's telephony name, else no title.
            var title = noTowerSupport ? "This airport doesn't have support for Tower control yet."
                : notYetAvailable ? "These Control Positions will be added later."
                : taken ? "This seat is taken by " + holderName
                : seat.TelephonyName.Length > 0 ? seat.TelephonyName : null;

            builder.OpenElement(8, "button");
            builder.AddAttribute(9, "type", "button");
            builder.AddAttribute(10, "class", "position-btn " + (mine ? "mine" : "") + " " + (taken ? "taken" : ""));
            // A seat this user holds stays enabled, so the same toggle can be clicked again.
            builder.AddAttribute(11, "disabled", taken || notYetAvailable || noTowerSupport);
            builder.AddAttribute(12, "title", title);
            builder.AddAttribute(13, "onclick",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => State.Session.TogglePositionAsync(seat.SeatName)));
            builder.AddContent(14, seat.SeatName);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.CloseElement();
    }
}
