using AtcTrainer.Contracts.Airports;
using AtcTrainer.Contracts.Enums;
using AtcTrainer.Contracts.Routes;
using AtcTrainer.Contracts.Waypoints;

namespace AtcTrainer.Web.Client.Shared.Editor;

/// <summary>
/// A runway end the route editor's runway choice can target. <c>Designator</c> is the end's own
/// label (e.g. "06L").
/// </summary>
public readonly record struct RunwayChoice(string AirportIcao, Guid RunwayId, RunwayEnd End, string Designator)
{
    /// <summary>The encoded &lt;select&gt; value (see <see cref="RunwayOptionCodec"/>).</summary>
    public string Value => RunwayOptionCodec.Encode(RunwayId, End);
}

/// <summary>
/// Null-safe resolution of the waypoint, airport and route catalogues scoped to one scenario
/// area — by-id lookups, the editor / preview geometry inputs, and the flat option lists the
/// route editor renders its Waypoint / Runway selects from.
/// </summary>
public sealed class RouteLookup
{
    /// <summary>
    /// Each catalogue may be null; every lookup below treats a null catalogue as empty, so it
    /// returns an empty list or null and never throws.
    /// </summary>
    IReadOnlyList<AirportDto>? airports;
    IReadOnlyList<WaypointDto>? waypoints;
    IReadOnlyList<RouteDto>? routes;

    public RouteLookup(IReadOnlyList<AirportDto>? airports, IReadOnlyList<WaypointDto>? waypoints, IReadOnlyList<RouteDto>? routes)
    {
        this.airports = airports;
        this.waypoints = waypoints;
        this.routes = routes;
    }

    /// <summary>The waypoints belonging to one area, by id.</summary>
    public List<WaypointDto> Waypoints(Guid areaId)
        => waypoints?.Where(w => w.AreaId == areaId).ToList() ?? [];

    /// <summary>The airports belonging to one area, by id.</summary>
    public List<AirportDto> Airports(Guid areaId)
        => airports?.Where(a => a.AreaId == areaId).ToList() ?? [];

    /// <summary>Every encodable runway end in one area.</summary>
    public List<RunwayChoice> Runways(Guid areaId)
        => airports?.Where(a => a.AreaId == areaId)
                    .SelectMany(a => a.Runways.SelectMany(rw =>
                        RunwayOptionCodec.EndOptions(rw).Select(opt => new RunwayChoice(a.Icao, rw.Id, opt.End, opt.Designator))))
                    .ToList() ?? [];

    /// <summary>The go-around routes in an area, excluding the route being edited, if any.</summary>
    public List<RouteDto> GoAroundRoutes(Guid areaId, Guid? editingId)
        => (routes ?? [])
           .Where(r => r.AreaId == areaId && r.RouteType == RouteType.GoAround && r.Id != editingId)
           .ToList();

    /// <summary>The runway end's threshold lat/lon from an encoded runway value, or null if it can't be resolved.</summary>
    public (double Lat, double Lon)? RunwayThreshold(string encodedRunway)
    {
        // A value that fails to decode to both a runway id and an end yields no position.
        var (runwayId, end) = RunwayOptionCodec.Decode(encodedRunway);
        if (runwayId is null || end is null)
        {
            return null;
        }

        // The search spans every airport, not just one area, so a runway id resolves whatever area
        // it belongs to.
        var rw = (airports ?? Array.Empty<AirportDto>())
            .SelectMany(a => a.Runways)
            .FirstOrDefault(r => r.Id == runwayId);
        if (rw is null)
        {
            return null;
        }

        // Any end other than RunwayEnd1 reads the End2 threshold, and that threshold is nullable,
        // unlike End1's.
        if (end != RunwayEnd.End1)
        {
            // The other end's threshold may be absent, in which case there's no position.
            return (rw.End2ThresholdLat, rw.End2ThresholdLon) is ({ } lat, { } lon) ? (lat, lon) : null;
        }
        // The End1 threshold is always present, so a matched runway with End1 always yields a
        // position.
        return (rw.End1ThresholdLat, rw.End1ThresholdLon);
    }

    /// <summary>An area leg's display name: its waypoint's name, or a runway leg's runway designator.</summary>
    public string? LegWaypointName(Guid areaId, RouteLegFormModel leg)
    {
        if (leg.Role == WaypointRole.Runway)
        {
            // The end is not checked for null here; with an undecodable end no choice matches, and
            // the default struct's Designator comes back null.
            var (runwayId, end) = RunwayOptionCodec.Decode(leg.RunwayId);
            return runwayId is { } rid
                ? Runways(areaId).FirstOrDefault(r => r.RunwayId == rid && r.End == end).Designator
                : null;
        }

        // A blank or non-Guid waypoint id gives null instead of throwing. The lookup is not
        // limited to areaId.
        return Guid.TryParse(leg.WaypointId, out var waypointId)
            ? waypoints?.FirstOrDefault(w => w.Id == waypointId)?.Name
            : null;
    }

