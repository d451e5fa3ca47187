/*
 * Shows a compact flight-data readout for the aircraft whose callsign is selected, read from the
 * simulation service's latest snapshot on every render. It re-renders whenever the service raises
 * Changed. It subscribes in OnInitialized and unsubscribes in Dispose, so a disposed panel no
 * longer reacts to updates. Each row renders rounded current values, with targets, modes and
 * remaining waypoints appended only when present.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using AtcTrainer.Web.Client.Services;
using AtcTrainer.Contracts.Simulation;

namespace AtcTrainer.Web.Client.Shared;

public class FlightPlanPanel : ComponentBase, IDisposable
{
    private const string Scope = "b-t0ztnr2nmt";

    [Inject] ActiveSimulationService Sim { get; set; } = null!;
    [Parameter] public string? SelectedCallsign { get; set; }

    /// <summary>
    /// Looked up again on every access instead of cached, so each render reflects the newest
    /// snapshot. It is null when nothing is selected, no snapshot exists yet, or no aircraft has
    /// that exact callsign. With duplicate callsigns, the first match wins.
    /// </summary>
    private AircraftSnapshotDto? SelectedAircraft
    {
        get
        {
            if (SelectedCallsign is null) return null;
            var snap = Sim.LatestSnapshot;
            if (snap is null) return null;
            return snap.Aircraft.FirstOrDefault(a => a.Callsign == SelectedCallsign);
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var fp = SelectedAircraft;
        // When there is no matching aircraft the panel renders nothing, not even its container.
        if (fp is null) return;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "flight-plan-panel");
        builder.AddAttribute(2, Scope);

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "flight-plan-header");
        builder.AddAttribute(5, Scope);
        builder.AddContent(6, fp.Callsign);
        builder.AddMarkupContent(7, " — ");
        builder.AddContent(8, fp.AircraftType);
        builder.CloseElement();

        // The route row is skipped when RouteName is null.
        if (fp.RouteName is not null)
        {
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "flight-plan-row");
            builder.AddAttribute(11, Scope);
            builder.AddMarkupContent(12, $"<span {Scope}>ROUTE</span>");
            builder.OpenElement(13, "span");
            builder.AddAttribute(14, Scope);
            builder.AddContent(15, fp.RouteName);
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "flight-plan-row");
        builder.AddAttribute(18, Scope);
        builder.AddMarkupContent(19, $"<span {Scope}>ALT</span>");
        builder.OpenElement(20, "span");
        builder.AddAttribute(21, Scope);
        // Math.Round with no mode rounds halves to even, so 2.5 shows as 2. With Altitude 4987.6
        // and TargetAltitude 6000 the row reads "4988 ft → 6000 ft".
        builder.AddContent(22, Math.Round(fp.Altitude));
        builder.AddContent(23, " ft");
        // The pattern only matches when a target value is present. Otherwise an empty string is
        // added.
        builder.AddContent(24, fp.TargetAltitude is double targetAlt ? $" → {Math.Round(targetAlt)} ft" : "");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(25, "\n");

        builder.OpenElement(26, "div");
        builder.AddAttribute(27, "class", "flight-plan-row");
        builder.AddAttribute(28, Scope);
        builder.AddMarkupContent(29, $"<span {Scope}>IAS / GS</span>");
        builder.OpenElement(30, "span");
        builder.AddAttribute(31, Scope);
        builder.AddContent(32, Math.Round(fp.Ias));
        builder.AddContent(33, " / ");
        builder.AddContent(34, Math.Round(fp.Gs));
        builder.AddContent(35, " kt");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(36, "\n");

        builder.OpenElement(37, "div");
        builder.AddAttribute(38, "class", "flight-plan-row");
        builder.AddAttribute(39, Scope);
        builder.AddMarkupContent(40, $"<span {Scope}>HDG / TRK</span>");
        builder.OpenElement(41, "span");
        builder.AddAttribute(42, Scope);
        builder.AddContent(43, Math.Round(fp.Heading));
        builder.AddMarkupContent(44, "° / ");
        builder.AddContent(45, Math.Round(fp.Track));
        builder.AddMarkupContent(46, "°");
        // As with altitude, a target heading is appended after an arrow only when present.
        builder.AddContent(47, fp.TargetHeading is double targetHdg ? $" → {Math.Round(targetHdg)}°" : "");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(48, "\n");

        builder.OpenElement(49, "div");
        builder.AddAttribute(50, "class", "flight-plan-row");
        builder.AddAttribute(51, Scope);
        builder.AddMarkupContent(52, $"<span {Scope}>V/S</span>");
        builder.OpenElement(53, "span");
        builder.AddAttribute(54, Scope);
        builder.AddContent(55, Math.Round(fp.VerticalSpeed));
        builder.AddContent(56, " fpm");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(57, "\n");

        builder.OpenElement(58, "div");
        builder.AddAttribute(59, "class", "flight-plan-row");
        builder.AddAttribute(60, Scope);
        builder.AddMarkupContent(61, $"<span {Scope}>CTL</span>");
        builder.OpenElement(62, "span");
        builder.AddAttribute(63, Scope);
        // Builds text such as "TWR (c1)" when a distinct seat name exists, or just the controller
        // value otherwise.
        builder.AddContent(64, FormatController(fp));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(65, "\n");

        builder.OpenElement(66, "div");
        builder.AddAttribute(67, "class", "flight-plan-row");
        builder.AddAttribute(68, Scope);
        builder.AddMarkupContent(69, $"<span {Scope}>NAV</span>");
        builder.OpenElement(70, "span");
        builder.AddAttribute(71, Scope);
        builder.AddContent(72, fp.LateralMode);
        builder.AddContent(73, " / ");
        builder.AddContent(74, fp.VerticalMode);
        // Each flag is tested on its own, so several can appear together, for example "(ILS armed)
        // (LOC)".
        builder.AddContent(75, fp.IlsArmed ? " (ILS armed)" : "");
        builder.AddContent(76, fp.LOCCaptured ? " (LOC)" : "");
        builder.AddContent(77, fp.GSCaptured ? " (GS)" : "");
        builder.AddContent(78, fp.IlsActive ? " (ILS active)" : "");
        builder.CloseElement();
        builder.CloseElement();

        if (fp.AwaitingClearance)
        {
            // Written as one raw markup string with an inline warning colour, so the scope
            // attribute has to be embedded by hand on each element.
            builder.AddMarkupContent(79,
                $"<div class=\"flight-plan-row\" style=\"color: var(--warning);\" {Scope}><span {Scope}>⚠ AWAITING CLR</span><span {Scope}>holding, needs an instruction</span></div>");
        }

        // The legs row appears only when waypoints remain, joining their names with arrows.
        if (fp.RemainingRoute.Count > 0)
        {
            builder.OpenElement(80, "div");
            builder.AddAttribute(81, "class", "flight-plan-row");
            builder.AddAttribute(82, Scope);
            builder.AddMarkupContent(83, $"<span {Scope}>LEGS</span>");
            builder.OpenElement(84, "span");
            builder.AddAttribute(85, Scope);
            builder.AddContent(86, string.Join(" → ", fp.RemainingRoute.Select(w => w.Name)));
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// The seat name is shown with the controller in parentheses only when it is set and differs.
    /// When they are equal or no seat name exists, the controller value alone is shown.
    /// </summary>
    private static string FormatController(AircraftSnapshotDto fp) =>
        fp.ControllerSeatName is not null && fp.ControllerSeatName != fp.Controller
            ? $"{fp.ControllerSeatName} ({fp.Controller})"
            : fp.Controller;

    protected override void OnInitialized() => Sim.Changed += HandleChanged;

    /// <summary>
    /// Changed may be raised outside the renderer's context, so the re-render request is passed
    /// through InvokeAsync.
    /// </summary>
    private void HandleChanged() => InvokeAsync(StateHasChanged);

    /// <summary>
    /// Removes the handler that OnInitialized added, so the service no longer holds this panel.
    /// </summary>
    public void Dispose() => Sim.Changed -= HandleChanged;
}
