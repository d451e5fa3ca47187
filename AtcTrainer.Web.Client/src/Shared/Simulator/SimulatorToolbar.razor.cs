/*
 * Builds the simulator's two toolbars directly with a RenderTreeBuilder, reading everything from
 * the shared SimulatorUiState parameter and from the ActiveSimulationService reached through it.
 * The upper bar carries run control, clock, connection status, join code, moderation, start errors
 * with retry and ending the session; the lower bar carries radar tools, fullscreen and five
 * dropdown menus. Clicks are sent back into State, its Session and its Radar through
 * EventCallbacks bound to this component, so the toolbar re-renders once each handler finishes.
 * Each dropdown's content is rendered only while State.OpenToolbarMenu equals that menu's key, and
 * since this is a single string, at most one menu shows at a time.
 */
using AtcTrainer.Web.Client.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace AtcTrainer.Web.Client.Shared.Simulator;

/// <summary>
/// Top bar over the canvas: run state, connection status, join code and
/// people, then the radar tools and the session menus.
/// </summary>
public class SimulatorToolbar : ComponentBase
{
    /// <summary>
    /// Must be supplied by the parent: every render and every handler dereferences it, and the
    /// null! initializer only silences the compiler.
    /// </summary>
    [Parameter, EditorRequired] public SimulatorUiState State { get; set; } = null!;
    [Inject] NavigationManager Nav { get; set; } = null!;

    /// <summary>
    /// Re-read from State on each access, so a render always uses whichever simulation State
    /// currently holds.
    /// </summary>
    ActiveSimulationService Sim => State.Sim;

    /// <summary>
    /// The audience suffix is left out only for the most open case, Anyone with config unlocked;
    /// any other combination appends the label from AudienceText, for example a locked config
    /// always gets the longer title.
    /// </summary>
    string JoinCodeTitle => Sim.Audience == AtcTrainer.Contracts.Enums.JoinAudience.Anyone && !Sim.ConfigLocked
        ? "Share this code so others can join"
        : "Share this code so others can join. Who can join: " + AudienceText.Label(Sim.Audience, Sim.ConfigLocked);

