/*
 * Renders the settings menu as two sections. The first holds personal view options read from
 * `Sim.View`. The second holds shared rules read from `Sim.Settings`, whose controls are disabled
 * when `State.CanSetRules` is false. Every control shows the current value at render time and
 * passes its change event to a matching handler on `State.Session`; the component stores none of
 * these values itself. The one thing it changes directly is `State.OpenToolbarMenu`, which the
 * button uses to switch to the sim settings menu.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using AtcTrainer.Web.Client.Services;

namespace AtcTrainer.Web.Client.Shared.Simulator;

public class SessionSettingsMenu : ComponentBase
{
    /// <summary>
    /// The session state container. Provides live access to <c>Sim</c>, the permission flags,
    /// and the <c>NotifyChanged</c> hook used when switching toolbar menus.
    /// </summary>
    [Parameter, EditorRequired] public SimulatorUiState State { get; set; } = null!;

    /// <summary>
    /// Reads `State.Sim` on each access, so it always follows the state object that was passed in.
    /// </summary>
    private ActiveSimulationService Sim => State.Sim;

    /// <summary>
    /// Each call site has its own constant sequence number, increasing in source order, which
    /// Blazor's diff uses to match frames between renders. A new element needs numbers not used
    /// elsewhere in this method.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "settings-menu settings-menu-split");

        // Personal view settings
        builder.OpenElement(2, "section");
        builder.AddAttribute(3, "class", "settings-panel");
        builder.AddAttribute(4, "aria-labelledby", "settings-view-title");
        builder.AddAttribute(5, "data-panel", "view");
        // `AddMarkupContent` inserts raw HTML, so the literal here must be valid, escaped markup.
        // Its whitespace only mirrors Razor layout.
        builder.AddMarkupContent(6, "<h3 class=\"settings-menu-title\" id=\"settings-view-title\">View</h3>\n        ");
        builder.AddMarkupContent(7, "<p class=\"settings-panel-hint\">Only for you. Saved in this browser and never shared with the others in the session.</p>\n        ");

        builder.OpenElement(8, "label");
        builder.AddAttribute(9, "class", "settings-menu-item");
        builder.OpenElement(10, "input");
        builder.AddAttribute(11, "type", "checkbox");
        builder.AddAttribute(12, "class", "toggle-switch");
        // `checked` reflects `Sim.View` as of this render. The handler receives the
        // `ChangeEventArgs` and decides what the stored value becomes.
        builder.AddAttribute(13, "checked", Sim.View.DisplayRouteOnSelect);
        builder.AddAttribute(14, "onchange",
            EventCallback.Factory.Create<ChangeEventArgs>(this, State.Session.OnDisplayRouteOnSelectChangedAsync));
        builder.CloseElement();
        builder.AddMarkupContent(15, "\n            Show route line for selected aircraft\n        ");
        builder.CloseElement();
        builder.AddMarkupContent(16, "\n        ");

        builder.OpenElement(17, "label");
        builder.AddAttribute(18, "class", "settings-menu-item");
        builder.OpenElement(19, "input");
        builder.AddAttribute(20, "type", "checkbox");
        builder.AddAttribute(21, "class", "toggle-switch");
        builder.AddAttribute(22, "checked", Sim.View.AllowMousePan);
        builder.AddAttribute(23, "onchange",
            EventCallback.Factory.Create<ChangeEventArgs>(this, State.Session.OnAllowMousePanChangedAsync));
        builder.CloseElement();
        builder.AddMarkupContent(24, "\n            Mouse controls pan &amp; zoom (drag / scroll)\n        ");
        builder.CloseElement();
        builder.AddMarkupContent(25, "\n        ");

        builder.OpenElement(26, "label");
        builder.AddAttribute(27, "class", "settings-menu-item");
        builder.AddMarkupContent(28, "\n            Label text size\n            ");
        builder.OpenElement(29, "select");
        builder.AddAttribute(30, "class", "mono-input settings-select");
        // The cast sends the value through the object overload. The select shows the option whose
        // value string matches it, so a size other than 11, 13 or 16 matches none of the three
        // options.
        builder.AddAttribute(31, "value", (object)Sim.View.LabelFontSizePx);
        builder.AddAttribute(32, "onchange",
            EventCallback.Factory.Create<ChangeEventArgs>(this, State.Session.OnLabelFontSizeChangedAsync));
        // Option values are the pixel sizes as strings, and the handler receives the chosen string
        // in `ChangeEventArgs.Value`.
        builder.OpenElement(33, "option");
        builder.AddAttribute(34, "value", "11");
        builder.AddContent(35, "Small");
        builder.CloseElement();
        builder.AddMarkupContent(36, "\n                ");
        builder.OpenElement(37, "option");
        builder.AddAttribute(38, "value", "13");
        builder.AddContent(39, "Medium");
        builder.CloseElement();
        builder.AddMarkupContent(40, "\n                ");
        builder.OpenElement(41, "option");
        builder.AddAttribute(42, "value", "16");
        builder.AddContent(43, "Large");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(44, "\n        ");

        builder.OpenElement(45, "label");
        builder.AddAttribute(46, "class", "settings-menu-item");
        builder.OpenElement(47, "input");
        builder.AddAttribute(48, "type", "checkbox");
        builder.AddAttribute(49, "class", "toggle-switch");
        builder.AddAttribute(50, "checked", Sim.View.ShowHistoryDots);
        builder.AddAttribute(51, "onchange",
            EventCallback.Factory.Create<ChangeEventArgs>(this, State.Session.OnShowHistoryDotsChangedAsync));
        builder.CloseElement();
        builder.AddMarkupContent(52, "\n            Show history dots\n        ");
        builder.CloseElement();
        builder.AddMarkupContent(53, "\n        ");

        builder.OpenElement(54, "label");
        builder.AddAttribute(55, "class", "settings-menu-item");
        builder.AddMarkupContent(56, "<span>History length (s)</span>\n            ");
        builder.OpenElement(57, "input");
        builder.AddAttribute(58, "type", "number");
        builder.AddAttribute(59, "class", "mono-input sim-settings-input");
        // `min` and `step` guide the browser's spinner, but a typed value still reaches the
        // handler as entered, and this component does no range check of its own.
        builder.AddAttribute(60, "min", "5");
        builder.AddAttribute(61, "step", "5");
        builder.AddAttribute(62, "value", (object)Sim.View.HistoryDotSpanSec);
        // Tied to `ShowHistoryDots` as read at render time, so the field is enabled or disabled
        // only after a re-render that follows the checkbox change.
        builder.AddAttribute(63, "disabled", !Sim.View.ShowHistoryDots);
        builder.AddAttribute(64, "onchange",
            EventCallback.Factory.Create<ChangeEventArgs>(this, State.Session.OnHistoryDotSpanChangedAsync));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(65, "\n        ");

        builder.OpenElement(66, "label");
        builder.AddAttribute(67, "class", "settings-menu-item");
        builder.OpenElement(68, "input");
        builder.AddAttribute(69, "type", "checkbox");
        builder.AddAttribute(70, "class", "toggle-switch");
        // The `data-testid` attribute gives tests a stable selector that does not depend on
        // classes or label text.
        builder.AddAttribute(71, "data-testid", "always-show-join-code");
        builder.AddAttribute(72, "checked", Sim.View.AlwaysShowJoinCode);
        builder.AddAttribute(73, "onchange",
            EventCallback.Factory.Create<ChangeEventArgs>(this, State.Session.OnAlwaysShowJoinCodeChangedAsync));
        builder.CloseElement();
        builder.AddMarkupContent(74, "\n            Always show join code\n        ");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(75, "\n    ");

        // Shared simulation rules
        builder.OpenElement(76, "section");
        builder.AddAttribute(77, "class", "settings-panel");
        builder.AddAttribute(78, "aria-labelledby", "settings-sim-title");
        builder.AddAttribute(79, "data-panel", "simulation");
        builder.AddMarkupContent(80, "<h3 class=\"settings-menu-title\" id=\"settings-sim-title\">Simulation</h3>\n        ");
        builder.AddMarkupContent(81, "<p class=\"settings-panel-hint\">Shared: changes the simulation for everybody in the session.</p>");

        // When rule changes are not allowed, the reason is shown above the controls. The controls
        // are still rendered, only disabled.
        if (!State.CanSetRules)
        {
            builder.OpenElement(82, "p");
            builder.AddAttribute(83, "class", "empty-state settings-panel-reason");
            builder.AddAttribute(84, "data-testid", "rules-reason");
            // `AddContent` writes escaped text, unlike the markup calls above. A null reason
            // renders as empty.
            builder.AddContent(85, State.RulesDeniedReason);
            builder.CloseElement();
        }

        builder.OpenElement(86, "label");
        builder.AddAttribute(87, "class", "settings-menu-item");
        builder.OpenElement(88, "input");
        builder.AddAttribute(89, "type", "checkbox");
        builder.AddAttribute(90, "class", "toggle-switch");
        builder.AddAttribute(91, "checked", Sim.Settings.AllowMultiSeatPerPosition);
        // Disabled and `title` both come from `State`, so the tooltip can explain why the box is
        // locked.
        builder.AddAttribute(92, "disabled", !State.CanSetRules);
        builder.AddAttribute(93, "title", State.RulesTitle);
        builder.AddAttribute(94, "onchange",
            EventCallback.Factory.Create<ChangeEventArgs>(this, State.Session.OnAllowMultiSeatChangedAsync));
        builder.CloseElement();
        builder.AddMarkupContent(95, "\n            Allow multiple users per position\n        ");
        builder.CloseElement();
        builder.AddMarkupContent(96, "\n        ");

        builder.OpenElement(97, "button");
        builder.AddAttribute(98, "type", "button");
        builder.AddAttribute(99, "class", "btn btn-sm settings-panel-link");
        // The button does not open a panel of its own; it switches the toolbar to a different
        // menu.
        builder.AddAttribute(100, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenSimSettings));
        builder.AddContent(101, "Open Sim Settings");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Sets the menu key to "SimSettings" and calls `State.NotifyChanged`. The event callback
    /// re-renders only this component, so assigning `OpenToolbarMenu` alone gives no signal beyond
    /// it, and `NotifyChanged` is what lets `State` report the change.
    /// </summary>
    private void OpenSimSettings()
    {
        State.OpenToolbarMenu = "SimSettings";
        State.NotifyChanged();
    }
}
