/*
 * Draws the command keypad for the selected aircraft straight into the render tree and sends every
 * click to State.Commands. Button presses set the action or value there, and the display,
 * highlighting, pickers and messages are then read back from it on the next render. The middle of
 * the grid shows one of three things: a pointer to a picker, tower/ground clearance buttons, or
 * the digit pad. One picker at most appears under the approach row, chosen by the current action.
 * Without a controller position, all controls sit in a disabled fieldset and a warning banner is
 * shown.
 */
using AtcTrainer.Web.Client.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace AtcTrainer.Web.Client.Shared.Simulator;

/// <summary>
/// Touch-friendly command entry for the selected aircraft (no text field). Action buttons pick
/// the command. A digit pad keys the value. In tower/ground mode, clearance buttons replace the
/// digit pad. Filterable pickers offer waypoints (DIR), approaches (SET APR), runways (CLR APR)
/// and handover seats. CLR clears the entry and EXE sends it. The pad is disabled until a
/// controller position is selected.
/// </summary>
public class NumpadConsole : ComponentBase
{
    [Parameter, EditorRequired] public SimulatorUiState State { get; set; } = default!;

    /// <summary>
    /// Used only for the scenario's approach route names. The other data comes through
    /// State.Commands.
    /// </summary>
    private ActiveSimulationService Sim => State.Sim;