    /// <summary>
    /// Only sets the flag; the dialog itself is rendered at the end of BuildRenderTree, and the
    /// EventCallback re-render makes it appear.
    /// </summary>
    private void OpenPeople() => State.PeopleOpen = true;
    /// <summary>
    /// Hands over the NavigationManager so the session service can navigate away after ending.
    /// </summary>
    private Task EndSessionAsync() => State.Session.EndSessionAsync(Nav);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Upper bar: run state, connection and session controls.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "radar-toolbar");

        builder.OpenElement(2, "button");
        builder.AddAttribute(3, "type", "button");
        builder.AddAttribute(4, "class", "toolbar-btn icon-btn");
        // An explicit RulesTitle takes precedence; otherwise the tooltip names the action the
        // click will take, which is the opposite of the current run state.
        builder.AddAttribute(5, "title", State.RulesTitle ?? (Sim.IsRunning ? "Pause" : "Resume"));
        // Disabled rather than hidden, so RulesTitle can still explain why the user may not change
        // the run state.
        builder.AddAttribute(6, "disabled", !State.CanSetRules);
        builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, State.Session.TogglePlayPauseAsync));
        // The two icons use different sequence numbers (8 and 9), so Blazor's diff treats a
        // play/pause flip as replacing the content rather than patching it.
        if (Sim.IsRunning)
            builder.AddMarkupContent(8, "<svg viewBox=\"0 0 20 20\" width=\"16\" height=\"16\" fill=\"currentColor\"><rect x=\"5\" y=\"4\" width=\"4\" height=\"12\" rx=\"1\"></rect>\n                <rect x=\"11\" y=\"4\" width=\"4\" height=\"12\" rx=\"1\"></rect></svg>");
        else
            builder.AddMarkupContent(9, "<svg viewBox=\"0 0 20 20\" width=\"16\" height=\"16\" fill=\"currentColor\"><polygon points=\"6,4 16,10 6,16\"></polygon></svg>");
        builder.CloseElement();

        builder.AddMarkupContent(10, "\n    ");
        builder.OpenComponent<SimClock>(11);
        builder.CloseComponent();
        builder.AddMarkupContent(12, "\n    ");

        builder.OpenElement(13, "span");
        // The CSS class and the text switch together on the same flag, so "LIVE" is always paired
        // with the connected style.
        builder.AddAttribute(14, "class", "conn-status " + (State.IsConnected ? "connected" : "disconnected"));
        builder.AddContent(15, State.IsConnected ? "LIVE" : "CONNECTING");
        builder.CloseElement();

        // Without a join code there is nothing to share, so the display component is skipped
        // entirely.
        if (Sim.JoinCode != null)
        {
            builder.OpenComponent<JoinCodeDisplay>(16);
            builder.AddComponentParameter(17, "Sim", Sim);
            builder.AddComponentParameter(18, "TestId", "toolbar-code");
            builder.AddComponentParameter(19, "Title", JoinCodeTitle);
            builder.CloseComponent();
        }

        if (State.CanModerate)
        {
            // Counted once per render and used for both the highlight class and the label; for
            // example, 3 pending requests give class "has-requests" and the text "People (3
            // waiting)", while 0 gives plain "People".
            var waiting = Sim.PendingRequests.Count;
            builder.OpenElement(20, "button");
            builder.AddAttribute(21, "type", "button");
            builder.AddAttribute(22, "class", "btn btn-sm people-btn " + (waiting > 0 ? "has-requests" : ""));
            builder.AddAttribute(23, "data-testid", "people-btn");
            builder.AddAttribute(24, "aria-haspopup", "dialog");
            builder.AddAttribute(25, "title", "Who can join, invite link, participants and join requests");
            builder.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenPeople));
            builder.AddMarkupContent(27, "\n            People");
            builder.AddContent(28, waiting > 0 ? $" ({waiting} waiting)" : "");
            builder.CloseElement();
        }

        if (State.StartError != null)
        {
            builder.OpenElement(29, "span");
            builder.AddAttribute(30, "class", "conn-status disconnected");
            builder.AddAttribute(31, "role", "alert");
            builder.AddContent(32, State.StartError);
            builder.CloseElement();

            // Copied to a local so the null check and the callback refer to the same delegate
            // during this render.
            Func<Task>? retry = State.RetryConnect;
            if (retry != null)
            {
                // A positive lockout disables the button and shows the remaining seconds; for
                // example, 5 renders a disabled "Retry in 5s", and 0 or less renders an enabled
                // "Retry".
                var lockout = State.JoinLockoutSeconds;
                builder.OpenElement(33, "button");
                builder.AddAttribute(34, "type", "button");
                builder.AddAttribute(35, "class", "btn btn-sm retry-connect-btn");
                builder.AddAttribute(36, "disabled", lockout > 0);
                builder.AddAttribute(37, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, retry));
                builder.AddContent(38, lockout > 0 ? $"Retry in {lockout}s" : "Retry");
                builder.CloseElement();
            }
        }

        builder.OpenElement(39, "button");
        builder.AddAttribute(40, "class", "btn btn-sm btn-primary");
        builder.AddAttribute(41, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, EndSessionAsync));
        // Disabled while an end request is already in progress, which blocks a second click from
        // starting another, and also whenever the user is not allowed to end the session.
        builder.AddAttribute(42, "disabled", State.EndingSession || !State.CanEndSession);
        builder.AddAttribute(43, "title", State.EndSessionTitle);
        builder.AddContent(44, "End Session");
        builder.CloseElement();

        // Closes the upper "radar-toolbar" div; the lower bar follows as a sibling element.
        builder.CloseElement();
        builder.AddMarkupContent(45, "\n");

        // Lower bar: radar tools and menus.
        builder.OpenElement(46, "div");
        builder.AddAttribute(47, "class", "sim-toolbar");

        builder.OpenElement(48, "button");
        builder.AddAttribute(49, "type", "button");
        // The string compared here must match the one passed to SetToolAsync below, otherwise the
        // button would never show as active.
        builder.AddAttribute(50, "class", "toolbar-btn icon-btn " + (State.ActiveTool == "Distance" ? "active" : ""));
        builder.AddAttribute(51, "title", "Distance");
        // Wrapped in a lambda because SetToolAsync takes the tool name, while the callback takes
        // no arguments.
        builder.AddAttribute(52, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(() => State.Radar.SetToolAsync("Distance"))));
        builder.AddMarkupContent(53, "<svg viewBox=\"0 0 20 20\" width=\"16\" height=\"16\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.6\"><line x1=\"4\" y1=\"16\" x2=\"16\" y2=\"4\"></line>\n            <circle cx=\"4\" cy=\"16\" r=\"2\" fill=\"currentColor\" stroke=\"none\"></circle>\n            <circle cx=\"16\" cy=\"4\" r=\"2\" fill=\"currentColor\" stroke=\"none\"></circle></svg>");
        builder.CloseElement();
        builder.AddMarkupContent(54, "\n    ");

        builder.OpenElement(55, "button");
        builder.AddAttribute(56, "type", "button");
        builder.AddAttribute(57, "class", "toolbar-btn icon-btn " + (State.ActiveTool == "Circle" ? "active" : ""));
        builder.AddAttribute(58, "title", "Circle");
        builder.AddAttribute(59, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(() => State.Radar.SetToolAsync("Circle"))));
        builder.AddMarkupContent(60, "<svg viewBox=\"0 0 20 20\" width=\"16\" height=\"16\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.6\"><circle cx=\"10\" cy=\"10\" r=\"7\"></circle>\n            <circle cx=\"10\" cy=\"10\" r=\"2\" fill=\"currentColor\" stroke=\"none\"></circle>\n            <circle cx=\"17\" cy=\"10\" r=\"2\" fill=\"currentColor\" stroke=\"none\"></circle></svg>");
        builder.CloseElement();
        builder.AddMarkupContent(61, "\n    ");

        builder.OpenElement(62, "button");
        builder.AddAttribute(63, "type", "button");
        builder.AddAttribute(64, "class", "toolbar-btn icon-btn");
        builder.AddAttribute(65, "title", State.IsFullscreen ? "Exit fullscreen" : "Fullscreen");
        builder.AddAttribute(66, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, State.Radar.ToggleFullscreenAsync));
        // The icon reflects the current mode: inward corners while fullscreen, outward corners
        // otherwise, again on separate sequence numbers.
        if (State.IsFullscreen)
            builder.AddMarkupContent(67, "<svg viewBox=\"0 0 20 20\" width=\"16\" height=\"16\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.6\" stroke-linecap=\"round\"><polyline points=\"2,7 7,7 7,2\"></polyline>\n                <polyline points=\"18,7 13,7 13,2\"></polyline>\n                <polyline points=\"2,13 7,13 7,18\"></polyline>\n                <polyline points=\"18,13 13,13 13,18\"></polyline></svg>");
        else
            builder.AddMarkupContent(68, "<svg viewBox=\"0 0 20 20\" width=\"16\" height=\"16\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.6\" stroke-linecap=\"round\"><polyline points=\"2,7 2,2 7,2\"></polyline>\n                <polyline points=\"13,2 18,2 18,7\"></polyline>\n                <polyline points=\"2,13 2,18 7,18\"></polyline>\n                <polyline points=\"18,13 18,18 13,18\"></polyline></svg>");
        builder.CloseElement();
        builder.AddMarkupContent(69, "\n    ");

        // ATIS
        builder.OpenElement(70, "div");
        builder.AddAttribute(71, "class", "settings-menu-wrap");
        builder.OpenElement(72, "button");
        builder.AddAttribute(73, "type", "button");
        builder.AddAttribute(74, "class", "toolbar-btn icon-btn " + (State.OpenToolbarMenu == "Atis" ? "active" : ""));
        builder.AddAttribute(75, "title", "ATIS airport");
        // ToggleToolbarMenu is synchronous, so an Action is used; clicking the active menu's
        // button passes the same key again.
        builder.AddAttribute(76, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Action(() => State.ToggleToolbarMenu("Atis"))));
        builder.AddMarkupContent(77, "<svg viewBox=\"0 0 20 20\" width=\"16\" height=\"16\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.6\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><rect x=\"3\" y=\"4\" width=\"14\" height=\"12\" rx=\"1\"></rect>\n                <line x1=\"6\" y1=\"7\" x2=\"14\" y2=\"7\"></line>\n                <line x1=\"6\" y1=\"10\" x2=\"14\" y2=\"10\"></line>\n                <line x1=\"6\" y1=\"13\" x2=\"11\" y2=\"13\"></line></svg>");
        builder.CloseElement();
        if (State.OpenToolbarMenu == "Atis")
        {
            builder.OpenComponent<AtisMenu>(78);
            builder.AddComponentParameter(79, "State", State);
            builder.CloseComponent();
        }
        builder.CloseElement();
        builder.AddMarkupContent(80, "\n    <span class=\"toolbar-divider\"></span>\n    ");

        // Controller positions
        builder.OpenElement(81, "div");
        builder.AddAttribute(82, "class", "settings-menu-wrap");
        builder.OpenElement(83, "button");
        builder.AddAttribute(84, "type", "button");
        builder.AddAttribute(85, "class", "toolbar-btn " + (State.OpenToolbarMenu == "Controller" ? "active" : ""));
        builder.AddAttribute(86, "data-tutorial-id", "sim-controller-toggle");
        builder.AddAttribute(87, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Action(() => State.ToggleToolbarMenu("Controller"))));
        builder.AddMarkupContent(88, "\n            Controller");
        // Shows the held positions after the label, comma-separated; for example, two positions X
        // and Y render "Controller (X, Y)", and an empty list renders just "Controller".
        builder.AddContent(89, State.MyPositions.Count > 0 ? " (" + string.Join(", ", State.MyPositions) + ")" : "");
        builder.CloseElement();
        if (State.OpenToolbarMenu == "Controller")
        {
            builder.OpenComponent<ControllerMenu>(90);
            builder.AddComponentParameter(91, "State", State);
            builder.CloseComponent();
        }
        builder.CloseElement();
        builder.AddMarkupContent(92, "\n    <span class=\"toolbar-divider\"></span>\n    ");

        // Session settings
        builder.OpenElement(93, "div");
        builder.AddAttribute(94, "class", "settings-menu-wrap");
        builder.OpenElement(95, "button");
        builder.AddAttribute(96, "type", "button");
        builder.AddAttribute(97, "class", "toolbar-btn " + (State.OpenToolbarMenu == "Settings" ? "active" : ""));
        builder.AddAttribute(98, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Action(() => State.ToggleToolbarMenu("Settings"))));
        builder.AddContent(99, "Settings");
        builder.CloseElement();
        if (State.OpenToolbarMenu == "Settings")
        {
            builder.OpenComponent<SessionSettingsMenu>(100);
            builder.AddComponentParameter(101, "State", State);
            builder.CloseComponent();
        }
        builder.CloseElement();
        builder.AddMarkupContent(102, "\n    <span class=\"toolbar-divider\"></span>\n    ");

        // Runways
        builder.OpenElement(103, "div");
        builder.AddAttribute(104, "class", "settings-menu-wrap");
        builder.OpenElement(105, "button");
        builder.AddAttribute(106, "type", "button");
        builder.AddAttribute(107, "class", "toolbar-btn " + (State.OpenToolbarMenu == "Runways" ? "active" : ""));
        builder.AddAttribute(108, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Action(() => State.ToggleToolbarMenu("Runways"))));
        builder.AddContent(109, "Runways");
        builder.CloseElement();
        if (State.OpenToolbarMenu == "Runways")
        {
            builder.OpenComponent<RunwaysMenu>(110);
            builder.AddComponentParameter(111, "State", State);
            builder.CloseComponent();
        }
        builder.CloseElement();
        builder.AddMarkupContent(112, "\n    <span class=\"toolbar-divider\"></span>\n    ");

        // Simulation settings
        builder.OpenElement(113, "div");
        builder.AddAttribute(114, "class", "settings-menu-wrap");
        builder.OpenElement(115, "button");
        builder.AddAttribute(116, "type", "button");
        builder.AddAttribute(117, "class", "toolbar-btn " + (State.OpenToolbarMenu == "SimSettings" ? "active" : ""));
        // A null value makes Blazor omit the title attribute, so the tooltip appears only when the
        // scenario config is locked.
        builder.AddAttribute(118, "title", Sim.ConfigLocked ? "For this scenario the settings are managed by the instructor" : null);
        builder.AddAttribute(119, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Action(() => State.ToggleToolbarMenu("SimSettings"))));
        builder.AddContent(120, "Sim Settings");
        builder.CloseElement();
        if (State.OpenToolbarMenu == "SimSettings")
        {
            builder.OpenComponent<SimConfigMenu>(121);
            builder.AddComponentParameter(122, "State", State);
            builder.CloseComponent();
        }
        builder.CloseElement();

        builder.CloseElement();

        // Placed after both bars, outside them. It needs both flags, so if moderation rights go
        // away the dialog disappears even though PeopleOpen is still true.
        if (State.PeopleOpen && State.CanModerate)
        {
            builder.OpenComponent<PeopleDialog>(123);
            builder.AddComponentParameter(124, "State", State);
            builder.CloseComponent();
        }
    }
}
