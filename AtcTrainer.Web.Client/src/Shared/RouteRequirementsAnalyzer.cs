/*
 * Checks a route's ordered leg role tags against a per-type template and collects plain-language
 * warnings for the route editor. TemplateFor supplies the ordered steps. Analyze marks each step
 * present if its role occurs anywhere among the legs; it does not check position. Analyze then
 * adds anomalies for a missing leading Entry, FAF ordering, a missing runway, an unreachable FAF
 * altitude and approach legs on an Arrival. Everything is static and stateless, so each call
 * depends only on its arguments.
 */
using AtcTrainer.Contracts.Enums;

namespace AtcTrainer.Web.Client.Shared;

/// <summary>
/// One step of the documented waypoint-role sequence template for a route type. Together with
/// <see cref="RouteRequirementsAnalyzer"/> this backs the route editor's onboarding guidance and roster preview.
/// Pure functions only (no Blazor dependency), so any component can call them directly.
/// </summary>
public record RouteTemplateStep(WaypointRole? Role, string Label, bool Required, string Tooltip);

/// <summary>
/// Steps keep template order, each paired with its presence flag. Anomalies is empty when nothing
/// is wrong.
/// </summary>
public record RouteRequirementsReport(List<(RouteTemplateStep Step, bool Present)> Steps, List<string> Anomalies);

public static class RouteRequirementsAnalyzer
{
    /// <summary>
    /// Feet of descent per nautical mile on a 3° path: 6076 ft/NM × tan 3° ≈ 318.
    /// </summary>
    private const double GlideslopeFtPerNm = 318.0;

    /// <summary>
    /// Returns the ordered template a well-formed route of this type should follow.
    /// </summary>
    public static IReadOnlyList<RouteTemplateStep> TemplateFor(RouteType routeType) => routeType switch
    {
        RouteType.Departure =>
        [
            new(WaypointRole.Runway, "Runway", true,
                "The route's first leg is literally where the aircraft spawns, regardless of its role tag — tagging it Runway is the authoring convention that keeps this readable."),
            OptionalFillerStep,
            new(WaypointRole.Exit, "Exit", false,
                "Marks the route's destination for bookkeeping. If omitted, the last leg is used automatically — not an error."),
        ],
        RouteType.Arrival =>
        [
            new(WaypointRole.Entry, "Entry", true,
                "Must be the route's first leg — otherwise this aircraft spawns under Center instead of Approach, since capture-based handoff can't fire for a waypoint the aircraft never flies to."),
            OptionalFillerStep,
            new(WaypointRole.RadarVectors, "Radar Vectors (optional)", false,
                "An explicit open segment — on capture, the aircraft holds its current heading and altitude and waits for ATC. Not required: a STAR that simply runs out of legs is held exactly the same way."),
        ],
        RouteType.Approach =>
        [
            new(WaypointRole.Entry, "Entry (if spawn-eligible)", false,
                "Tag the first leg Entry only if this approach should be spawnable directly on its own (configuration 1) — omit it if this approach is only ever reached by linking from an Arrival route (configurations 2/3)."),
            new(WaypointRole.Iaf, "IAF", true,
                "The Approach→Tower handoff's own fallback trigger, and the join point when this approach is reached via a linked Arrival or a controller's clearance. Sets no altitude/speed of its own unless you give this leg its own constraint (below)."),
            OptionalFillerStep,
            new(WaypointRole.Vector, "Vector", true,
                "Arms the ILS. Must come before FAF in the leg sequence, or the ILS will never activate. Defaults to 2000ft/180kt if this leg has no altitude/speed constraint of its own."),
            new(WaypointRole.Faf, "FAF", true,
                "Activates the ILS — but only if a Vector leg armed it first, and only if this route has a Runway assigned. Any altitude constraint here has no effect once the ILS takes over (the 3° glideslope drives altitude from this point on) — only a speed constraint applies, defaulting to 150kt if unset."),
            new(WaypointRole.Runway, "Runway", false,
                "Marks the final-approach endpoint. If omitted, the last leg is used automatically — the ILS course itself always comes from the route's own Runway field, not this leg's role tag."),
        ],
        RouteType.Crossing =>
        [
            new(WaypointRole.Entry, "Entry", true,
                "Must be the route's first leg — otherwise this aircraft spawns under Center instead of Approach, since capture-based handoff can't fire for a waypoint the aircraft never flies to."),
            OptionalFillerStep,
            new(WaypointRole.Exit, "Exit", false,
                "Marks the route's destination for bookkeeping. If omitted, the last leg is used automatically — not an error."),
        ],
        _ => [],
    };