    /// <summary>
    /// Null cells become empty spacers, so "0" sits in the middle column of the last row.
    /// </summary>
    private static readonly string[][] DigitRows =
        [["1", "2", "3"], ["4", "5", "6"], ["7", "8", "9"], [null!, "0", null!]];

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // An empty MyPositions list is the only test for locking the pad. It drives both the
        // banner and the fieldset's disabled attribute.
        var noPosition = State.MyPositions.Count == 0;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "numpad-console");
        builder.AddAttribute(2, "data-tutorial-id", "numpad-console");
        if (noPosition)
        {
            builder.AddMarkupContent(3, "<div class=\"alert alert-danger numpad-seat-banner\">Please select Controller Position...</div>");
        }

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "numpad-display");
        // The display and banner sit outside the fieldset, so they still show when the pad is
        // locked.
        builder.AddContent(6, State.Commands.CommandDisplay);
        builder.CloseElement();
        // These whitespace text nodes keep the visual spacing between inline elements. They appear
        // throughout the method.
        builder.AddMarkupContent(7, "\n\n    ");

        builder.OpenElement(8, "fieldset");
        builder.AddAttribute(9, "class", "numpad-fieldset");
        // A disabled fieldset disables every button inside it, including CLR and EXE. A separate
        // disabled attribute on each button is not needed.
        builder.AddAttribute(10, "disabled", noPosition);

        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "numpad-grid");
        builder.AddAttribute(13, "data-tutorial-id", "numpad-command-buttons");

        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "numpad-actions");
        RenderActionButton(builder, 16, "FL", "FL", "numpad-fl-button");
        builder.AddMarkupContent(17, "\n                ");
        RenderActionButton(builder, 18, "EXP", "EXP FL");
        builder.AddMarkupContent(19, "\n                ");
        RenderActionButton(builder, 20, "HDG", "HDG");
        builder.AddMarkupContent(21, "\n                ");
        RenderActionButton(builder, 22, "SPD", "SPD");
        builder.CloseElement();

        // The branches are checked in order, so a picker action (DIR, APR, CLR_APR) wins over
        // tower/ground mode. When one of them is active, the picker below takes the place of the
        // digit pad.
        if (State.Commands.Action == "DIR")
        {
            builder.AddMarkupContent(23, "<div class=\"numpad-textinput numpad-dir-placeholder\">Select a waypoint below&nbsp;&darr;</div>");
        }
        else if (State.Commands.Action == "APR")
        {
            builder.AddMarkupContent(24, "<div class=\"numpad-textinput numpad-dir-placeholder\">Select an approach below&nbsp;&darr;</div>");
        }
        else if (State.Commands.Action == "CLR_APR")
        {
            builder.AddMarkupContent(25, "<div class=\"numpad-textinput numpad-dir-placeholder\">Select a runway below&nbsp;&darr;</div>");
        }
        else if (State.Commands.IsTowerGroundMode)
        {
            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "numpad-ground");
            RenderActionButton(builder, 28, "LineUpAndWait", "LUAW");
            builder.AddMarkupContent(29, "\n                    ");
            RenderActionButton(builder, 30, "ClearedForTakeoff", "T/O");
            builder.AddMarkupContent(31, "\n                    ");
            RenderActionButton(builder, 32, "HoldShort", "HOLD");
            builder.AddMarkupContent(33, "\n                    ");
            RenderActionButton(builder, 34, "ClearedToLand", "LAND");
            builder.AddMarkupContent(35, "\n                    ");
            RenderActionButton(builder, 36, "GoAround", "G/A");
            builder.AddMarkupContent(37, "\n                    ");
            RenderActionButton(builder, 38, "ContactGround", "GND");
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(39, "div");
            builder.AddAttribute(40, "class", "numpad-digits");
            // Sequence numbers 41–46 repeat on each pass of the loop. That is allowed because they
            // mark the same source position, and the diff matches the buttons by order.
            foreach (var row in DigitRows)
            {
                foreach (var digit in row)
                {
                    if (digit == null)
                    {
                        builder.AddMarkupContent(41, "<span></span>");
                    }
                    else
                    {
                        builder.OpenElement(42, "button");
                        builder.AddAttribute(43, "type", "button");
                        builder.AddAttribute(44, "class", "numpad-digit");
                        // foreach gives each pass its own digit variable, so each button's lambda
                        // sends its own digit and not the last one.
                        builder.AddAttribute(45, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => State.Commands.PressDigit(digit)));
                        builder.AddContent(46, digit);
                        builder.CloseElement();
                    }
                }
            }
            builder.CloseElement();
        }

        builder.OpenElement(47, "div");
        builder.AddAttribute(48, "class", "numpad-secondary");
        RenderActionButton(builder, 49, "HO_GROUND", "HO GND");
        builder.AddMarkupContent(50, "\n                ");
        RenderActionButton(builder, 51, "HO_TOWER", "HO TWR");
        builder.AddMarkupContent(52, "\n                ");
        RenderActionButton(builder, 53, "HO_APPROACH", "HO APP");
        builder.AddMarkupContent(54, "\n                ");
        RenderActionButton(builder, 55, "HO_CENTER", "HO CTR");
        builder.CloseElement();

        builder.CloseElement();
        builder.AddMarkupContent(56, "\n\n        ");

        builder.OpenElement(57, "div");
        builder.AddAttribute(58, "class", "numpad-approach-row");
        RenderActionButton(builder, 59, "DIR", "DIR");
        builder.AddMarkupContent(60, "\n            ");
        RenderActionButton(builder, 61, "APR", "SET APR");
        builder.AddMarkupContent(62, "\n            ");
        RenderActionButton(builder, 63, "CLR_APR", "CLR APR");
        // The stop-climb button is hidden unless CanShowStopClimb is true. When shown but not
        // eligible, it stays visible and disabled, and its title explains what kind of selection
        // would enable it.
        if (State.Commands.CanShowStopClimb)
        {
            var eligible = State.Commands.IsStopClimbEligible;
            builder.OpenElement(64, "button");
            builder.AddAttribute(65, "type", "button");
            // Built inline rather than with RenderActionButton so it can carry the disabled and
            // title attributes. It still uses the same highlight rule.
            builder.AddAttribute(66, "class", ActionButtonClass("STP"));
            builder.AddAttribute(67, "data-tutorial-id", "numpad-stp-button");
            builder.AddAttribute(68, "disabled", !eligible);
            builder.AddAttribute(69, "title", eligible
                ? "Stop a departure's climb at the altitude you key (Tower acknowledges)"
                : "Select a departure that is on the runway or still on Tower's frequency");
            builder.AddAttribute(70, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => State.Commands.PressAction("STP")));
            builder.AddContent(71, "STP CLB");
            builder.CloseElement();
        }
        builder.CloseElement();

        // The picker follows the same action order as the middle section, so the placeholder text
        // above always points at the picker shown here. Each picker is disabled when it has no
        // options and then shows its empty text.
        if (State.Commands.Action == "DIR")
        {
            RenderPicker(builder, 72, State.Commands.DirWaypointOptions, State.Commands.OnDirWaypointSelected,
                "Search waypoints…", State.Commands.DirWaypointEmptyText, State.Commands.DirWaypointOptions.Count == 0);
        }
        else if (State.Commands.Action == "APR")
        {
            // An approach choice goes back through the same waypoint-selection callback that DIR
            // uses.
            RenderPicker(builder, 73, Sim.ApproachRouteNames, State.Commands.OnDirWaypointSelected,
                "Search approaches…", "No approach routes in this scenario", Sim.ApproachRouteNames.Count == 0);
        }
        else if (State.Commands.Action == "CLR_APR")
        {
            RenderPicker(builder, 74, State.Commands.RunwayPickerOptions, State.Commands.OnRunwaySelected,
                "Search runways…", "No runways in this scenario", State.Commands.RunwayPickerOptions.Count == 0);
        }
        else if (State.Commands.HandoverSeatOptions.Count > 1)
        {
            RenderPicker(builder, 75, State.Commands.HandoverSeatOptions, State.Commands.OnHandoverSeatSelected,
                "Search seats…", "No seats", false);
        }

        builder.OpenElement(76, "div");
        builder.AddAttribute(77, "class", "numpad-footer");
        builder.OpenElement(78, "button");
        builder.AddAttribute(79, "type", "button");
        builder.AddAttribute(80, "class", "btn btn-sm btn-danger");
        // CLR and EXE are created with this component as receiver, so the keypad re-renders after
        // the entry is cleared or sent. Async handlers re-render once the task finishes.
        builder.AddAttribute(81, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, State.Commands.ClearAndNotify));
        builder.AddContent(82, "CLR");
        builder.CloseElement();
        builder.AddMarkupContent(83, "\n            ");
        builder.OpenElement(84, "button");
        builder.AddAttribute(85, "type", "button");
        builder.AddAttribute(86, "class", "btn btn-primary");
        builder.AddAttribute(87, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, State.Commands.ExecuteAsync));
        builder.AddContent(88, "EXE");
        builder.CloseElement();
        builder.CloseElement();

        // Closes the fieldset. Messages added after this point stay readable while the pad is
        // locked.
        builder.CloseElement();

        // An error takes precedence: when CommandError is set, any CommandNotice is hidden until
        // the error is cleared.
        if (State.CommandError != null)
        {
            builder.OpenElement(89, "div");
            builder.AddAttribute(90, "class", "alert alert-error form-alert");
            builder.AddContent(91, State.CommandError);
            builder.CloseElement();
        }
        else if (State.CommandNotice != null)
        {
            builder.OpenElement(92, "div");
            builder.AddAttribute(93, "class", "alert form-alert numpad-notice");
            // role="status" lets assistive technology announce the notice when it changes.
            builder.AddAttribute(94, "role", "status");
            builder.AddContent(95, State.CommandNotice);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Adds the highlight only to the button whose action matches the current one. For example,
    /// with Action "HDG", HDG gets "btn btn-sm btn-primary" and every other button gets "btn btn-sm
    /// " with a trailing space.
    /// </summary>
    private string ActionButtonClass(string action) =>
        "btn btn-sm " + (State.Commands.Action == action ? "btn-primary" : "");

    /// <summary>
    /// Wraps each button in its own region so its inner sequence numbers start at 0 and do not
    /// clash with the caller's. The caller passes a distinct outer number for each use.
    /// </summary>
    private void RenderActionButton(RenderTreeBuilder builder, int sequence, string action, string label, string? tutorialId = null)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        builder.AddAttribute(2, "class", ActionButtonClass(action));
        // Sequence 3 is skipped when there is no tutorial id. Leaving a gap in the sequence is
        // harmless to the diff.
        if (tutorialId != null)
        {
            builder.AddAttribute(3, "data-tutorial-id", tutorialId);
        }
        builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => State.Commands.PressAction(action)));
        builder.AddContent(5, label);
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Shows a WaypointPicker bound to State.Commands.Value. The chosen string goes to onSelected,
    /// so the picker displays the current entry and reports changes to the handler each action
    /// needs. The region keeps the fixed inner numbers 0–8 separate for each of the four call
    /// sites.
    /// </summary>
    private void RenderPicker(RenderTreeBuilder builder, int sequence, List<string> options, Action<string> onSelected,
        string placeholder, string emptyText, bool disabled)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "numpad-waypoint-picker");
        builder.OpenComponent<WaypointPicker>(2);
        builder.AddComponentParameter(3, "Options", options);
        builder.AddComponentParameter(4, "Value", State.Commands.Value);
        builder.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<string>(this, onSelected));
        builder.AddComponentParameter(6, "Placeholder", placeholder);
        builder.AddComponentParameter(7, "EmptyText", emptyText);
        builder.AddComponentParameter(8, "Disabled", disabled);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseRegion();
    }
}