    /// <summary>The route's FAF leg, or null if the route has none.</summary>
    public static RouteLegFormModel? FafLeg(RouteFormModel form)
        => form.Legs.FirstOrDefault(l => l.Role == WaypointRole.Faf);

    /// <summary>The FAF leg's altitude constraint value (feet), or null if absent or an At constraint.</summary>
    public static double? FafGlideCheckAltitudeFt(RouteFormModel form)
        => FafLeg(form)?.Altitude is { Kind: not LevelConstraintKind.At } c ? c.Value : null;

    /// <summary>
    /// The FAF leg's waypoint latitude is read from WaypointId even if that leg is a runway leg, so
    /// such a leg yields null here.
    /// </summary>
    public double? FafLegLat(RouteFormModel form)
    {
        var leg = FafLeg(form);
        return leg is not null && Guid.TryParse(leg.WaypointId, out var wid)
            ? waypoints?.FirstOrDefault(w => w.Id == wid)?.Latitude
            : null;
    }

    public double? FafLegLon(RouteFormModel form)
    {
        var leg = FafLeg(form);
        return leg is not null && Guid.TryParse(leg.WaypointId, out var wid)
            ? waypoints?.FirstOrDefault(w => w.Id == wid)?.Longitude
            : null;
    }

    /// <summary>One area leg's resolved position — its waypoint's, or its runway's threshold for a
    /// runway leg — or null if unresolvable.</summary>
    public (double Lat, double Lon)? ResolveLeg(RouteLegFormModel leg)
    {
        if (leg.Role == WaypointRole.Runway)
        {
            return RunwayThreshold(leg.RunwayId);
        }

        return Guid.TryParse(leg.WaypointId, out var wid)
            && waypoints?.FirstOrDefault(w => w.Id == wid) is { } w
                ? (w.Latitude, w.Longitude)
                : null;
    }

    /// <summary>The route's resolved leg positions, in order, dropping any unresolvable leg.</summary>
    public List<(double Lat, double Lon)> ResolvedLegPoints(RouteFormModel form)
        => form.Legs.Select(ResolveLeg).Where(p => p.HasValue).Select(p => p!.Value).ToList();

    /// <summary>The anonymous shape the preview map takes for the editor's path line and waypoints:
    /// the resolved (lat, lon) legs, each with its waypoint name and constraints (see
    /// <see cref="LibraryPreviewMap.ToJs"/>); null when fewer than two legs resolve.</summary>
    public object PreviewPayload(RouteFormModel form, out int resolvedCount)
    {
        // Position and name come from the same leg, so a dropped leg cannot shift later names onto
        // the wrong points.
        var resolved = form.Legs
            .Select(leg => (leg, pos: ResolveLeg(leg)))
            .Where(t => t.pos is not null)
            .Select(t => (Lat: t.pos!.Value.Lat, Lon: t.pos!.Value.Lon, Name: LegWaypointName(form.AreaId, t.leg), t.leg.Altitude, t.leg.Speed))
            .ToList();
        // The count is still reported when the payload is null, so the caller can tell "no legs
        // resolved" apart from "only one leg resolved".
        resolvedCount = resolved.Count;
        // A path line needs at least two points. For example, with three legs and one unresolved
        // waypoint, the count is 2 and a payload is returned; with only one leg resolved, the
        // payload is null.
        return resolved.Count < 2
            ? null!
            : resolved.Select(p => new
            {
                lat = p.Lat,
                lon = p.Lon,
                name = p.Name,
                altitude = LibraryPreviewMap.ToJs(p.Altitude),
                speed = LibraryPreviewMap.ToJs(p.Speed),
            }).ToList();
    }

    /// <summary>The view the editor's preview should open on: fit the route's resolved legs, or —
    /// before any leg resolves — the area's default view (see
    /// <see cref="PreviewView.DefaultAreaView"/>).</summary>
    public (double Lat, double Lon, double RangeNm) FitView(RouteFormModel form)
    {
        // Fitting uses only the legs that resolve. A single resolved point still goes to FitBounds
        // instead of the area default.
        var points = ResolvedLegPoints(form);
        return points.Count > 0
            ? GeoPreview.FitBounds(points)
            : PreviewView.DefaultAreaView(form.AreaId, airports, waypoints);
    }
}
