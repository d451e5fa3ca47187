/*
 * Renders the simulator's rule settings as a hand-built Blazor render tree. Most settings are a
 * labelled number or checkbox input: it shows the current value from the simulation's config, and
 * on change it passes the event to the session along with a function that returns a copy of the
 * config with one property replaced. When the state denies rule changes, the reason is shown above
 * the settings and every config input is disabled. The ATIS block depends on the host's ATIS
 * capability and uses its own permission flag. Each helper opens a region, so its internal
 * sequence numbers start again from zero.
 */
using System;
using System.Threading.Tasks;
using AtcTrainer.Contracts.Enums;
using AtcTrainer.Contracts.Simulation;
using AtcTrainer.Web.Client.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace AtcTrainer.Web.Client.Shared.Simulator
{
    public class SimConfigMenu : ComponentBase
    {
        /// <summary>
        /// Whitespace text inserted between items in the same section; SectionGap adds a blank line
        /// to separate sections.
        /// </summary>
        private const string Gap = "\n    ";
        private const string SectionGap = "\n\n    ";

        /// <summary>
        /// Must be supplied by the parent, because every value, permission and change handler below
        /// is read through this state.
        /// </summary>
        [Parameter, EditorRequired] public SimulatorUiState State { get; set; } = null!;
        private ActiveSimulationService Sim => State.Sim;
        /// <summary>
        /// Gates only the rule inputs built by AddNumberSetting and AddToggleSetting; the ATIS
        /// inputs use CanControlAtis instead.
        /// </summary>
        private bool ConfigDisabled => !State.CanSetRules;

        /// <summary>
        /// Sequence numbers in this frame are fixed literals that rise from 0 to 62 (the ATIS title
        /// uses 46 and its region 47). Blazor's diffing needs them to stay unique and in increasing
        /// order, so a new setting needs a fresh number in order, not a reused one.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "settings-menu sim-settings-menu");
            // The settings below are still rendered when rules are denied; they appear disabled
            // under this explanation.
            if (!State.CanSetRules)
            {
                builder.OpenElement(2, "p");
                builder.AddAttribute(3, "class", "empty-state");
                builder.AddAttribute(4, "data-testid", "rules-reason");
                builder.AddContent(5, State.RulesDeniedReason);
                builder.CloseElement();
            }

            AddTitle(builder, 6, "Departures");
            // A null step leaves the browser's default step of 1, which suits whole-second values.
            // Each lambda names the integer, double or bool updater that matches the property's
            // type.
            AddNumberSetting(builder, 7, "Min separation (s)", Sim.Config.MinDepSeparationSec, null,
                e => State.Session.UpdateConfigIntAsync(e, (c, v) => c with { MinDepSeparationSec = v }));
            builder.AddMarkupContent(8, Gap);
            AddNumberSetting(builder, 9, "Max active", Sim.Config.MaxDepAircraft, null,
                e => State.Session.UpdateConfigIntAsync(e, (c, v) => c with { MaxDepAircraft = v }));
            builder.AddMarkupContent(10, SectionGap);

            AddTitle(builder, 11, "Arrivals");
            AddNumberSetting(builder, 12, "Min separation (s)", Sim.Config.MinArrSeparationSec, null,
                e => State.Session.UpdateConfigIntAsync(e, (c, v) => c with { MinArrSeparationSec = v }));
            builder.AddMarkupContent(13, Gap);
            AddNumberSetting(builder, 14, "Max active", Sim.Config.MaxArrAircraft, null,
                e => State.Session.UpdateConfigIntAsync(e, (c, v) => c with { MaxArrAircraft = v }));
            builder.AddMarkupContent(15, SectionGap);

            AddTitle(builder, 16, "Civil crossing traffic");
            AddNumberSetting(builder, 17, "Min separation (s)", Sim.Config.MinCivilCrossSeparationSec, null,
                e => State.Session.UpdateConfigIntAsync(e, (c, v) => c with { MinCivilCrossSeparationSec = v }));
            builder.AddMarkupContent(18, Gap);
            AddNumberSetting(builder, 19, "Max active", Sim.Config.MaxCivilCrossAircraft, null,
                e => State.Session.UpdateConfigIntAsync(e, (c, v) => c with { MaxCivilCrossAircraft = v }));
            builder.AddMarkupContent(20, SectionGap);

            AddTitle(builder, 21, "Military crossing traffic");
            AddNumberSetting(builder, 22, "Min separation (s)", Sim.Config.MinMillCrossSeparationSec, null,
                e => State.Session.UpdateConfigIntAsync(e, (c, v) => c with { MinMillCrossSeparationSec = v }));
            builder.AddMarkupContent(23, Gap);
            AddNumberSetting(builder, 24, "Max active", Sim.Config.MaxMillCrossAircraft, null,
                e => State.Session.UpdateConfigIntAsync(e, (c, v) => c with { MaxMillCrossAircraft = v }));
            builder.AddMarkupContent(25, Gap);
            AddToggleSetting(builder, 26, "Military aircraft controllable", Sim.Config.MillAcControllable,
                e => State.Session.UpdateConfigBoolAsync(e, (c, v) => c with { MillAcControllable = v }));
            builder.AddMarkupContent(27, SectionGap);

            AddTitle(builder, 28, "General separation");
            AddNumberSetting(builder, 29, "Waypoint min (s)", Sim.Config.MinWaypointSeparationSec, null,
                e => State.Session.UpdateConfigIntAsync(e, (c, v) => c with { MinWaypointSeparationSec = v }));
            builder.AddMarkupContent(30, Gap);
            AddNumberSetting(builder, 31, "Global min (s)", Sim.Config.MinGlobalSeparationSec, null,
                e => State.Session.UpdateConfigIntAsync(e, (c, v) => c with { MinGlobalSeparationSec = v }));
            builder.AddMarkupContent(32, SectionGap);

            AddTitle(builder, 33, "Conflict detection");
            // A step of "0.1" lets the browser accept tenths of a nautical mile; the double
            // updater carries the fractional value.
            AddNumberSetting(builder, 34, "Horizontal (NM)", Sim.Config.ConflictHorizontalSepNm, "0.1",
                e => State.Session.UpdateConfigDoubleAsync(e, (c, v) => c with { ConflictHorizontalSepNm = v }));
            builder.AddMarkupContent(35, Gap);
            AddNumberSetting(builder, 36, "Vertical (ft)", Sim.Config.ConflictVerticalSepFt, null,
                e => State.Session.UpdateConfigIntAsync(e, (c, v) => c with { ConflictVerticalSepFt = v }));
            builder.AddMarkupContent(37, SectionGap);

            AddTitle(builder, 38, "Navigation");
            AddNumberSetting(builder, 39, "Waypoint capture (NM)", Sim.Config.WaypointCaptureDistNm, "0.1",
                e => State.Session.UpdateConfigDoubleAsync(e, (c, v) => c with { WaypointCaptureDistNm = v }));
            builder.AddMarkupContent(40, SectionGap);

            AddTitle(builder, 41, "Wind");
            // This field goes through the double updater but has no step, so the browser's default
            // step of 1 still limits valid entries to whole degrees.
            AddNumberSetting(builder, 42, "Direction (°)", Sim.Config.WindDirectionDeg, null,
                e => State.Session.UpdateConfigDoubleAsync(e, (c, v) => c with { WindDirectionDeg = v }));
            builder.AddMarkupContent(43, Gap);
            AddNumberSetting(builder, 44, "Speed (kt)", Sim.Config.WindSpeedKt, null,
                e => State.Session.UpdateConfigDoubleAsync(e, (c, v) => c with { WindSpeedKt = v }));
            builder.AddMarkupContent(45, SectionGap);

            // Written directly rather than through AddTitle, so no Gap follows the title before
            // the ATIS region.
            builder.AddMarkupContent(46, "<div class=\"settings-menu-title\">ATIS</div>");
            // The region gives AddAtisSettings its own numbering, so its literals from 0 upward do
            // not clash with this frame.
            builder.OpenRegion(47);
            AddAtisSettings(builder);
            builder.CloseRegion();

            AddTitle(builder, 48, "Controller handoff");
            // "&rarr;" works because AddNumberSetting inserts labels as markup.
            AddNumberSetting(builder, 49, "Tower &rarr; Approach (ft AGL)", Sim.Config.TowerHandoffAglFt, null,
                e => State.Session.UpdateConfigDoubleAsync(e, (c, v) => c with { TowerHandoffAglFt = v }));
            builder.AddMarkupContent(50, Gap);
            AddNumberSetting(builder, 51, "Approach &rarr; Center (NM to border)", Sim.Config.ApproachExitHandoffNm, "0.1",
                e => State.Session.UpdateConfigDoubleAsync(e, (c, v) => c with { ApproachExitHandoffNm = v }));
            builder.AddMarkupContent(52, Gap);
            AddNumberSetting(builder, 53, "Center &rarr; Approach (NM to border)", Sim.Config.AreaToApproachHandoffNm, "0.1",
                e => State.Session.UpdateConfigDoubleAsync(e, (c, v) => c with { AreaToApproachHandoffNm = v }));
            builder.AddMarkupContent(54, Gap);
            AddNumberSetting(builder, 55, "Center &rarr; Approach ceiling buffer (ft)", Sim.Config.AreaToApproachAltitudeBufferFt, null,
                e => State.Session.UpdateConfigDoubleAsync(e, (c, v) => c with { AreaToApproachAltitudeBufferFt = v }));
            builder.AddMarkupContent(56, Gap);
            AddNumberSetting(builder, 57, "Approach &rarr; Tower (NM to IAF)", Sim.Config.ApproachToTowerIafNm, "0.1",
                e => State.Session.UpdateConfigDoubleAsync(e, (c, v) => c with { ApproachToTowerIafNm = v }));
            builder.AddMarkupContent(58, SectionGap);

            AddTitle(builder, 59, "Arrival sequencing");
            AddNumberSetting(builder, 60, "Target IAF/threshold spacing (NM)", Sim.Config.ArrivalSpacingTargetNm, "0.1",
                e => State.Session.UpdateConfigDoubleAsync(e, (c, v) => c with { ArrivalSpacingTargetNm = v }));
            builder.AddMarkupContent(61, Gap);
            AddNumberSetting(builder, 62, "Converging-clearance risk distance (NM)", Sim.Config.ConvergingClearanceSeparationNm, "0.1",
                e => State.Session.UpdateConfigDoubleAsync(e, (c, v) => c with { ConvergingClearanceSeparationNm = v }));

            // Closes the outer div opened at sequence 0.
            builder.CloseElement();
        }

        /// <summary>
        /// The title is placed into raw markup without escaping, so it must already be valid HTML.
        /// The trailing Gap separates it from the first setting.
        /// </summary>
        private static void AddTitle(RenderTreeBuilder builder, int sequence, string title)
        {
            builder.AddMarkupContent(sequence, $"<div class=\"settings-menu-title\">{title}</div>{Gap}");
        }

        /// <summary>
        /// The value is typed as object, so int and double config properties share this helper. The
        /// region makes sequence the only number used in the caller's frame, and every call reuses
        /// 0–9 inside it.
        /// </summary>
        private void AddNumberSetting(RenderTreeBuilder builder, int sequence, string label, object value, string? step,
            Func<ChangeEventArgs, Task> onChange)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "label");
            builder.AddAttribute(1, "class", "settings-menu-item");
            // Labels go in as markup so entities like &rarr; render as arrows. For the same
            // reason, a label must not contain unescaped "<" or "&".
            builder.AddMarkupContent(2, $"<span>{label}</span>");
            builder.OpenElement(3, "input");
            builder.AddAttribute(4, "type", "number");
            // When step is null, sequence 5 is skipped, which is allowed because sequences only
            // need to increase.
            if (step != null)
            {
                builder.AddAttribute(5, "step", step);
            }
            builder.AddAttribute(6, "class", "mono-input sim-settings-input");
            builder.AddAttribute(7, "value", value);
            // Blazor leaves a bool attribute out when it is false, so enabled inputs carry no
            // disabled attribute.
            builder.AddAttribute(8, "disabled", ConfigDisabled);
            // Creating the callback with this as receiver makes Blazor re-render this component
            // once the handler's task completes, so the input shows the value held after the
            // update.
            builder.AddAttribute(9, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, onChange));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Works like AddNumberSetting, but for a checkbox: the current value goes in as checked,
        /// and the handler reads the change from the event.
        /// </summary>
        private void AddToggleSetting(RenderTreeBuilder builder, int sequence, string label, bool isChecked,
            Func<ChangeEventArgs, Task> onChange)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "label");
            builder.AddAttribute(1, "class", "settings-menu-item");
            builder.AddMarkupContent(2, $"<span>{label}</span>");
            builder.OpenElement(3, "input");
            builder.AddAttribute(4, "type", "checkbox");
            builder.AddAttribute(5, "class", "toggle-switch");
            builder.AddAttribute(6, "checked", isChecked);
            builder.AddAttribute(7, "disabled", ConfigDisabled);
            builder.AddAttribute(8, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, onChange));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Three outcomes. Fixed capability shows only a notice. RotatingOrReal shows both the
        /// rotation interval and the mode selector. Any other capability shows only the interval.
        /// </summary>
        private void AddAtisSettings(RenderTreeBuilder builder)
        {
            if (Sim.HostAtisCapability == AtisCapability.Fixed)
            {
                builder.AddMarkupContent(0, "<p class=\"empty-state\">Fixed ATIS — upgrade for rotating or real weather.</p>");
            }
            else
            {
                builder.OpenElement(1, "label");
                builder.AddAttribute(2, "class", "settings-menu-item");
                builder.AddMarkupContent(3, "<span>Rotation interval (min)</span>");
                builder.OpenElement(4, "input");
                builder.AddAttribute(5, "type", "number");
                builder.AddAttribute(6, "class", "mono-input sim-settings-input");
                // min and max are browser hints only. A value outside 1–120 can still reach the
                // change handler, which decides what to do with it.
                builder.AddAttribute(7, "min", "1");
                builder.AddAttribute(8, "max", "120");
                // ATIS inputs use CanControlAtis, a permission separate from CanSetRules, so they
                // can be editable while the rule inputs are disabled, or the reverse.
                builder.AddAttribute(9, "disabled", !State.CanControlAtis);
                // When no ATIS state exists yet, the field shows 20 minutes. The cast to object
                // selects the general AddAttribute overload.
                builder.AddAttribute(10, "value", (object)(Sim.Atis?.RotationMinutes ?? 20));
                builder.AddAttribute(11, "onchange",
                    EventCallback.Factory.Create<ChangeEventArgs>(this, State.Session.OnAtisRotationMinutesChangedAsync));
                builder.CloseElement();
                builder.CloseElement();

                if (Sim.HostAtisCapability == AtisCapability.RotatingOrReal)
                {
                    builder.OpenElement(12, "label");
                    builder.AddAttribute(13, "class", "settings-menu-item");
                    // The trailing whitespace only keeps text-node spacing between the label text
                    // and the select.
                    builder.AddMarkupContent(14, "<span>Mode</span>\n                ");
                    builder.OpenElement(15, "select");
                    builder.AddAttribute(16, "class", "mono-input");
                    builder.AddAttribute(17, "style", "width:auto;");
                    builder.AddAttribute(18, "disabled", !State.CanControlAtis);
                    // The enum name must match an option value below exactly ("Rotating" or
                    // "Real") for the browser to preselect it. A missing ATIS state shows
                    // Rotating.
                    builder.AddAttribute(19, "value", (Sim.Atis?.Mode ?? AtisMode.Rotating).ToString());
                    builder.AddAttribute(20, "onchange",
                        EventCallback.Factory.Create<ChangeEventArgs>(this, State.Session.OnAtisModeChangedAsync));
                    builder.OpenElement(21, "option");
                    builder.AddAttribute(22, "value", "Rotating");
                    builder.AddContent(23, "Rotating (generated)");
                    builder.CloseElement();
                    // Whitespace text node between the two options, with its own sequence number.
                    builder.AddMarkupContent(24, "\n                    ");
                    builder.OpenElement(25, "option");
                    builder.AddAttribute(26, "value", "Real");
                    builder.AddContent(27, "Real weather");
                    builder.CloseElement();
                    // Closes the select and then the label opened at sequence 12.
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }
        }
    }
}