    /// <param name="fafAltitudeConstraintFt">
    /// The FAF leg's own altitude constraint, if any. Together with the FAF and runway-threshold coordinates it
    /// enables the check that the constraint is reachable on a 3° glideslope; if any of these is missing, that
    /// check is skipped.
    /// </param>
    public static RouteRequirementsReport Analyze(
        RouteType routeType,
        IReadOnlyList<WaypointRole> legRoles,
        bool hasRunwayAssigned,
        double? fafAltitudeConstraintFt = null,
        double? fafLat = null,
        double? fafLon = null,
        double? runwayThresholdLat = null,
        double? runwayThresholdLon = null)
    {
        // Presence is a plain Contains, so a step counts as present even if its leg is out of
        // order. The role-less filler step is always present. An unlisted route type gets an empty
        // template, so Steps is empty.
        var steps = TemplateFor(routeType)
            .Select(step => (step, present: step.Role is null || legRoles.Contains(step.Role.Value)))
            .ToList();

        // Anomalies are independent checks, so one route can collect several.
        var anomalies = new List<string>();
        if (routeType is RouteType.Arrival or RouteType.Crossing)
        {
            // An empty leg list also triggers this warning. Approach routes are exempt here
            // because their Entry step is optional.
            if (legRoles.Count == 0 || legRoles[0] != WaypointRole.Entry)
            {
                anomalies.Add("First leg isn't tagged Entry — this aircraft will spawn under Center instead of Approach.");
            }
        }

        // Only the first FAF is considered; later duplicates are ignored.
        var fafIndex = IndexOfRole(legRoles, WaypointRole.Faf);
        if (fafIndex >= 0)
        {
            // Compares first occurrences: for roles [Iaf, Faf, Vector], vectorIndex 2 > fafIndex
            // 1, so it warns, while [Vector, Faf, Vector] passes because the first Vector is at 0.
            var vectorIndex = IndexOfRole(legRoles, WaypointRole.Vector);
            if (vectorIndex < 0 || vectorIndex > fafIndex)
            { // missing, or tagged after FAF — either way the ILS can't arm
                anomalies.Add("FAF is present with no Vector leg before it — the ILS will never arm, so it will never activate either.");
            }

            // The runway check runs only when a FAF exists.
            if (!hasRunwayAssigned)
            {
                anomalies.Add("FAF is present but this route has no Runway assigned — this will throw a runtime error (NoRouteAssignedException) the moment an aircraft reaches the FAF.");
            }

            // All five values are required; if any one is null, the glideslope check is silently
            // skipped.
            if (fafAltitudeConstraintFt.HasValue && fafLat.HasValue && fafLon.HasValue && runwayThresholdLat.HasValue && runwayThresholdLon.HasValue)
            {
                var distanceNm = DistanceNm(fafLat.Value, fafLon.Value, runwayThresholdLat.Value, runwayThresholdLon.Value);
                // Worked example: a FAF 5.0 NM from the threshold gives 5.0 × 318 = 1590 ft, so a
                // 2000 ft constraint triggers the warning suggesting 1590ft or below.
                var maxReachableFt = distanceNm * GlideslopeFtPerNm;
                if (fafAltitudeConstraintFt.Value > maxReachableFt)
                {
                    anomalies.Add($"FAF altitude constraint ({fafAltitudeConstraintFt.Value:0}ft) is above the maximum reachable on a 3° glideslope from here (≈{maxReachableFt:0}ft at {distanceNm:0.0}NM from the runway) — the aircraft will cross the FAF above the beam and the ILS will fail by design. Lower the constraint to {maxReachableFt:0}ft or below.");
                }
            }
        }

        // This check sits outside the FAF block, so an Arrival with a FAF can also receive the FAF
        // warnings above.
        if (routeType == RouteType.Arrival && legRoles.Any(r => r is WaypointRole.Iaf or WaypointRole.Vector or WaypointRole.Faf))
        {
            anomalies.Add("This Arrival route has an IAF/Vector/FAF leg, but Arrival routes no longer fly the approach themselves — did you mean to type this route Approach instead? (An Arrival ends at a STAR/common point; the runway-bound legs belong on a linked or standalone Approach route.)");
        }

        return new RouteRequirementsReport(steps, anomalies);
    }

    /// <summary>Great-circle distance in nautical miles (Haversine formula).</summary>
    private static double DistanceNm(double lat1, double lon1, double lat2, double lon2)
    {
        // Mean Earth radius expressed in nautical miles.
        const double earthRadiusNm = 3440.065;
        var lat1Rad = lat1 * Math.PI / 180.0;
        var lon1Rad = lon1 * Math.PI / 180.0;
        var lat2Rad = lat2 * Math.PI / 180.0;
        var lon2Rad = lon2 * Math.PI / 180.0;

        var dLatRad = lat2Rad - lat1Rad;
        var dLonRad = lon2Rad - lon1Rad;
        // a is the haversine of the central angle between the points. For two points 1° of
        // latitude apart on one meridian, c becomes π/180, giving about 60.04 NM.
        var a = Math.Pow(Math.Sin(dLatRad / 2.0), 2) + (Math.Cos(lat1Rad) * Math.Cos(lat2Rad) * Math.Pow(Math.Sin(dLonRad / 2.0), 2));
        var c = 2.0 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1.0 - a));

        return earthRadiusNm * c;
    }

    /// <summary>
    /// Linear scan returning the first matching index, or -1 when the role is absent; Analyze
    /// relies on -1 for "missing".
    /// </summary>
    private static int IndexOfRole(IReadOnlyList<WaypointRole> roles, WaypointRole role)
    {
        for (var i = 0; i < roles.Count; i++)
        {
            if (roles[i] == role)
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// A null role makes Analyze treat this step as always present. The same instance is reused in
    /// every template that has a filler slot.
    /// </summary>
    private static readonly RouteTemplateStep OptionalFillerStep = new(
        null, "…", false,
        "Any number of intermediate legs (typically Enroute-role, referencing Nav or Virtual waypoints) between the fixed anchors above.");
}
