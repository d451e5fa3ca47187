using AtcTrainer.Contracts.Enums;

namespace AtcTrainer.Web.Client.Shared.Editor;

/// <summary>
/// This class holds the fixed labels and help text for the route editor. Its tooltips join generic
/// syntax help with a per-role note.
/// </summary>
public static class RouteEditorText
{
    /// <summary>
    /// The leg-level constraint input's tooltip: the two-token/single-token/shorthand forms, plus
    /// a per-role note on what a blank field falls back to.
    /// </summary>
    public static string ConstraintTooltip(WaypointRole role, bool isAltitude)
    {
        // The altitude help adds the map's under- and over-line marks and the FL form, which the
        // speed help lacks; keep these texts in step with the constraint parser.
        var head = isAltitude
            ? "^5000 or +5000 = at or above (underlined on the map), v5000 or -5000 = at or below (overlined), =5000 or 5000 = at (both), B3000-5000 = between. FL100 also works."
            : "^210 or +210 = at or above, v250 or -250 = at or below, =250 or 250 = at, B180-220 = between.";
        // Roles without a note get only the generic line, with no trailing space.
        return RoleConstraintNote(role, isAltitude) is { } note ? $"{head} {note}" : head;
    }

    /// <summary>The route type badge's label.</summary>
    public static string RouteTypeLabel(RouteType t)
        => t switch
        {
            RouteType.Departure => "Departure (SID)",
            RouteType.Arrival => "Arrival (STAR)",
            RouteType.Approach => "Approach (to runway)",
            RouteType.Crossing => "Crossing (enroute)",
            _ => t.ToString(),
        };

    /// <summary>A user-facing name for a leg field key from the server's validation errors; known
    /// keys go through this table, anything else through
    /// <see cref="ValidationErrorFormatter.Humanize"/>.</summary>
    public static string LegFieldLabel(string field)
        => field switch
        {
            "SpeedConstraintKt" or "SpeedConstraintMaxKt" => "Speed constraint (kt)",
            "AltitudeConstraintFt" or "AltitudeConstraintMaxFt" => "Altitude constraint (ft)",
            nameof(RouteLegFormModel.WaypointId) => "Waypoint",
            nameof(RouteLegFormModel.RunwayId) => "Runway",
            nameof(RouteLegFormModel.Role) => "Role",
            _ => ValidationErrorFormatter.Humanize(field),
        };

    /// <summary>An extra clarifying note for roles whose constraint fields mean something narrower
    /// than the generic help above, or null for roles where the generic help is already the whole
    /// story.
    /// </summary>
    static string? RoleConstraintNote(WaypointRole role, bool isAltitude) => role switch
    {
        WaypointRole.Vector when isAltitude =>
            "If left blank: defaults to 2000ft. (Vector arms the ILS regardless of whether this field is set.)",
        WaypointRole.Vector =>
            "If left blank: defaults to 180kt. (Vector arms the ILS regardless of whether this field is set.)",
        WaypointRole.Faf when isAltitude =>
            "Has no effect once the ILS activates here — altitude is always driven by the 3° glideslope from this point on. Set a Vector-leg altitude instead if the aircraft needs to be lower before reaching the FAF.",
        WaypointRole.Faf =>
            "If left blank: defaults to 150kt.",
        _ => null,
    };
}
