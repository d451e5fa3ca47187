using AtcTrainer.Contracts.Enums;
using Microsoft.AspNetCore.Components;

namespace AtcTrainer.Web.Client.Shared;

/// <summary>
/// Compact required-step timeline showing what a leg list looks like against its type's required
/// progression — fires nothing on its own, just renders <see cref="RouteRequirementsReport"/> with
/// color coding: green = role present, amber = required role missing, grey = optional role not present.
/// </summary>
public partial class RouteRequirementsTimeline : ComponentBase
{
    /// <summary>
    /// The route's type (<see cref="RouteType.Inbound"/> / <see cref="RouteType.Outbound"/>) — picks
    /// which template set the analysis runs against.
    /// </summary>
    [Parameter, EditorRequired]
    public RouteType RouteType { get; set; }

    /// <summary>The route's current legs' roles, in order — the analyzer's input.</summary>
    [Parameter, EditorRequired]
    public IReadOnlyList<WaypointRole> LegRoles { get; set; } = Array.Empty<WaypointRole>();

    /// <summary>Whether the route already has a runway assigned (inbound only).</summary>
    [Parameter]
    public bool HasRunwayAssigned { get; set; }

    /// <summary>Optional FAF altitude constraint in feet, passed through to the analyzer.</summary>
    [Parameter]
    public double? FafAltitudeConstraintFt { get; set; }

    /// <summary>Optional FAF latitude, passed through to the analyzer.</summary>
    [Parameter]
    public double? FafLat { get; set; }

    /// <summary>Optional FAF longitude, passed through to the analyzer.</summary>
    [Parameter]
    public double? FafLon { get; set; }

    /// <summary>Optional runway threshold latitude, passed through to the analyzer.</summary>
    [Parameter]
    public double? RunwayThresholdLat { get; set; }

    /// <summary>Optional runway threshold longitude, passed through to the analyzer.</summary>
    [Parameter]
    public double? RunwayThresholdLon { get; set; }

    /// <summary>
    /// Each current leg's waypoint name, in leg order, parallel to <see cref="LegRoles"/> — used only to
    /// compute the "Spoken as" hint under an inbound route (see <see cref="SpokenAsIdentifier"/>), since
    /// the approach auto-check-in heading announces the <see cref="WaypointRole.Exit"/>-role leg's
    /// waypoint name, not the route's own name. Optional so existing callers compile unchanged; empty/omitted
    /// renders no hint.
    /// </summary>
    [Parameter]
    public IReadOnlyList<string> LegWaypointNames { get; set; } = Array.Empty<string>();

    /// <summary>
    /// The waypoint name the approach auto-check-in heading will actually announce for this inbound
    /// route: the first leg tagged <see cref="WaypointRole.Exit"/> with a non-empty name, falling back
    /// to the last leg otherwise. Null when <see cref="LegWaypointNames"/> is empty/mismatched.
    /// </summary>
    private string? SpokenAsIdentifier
    {
        get
        {
            // Both lists must line up index for index; a length mismatch means a name can't be
            // paired with its role, so no hint is shown rather than a wrong one.
            if (LegWaypointNames.Count == 0 || LegWaypointNames.Count != LegRoles.Count)
                return null;

            // Scans in leg order, so with two Exit legs the first one that has a name wins.
            for (int i = 0; i < LegRoles.Count; i++)
            {
                if (LegRoles[i] == WaypointRole.Exit)
                {
                    // An Exit leg with a null or empty name is skipped and the scan moves on to
                    // the next Exit leg.
                    string? name = LegWaypointNames[i];
                    if (!string.IsNullOrEmpty(name))
                        return name;
                }
            }

            // No named Exit leg was found, so the last leg's name is used. It may itself be empty,
            // and the markup's Length check then hides the hint.
            return LegWaypointNames[LegWaypointNames.Count - 1];
        }
    }

    /// <summary>
    /// Starts as an empty report so the markup can read Steps and Anomalies before the first
    /// OnParametersSet runs.
    /// </summary>
    private RouteRequirementsReport report = new(new List<(RouteTemplateStep, bool)>(), new List<string>());

    protected override void OnParametersSet()
    {
        // Re-analyzed on every parameter set, so any change to the legs or the FAF and threshold
        // values refreshes the timeline.
        report = RouteRequirementsAnalyzer.Analyze(RouteType, LegRoles, HasRunwayAssigned,
            FafAltitudeConstraintFt, FafLat, FafLon, RunwayThresholdLat, RunwayThresholdLon);
    }
}
