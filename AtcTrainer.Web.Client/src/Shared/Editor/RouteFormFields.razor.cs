/*
 * Renders the shared route form by building the render tree by hand: one row of route metadata
 * selects and inputs, a requirements timeline, then one row per leg and a trailing "Add leg"
 * button. Every input writes straight into the Form model, and the runway, airport, waypoint and
 * missed-approach option lists come from Lookup, filtered by the currently selected Form.AreaId.
 * As a result, changing the area changes those lists on the next render. Leg edits mutate the
 * captured RouteLegFormModel and then raise OnPreviewChanged. Inserting and deleting legs is left
 * to the parent through OnAddLeg and OnRemoveLeg, which receive a zero-based index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using AtcTrainer.Contracts.Enums;
using AtcTrainer.Contracts.Routes;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace AtcTrainer.Web.Client.Shared.Editor;

/// <summary>The shared metadata + legs block of the inline brief / approach / departure-routes editors.</summary>
public class RouteFormFields : ComponentBase
{
    /// <summary>
    /// Bound inputs assign straight into this instance, so the parent that passed it in sees each
    /// edit through the same object rather than through a per-field callback.
    /// </summary>
    [Parameter, EditorRequired] public RouteFormModel Form { get; set; } = new();
    /// <summary>
    /// When null, the area select renders with no options at all, because the loop falls back to an
    /// empty array.
    /// </summary>
    [Parameter] public IReadOnlyList<Contracts.Areas.AreaDto>? Areas { get; set; }
    /// <summary>
    /// Must be supplied: BuildRenderTree dereferences it unconditionally for option lists, leg
    /// waypoint names and the timeline's FAF and runway values.
    /// </summary>
    [Parameter, EditorRequired] public RouteLookup Lookup { get; set; } = null!;
    /// <summary>
    /// Passed with the area to Lookup.GoAroundRoutes when the missed-approach choices are listed;
    /// it is not used anywhere else here.
    /// </summary>
    [Parameter] public Guid? EditingId { get; set; }
    /// <summary>
    /// Keyed by zero-based leg index. A row whose index has an entry gets all its messages joined
    /// by spaces into one alert below it.
    /// </summary>
    [Parameter] public Dictionary<int, List<string>>? LegRowErrors { get; set; }
    /// <summary>
    /// Raised after a leg's role, runway or waypoint changes and after either constraint field
    /// changes; route-level selects only write to Form.
    /// </summary>
    [Parameter] public EventCallback OnPreviewChanged { get; set; }

    /// <summary>
    /// Receives the index the new leg should take: the row's own index for "add above", index + 1
    /// for "add below", and Legs.Count for the trailing button. With 3 legs, "add below" on leg 1
    /// passes 2, and "Add leg" passes 3.
    /// </summary>
    [Parameter] public EventCallback<int> OnAddLeg { get; set; }
    /// <summary>Removes the leg at this zero-based index.</summary>
    [Parameter] public EventCallback<int> OnRemoveLeg { get; set; }

    /// <summary>
    /// Sequence numbers are fixed literals tied to source position, so a frame repeated in the leg
    /// loop reuses the same numbers on every iteration. AddSelect consumes seven numbers from the
    /// one it is given, which is why, for example, the area select starts at 6 and its options
    /// start at 13.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "field-row");

        builder.OpenComponent<FormField>(2);
        builder.AddComponentParameter(3, "Label", "Area");
        builder.AddComponentParameter(4, "Required", true);
        // FormField hands its context to the child content, and AddSelect spreads
        // context.Attributes onto the inner InputSelect.
        builder.AddAttribute(5, "ChildContent", (RenderFragment<FormFieldContext>)(context => field =>
            AddSelect(field, 6, context, Form.AreaId,
                EventCallback.Factory.Create<Guid>(this, value => Form.AreaId = value),
                () => Form.AreaId,
                options =>
                {
                    foreach (var area in Areas ?? Array.Empty<Contracts.Areas.AreaDto>())
                    {
                        options.OpenElement(13, "option");
                        // The option value is the area's Guid, which InputSelect<Guid> converts
                        // back when writing Form.AreaId.
                        options.AddAttribute(14, "value", area.Id);
                        options.AddContent(15, area.Name);
                        options.CloseElement();
                    }
                })));
        builder.CloseComponent();
        builder.AddMarkupContent(16, "\n    ");

        builder.OpenComponent<FormField>(17);
        builder.AddComponentParameter(18, "Label", "Name");
        builder.AddComponentParameter(19, "Required", true);
        builder.AddAttribute(20, "ChildContent", (RenderFragment<FormFieldContext>)(context => field =>
        {
            field.OpenComponent<TrimmedInputText>(21);
            field.AddComponentParameter(22, "placeholder", "ARTIP1A");
            field.AddComponentParameter(23, "class", "input is-code");
            field.AddMultipleAttributes(24, context.Attributes);
            field.AddComponentParameter(25, "Value", Form.Name);
            field.AddComponentParameter(26, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Form.Name = value));
            field.AddComponentParameter(27, "ValueExpression", (Expression<Func<string>>)(() => Form.Name));
            field.CloseComponent();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(28, "\n    ");

        builder.OpenComponent<FormField>(29);
        builder.AddComponentParameter(30, "Label", "Type");
        builder.AddAttribute(31, "ChildContent", (RenderFragment<FormFieldContext>)(context => field =>
            AddSelect(field, 32, context, Form.RouteType,
                EventCallback.Factory.Create<RouteType>(this, value => Form.RouteType = value),
                () => Form.RouteType,
                options =>
                {
                    // Lists every RouteType member, using RouteEditorText for the visible label
                    // while the enum value itself is what gets bound.
                    foreach (var type in Enum.GetValues<RouteType>())
                    {
                        options.OpenElement(39, "option");
                        options.AddAttribute(40, "value", type);
                        options.AddContent(41, RouteEditorText.RouteTypeLabel(type));
                        options.CloseElement();
                    }
                })));
        builder.CloseComponent();
        builder.AddMarkupContent(42, "\n    ");

        builder.OpenComponent<FormField>(43);
        builder.AddComponentParameter(44, "Label", "Runway");
        builder.AddComponentParameter(45, "Hint", "Optional.");
        builder.AddAttribute(46, "ChildContent", (RenderFragment<FormFieldContext>)(context => field =>
            AddSelect(field, 47, context, Form.RunwayId,
                EventCallback.Factory.Create<string>(this, value => Form.RunwayId = value),
                () => Form.RunwayId,
                options =>
                {
                    // The empty-valued option lets the optional runway be cleared;
                    // HasRunwayAssigned below treats null and empty alike.
                    options.AddMarkupContent(54, "<option value>— none —</option>");
                    // Re-queried on each render, so after an area change the list shows only that
                    // area's runways, while an already chosen RunwayId is left as it was.
                    foreach (var runway in Lookup.Runways(Form.AreaId))
                    {
                        options.OpenElement(55, "option");
                        // runway.Value is what gets stored in RunwayId; the ICAO and designator
                        // are display only.
                        options.AddAttribute(56, "value", runway.Value);
                        options.AddContent(57, runway.AirportIcao);
                        options.AddContent(58, " ");
                        options.AddContent(59, runway.Designator);
                        options.CloseElement();
                    }
                })));
        builder.CloseComponent();
        builder.AddMarkupContent(60, "\n    ");

        builder.OpenComponent<FormField>(61);
        builder.AddComponentParameter(62, "Label", "Airport");
        builder.AddComponentParameter(63, "Hint", "Optional.");
        builder.AddAttribute(64, "ChildContent", (RenderFragment<FormFieldContext>)(context => field =>
            AddSelect(field, 65, context, Form.AirportId,
                EventCallback.Factory.Create<string>(this, value => Form.AirportId = value),
                () => Form.AirportId,
                options =>
                {
                    options.AddMarkupContent(72, "<option value>— none —</option>");
                    foreach (var airport in Lookup.Airports(Form.AreaId))
                    {
                        options.OpenElement(73, "option");
                        options.AddAttribute(74, "value", airport.Id);
                        options.AddContent(75, airport.Icao);
                        options.AddMarkupContent(76, " — ");
                        options.AddContent(77, airport.Name);
                        options.CloseElement();
                    }
                })));
        builder.CloseComponent();

        // Shown only for approaches. Switching the type away hides the field, but this code does
        // not reset Form.GoAroundRouteId.
        if (Form.RouteType == RouteType.Approach)
        {
            builder.OpenComponent<FormField>(78);
            builder.AddComponentParameter(79, "Label", "Missed approach procedure");
            builder.AddComponentParameter(80, "Hint", "Optional. If the controller goes around on this approach, the aircraft flies this procedure's own track instead of climbing straight ahead.");
            builder.AddAttribute(81, "ChildContent", (RenderFragment<FormFieldContext>)(context => field =>
                AddSelect(field, 82, context, Form.GoAroundRouteId,
                    EventCallback.Factory.Create<string>(this, value => Form.GoAroundRouteId = value),
                    () => Form.GoAroundRouteId,
                    options =>
                    {
                        options.AddMarkupContent(89, "<option value>— none —</option>");
                        foreach (var goAroundRoute in Lookup.GoAroundRoutes(Form.AreaId, EditingId))
                        {
                            options.OpenElement(90, "option");
                            options.AddAttribute(91, "value", goAroundRoute.Id);
                            options.AddContent(92, goAroundRoute.Name);
                            options.CloseElement();
                        }
                    })));
            builder.CloseComponent();
        }

        // Closes the field-row div opened at the top, so the timeline and legs sit outside the
        // metadata row.
        builder.CloseElement();
        builder.AddMarkupContent(93, "\n\n");

        builder.OpenComponent<RouteRequirementsTimeline>(94);
        builder.AddComponentParameter(95, "RouteType", Form.RouteType);
        // The roles and waypoint names are rebuilt as new lists on every render, in leg order, so
        // index n of each list describes leg n.
        builder.AddComponentParameter(96, "LegRoles", (IReadOnlyList<WaypointRole>)Form.Legs.Select(l => l.Role).ToList());
        builder.AddComponentParameter(97, "LegWaypointNames", (IReadOnlyList<string>)Form.Legs.Select(l => Lookup.LegWaypointName(Form.AreaId, l)).ToList());
        // Based on the route-level runway, not on any Runway-role leg.
        builder.AddComponentParameter(98, "HasRunwayAssigned", !string.IsNullOrEmpty(Form.RunwayId));
        // A static call that takes the whole form, unlike the instance FAF lookups that follow.
        builder.AddComponentParameter(99, "FafAltitudeConstraintFt", RouteLookup.FafGlideCheckAltitudeFt(Form));
        builder.AddComponentParameter(100, "FafLat", Lookup.FafLegLat(Form));
        builder.AddComponentParameter(101, "FafLon", Lookup.FafLegLon(Form));
        // The threshold is looked up once per coordinate; the null-conditional passes null for
        // both when the lookup yields null.
        builder.AddComponentParameter(102, "RunwayThresholdLat", Lookup.RunwayThreshold(Form.RunwayId)?.Item1);
        builder.AddComponentParameter(103, "RunwayThresholdLon", Lookup.RunwayThreshold(Form.RunwayId)?.Item2);
        builder.CloseComponent();
        builder.AddMarkupContent(104, "\n\n");
        builder.AddMarkupContent(105, "<div class=\"panel-title runways-title\">Legs (in order)</div>");

        for (var i = 0; i < Form.Legs.Count; i++)
        {
            // The copy is needed because a for-loop variable is shared across iterations. Without
            // it, every row's callbacks would see the final value. With 2 legs, delete would then
            // pass 2 for every row.
            var idx = i;
            // Captured by the handlers below, so edits land on this leg object even if the list is
            // reordered before they fire.
            var leg = Form.Legs[idx];

            builder.OpenElement(106, "div");
            builder.AddAttribute(107, "class", "runway-row field-row");

            builder.OpenComponent<FormField>(108);
            builder.AddComponentParameter(109, "Label", "Role");
            builder.AddAttribute(110, "ChildContent", (RenderFragment<FormFieldContext>)(context => field =>
                AddSelect(field, 111, context, leg.Role,
                    EventCallback.Factory.Create<WaypointRole>(this, async value =>
                    {
                        // A role change can switch this row between the runway and waypoint
                        // selects on the next render. The id the other select used is not cleared.
                        leg.Role = value;
                        await PreviewChangedAsync();
                    }),
                    () => leg.Role,
                    options =>
                    {
                        foreach (var role in Enum.GetValues<WaypointRole>())
                        {
                            options.OpenElement(118, "option");
                            options.AddAttribute(119, "value", role);
                            options.AddContent(120, role);
                            options.CloseElement();
                        }
                    })));
            builder.CloseComponent();

            // Runway-role legs pick from the area's runways and store leg.RunwayId; every other
            // role picks a waypoint into leg.WaypointId.
            if (leg.Role == WaypointRole.Runway)
            {
                builder.OpenComponent<FormField>(121);
                builder.AddComponentParameter(122, "Label", "Runway");
                builder.AddAttribute(123, "ChildContent", (RenderFragment<FormFieldContext>)(context => field =>
                    AddSelect(field, 124, context, leg.RunwayId,
                        EventCallback.Factory.Create<string>(this, async value =>
                        {
                            leg.RunwayId = value;
                            await PreviewChangedAsync();
                        }),
                        () => leg.RunwayId,
                        options =>
                        {
                            // Unlike the optional route-level selects, the empty option here reads
                            // "select", since a leg needs a target.
                            options.AddMarkupContent(131, "<option value>— select —</option>");
                            foreach (var runway in Lookup.Runways(Form.AreaId))
                            {
                                options.OpenElement(132, "option");
                                options.AddAttribute(133, "value", runway.Value);
                                options.AddContent(134, runway.AirportIcao);
                                options.AddContent(135, " ");
                                options.AddContent(136, runway.Designator);
                                options.CloseElement();
                            }
                        })));
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<FormField>(137);
                builder.AddComponentParameter(138, "Label", "Waypoint");
                builder.AddAttribute(139, "ChildContent", (RenderFragment<FormFieldContext>)(context => field =>
                    AddSelect(field, 140, context, leg.WaypointId,
                        EventCallback.Factory.Create<string>(this, async value =>
                        {
                            leg.WaypointId = value;
                            await PreviewChangedAsync();
                        }),
                        () => leg.WaypointId,
                        options =>
                        {
                            options.AddMarkupContent(147, "<option value>— select —</option>");
                            foreach (var waypoint in Lookup.Waypoints(Form.AreaId))
                            {
                                options.OpenElement(148, "option");
                                options.AddAttribute(149, "value", waypoint.Id);
                                options.AddContent(150, waypoint.Name);
                                options.CloseElement();
                            }
                        })));
                builder.CloseComponent();
            }

            builder.OpenComponent<FormField>(151);
            builder.AddComponentParameter(152, "Label", "Altitude constraint");
            builder.AddComponentParameter(153, "Unit", "ft");
            // The boolean picks the altitude wording; the speed field below passes false for the
            // same role.
            builder.AddComponentParameter(154, "Hint", RouteEditorText.ConstraintTooltip(leg.Role, true));
            builder.AddComponentParameter(155, "Error", leg.AltitudeError);
            builder.AddAttribute(156, "ChildContent", (RenderFragment<FormFieldContext>)(context => field =>
            {
                field.OpenComponent<InputText>(157);
                field.AddComponentParameter(158, "placeholder", "none, e.g. ^5000");
                field.AddComponentParameter(159, "class", "input is-code");
                field.AddMultipleAttributes(160, context.Attributes);
                field.AddComponentParameter(161, "Value", leg.AltitudeText);
                field.AddComponentParameter(162, "ValueChanged", EventCallback.Factory.Create<string>(this, async value =>
                {
                    // The typed text is stored first. ConstraintChangedAsync then reads
                    // leg.Altitude and may overwrite this text with the constraint's ToText()
                    // form.
                    leg.AltitudeText = value;
                    await ConstraintChangedAsync(leg, true);
                }));
                field.AddComponentParameter(163, "ValueExpression", (Expression<Func<string>>)(() => leg.AltitudeText));
                field.CloseComponent();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(164, "\n        ");

            builder.OpenComponent<FormField>(165);
            builder.AddComponentParameter(166, "Label", "Speed constraint");
            builder.AddComponentParameter(167, "Unit", "kt");
            builder.AddComponentParameter(168, "Hint", RouteEditorText.ConstraintTooltip(leg.Role, false));
            // Shows leg.SpeedError as it stands on the leg; this component never sets it.
            builder.AddComponentParameter(169, "Error", leg.SpeedError);
            builder.AddAttribute(170, "ChildContent", (RenderFragment<FormFieldContext>)(context => field =>
            {
                field.OpenComponent<InputText>(171);
                field.AddComponentParameter(172, "placeholder", "none, e.g. v250");
                field.AddComponentParameter(173, "class", "input is-code");
                field.AddMultipleAttributes(174, context.Attributes);
                field.AddComponentParameter(175, "Value", leg.SpeedText);
                field.AddComponentParameter(176, "ValueChanged", EventCallback.Factory.Create<string>(this, async value =>
                {
                    leg.SpeedText = value;
                    await ConstraintChangedAsync(leg, false);
                }));
                field.AddComponentParameter(177, "ValueExpression", (Expression<Func<string>>)(() => leg.SpeedText));
                field.CloseComponent();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(178, "\n        ");

            // Each callback closes over idx rather than i, so it targets its own row.
            builder.OpenComponent<RowActionButtons>(179);
            builder.AddComponentParameter(180, "ItemLabel", "leg");
            builder.AddComponentParameter(181, "OnAddAbove", EventCallback.Factory.Create(this, () => OnAddLeg.InvokeAsync(idx)));
            builder.AddComponentParameter(182, "OnAddBelow", EventCallback.Factory.Create(this, () => OnAddLeg.InvokeAsync(idx + 1)));
            builder.AddComponentParameter(183, "OnDelete", EventCallback.Factory.Create(this, () => OnRemoveLeg.InvokeAsync(idx)));
            builder.CloseComponent();

            // A null dictionary or a missing key simply renders no alert for the row.
            if (LegRowErrors != null && LegRowErrors.TryGetValue(idx, out var errors))
            {
                builder.OpenElement(184, "div");
                builder.AddAttribute(185, "class", "alert alert-error row-error");
                builder.AddAttribute(186, "role", "alert");
                builder.AddContent(187, string.Join(" ", errors));
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.OpenElement(188, "button");
        builder.AddAttribute(189, "type", "button");
        builder.AddAttribute(190, "class", "btn btn-sm");
        // Always appends, because passing Legs.Count as the index puts the new leg after the last
        // one.
        builder.AddAttribute(191, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnAddLeg.InvokeAsync(Form.Legs.Count)));
        builder.AddContent(192, "Add leg");
        builder.CloseElement();
    }

    /// <summary>
    /// Wraps InputSelect&lt;TValue&gt; and uses sequence through sequence + 6, so callers must
    /// leave those numbers free. ValueExpression has to be supplied, because Blazor input
    /// components require it and throw without it.
    /// </summary>
    private static void AddSelect<TValue>(RenderTreeBuilder builder, int sequence, FormFieldContext context,
        TValue value, EventCallback<TValue> valueChanged, Expression<Func<TValue>> valueExpression, RenderFragment options)
    {
        builder.OpenComponent<InputSelect<TValue>>(sequence);
        builder.AddAttribute(sequence + 1, "class", "input");
        builder.AddMultipleAttributes(sequence + 2, context.Attributes);
        builder.AddComponentParameter(sequence + 3, "Value", value);
        builder.AddComponentParameter(sequence + 4, "ValueChanged", valueChanged);
        builder.AddComponentParameter(sequence + 5, "ValueExpression", valueExpression);
        builder.AddComponentParameter(sequence + 6, "ChildContent", options);
        builder.CloseComponent();
    }

    /// <summary>
    /// Used by the leg handlers to notify the parent after a role, runway or waypoint write.
    /// </summary>
    private Task PreviewChangedAsync() => OnPreviewChanged.InvokeAsync();

    /// <summary>Runs when a level-restriction field changes - keeps the canonical grammar text in sync
    /// with the structured value before recomputing the preview.</summary>
    private async Task ConstraintChangedAsync(RouteLegFormModel leg, bool isAltitude)
    {
        // The boolean picks the matching constraint, so one method serves both fields.
        var constraint = isAltitude ? leg.Altitude : leg.Speed;
        // When the constraint is null, the text is kept exactly as typed; otherwise it is replaced
        // by c.ToText().
        if (constraint is { } c)
        {
            if (isAltitude) leg.AltitudeText = c.ToText();
            else leg.SpeedText = c.ToText();
        }
        // The preview is raised whether or not the text was rewritten.
        await OnPreviewChanged.InvokeAsync();
    }
}
