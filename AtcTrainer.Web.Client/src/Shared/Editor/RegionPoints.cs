/*
 * Turns the point choices in a region form into map coordinates, using the airport and waypoint
 * lists passed to the constructor and treating a null list as empty. Options builds value and
 * label pairs for one area, and Decode turns a chosen value back into an id plus, for runways, an
 * end. Resolve looks that id up to get a latitude and longitude. ResolvedPoints, PreviewPayload
 * and FitView all build on Resolve, dropping points that don't resolve, to draw a preview and
 * frame it on the map.
 */
using AtcTrainer.Contracts.Airports;
using AtcTrainer.Contracts.Enums;
using AtcTrainer.Contracts.Waypoints;

namespace AtcTrainer.Web.Client.Shared.Editor;

/// <summary>
/// Decodes region-point option strings and resolves point coordinates against the loaded
/// catalogue (region editing).
/// </summary>
public sealed class RegionPoints(
    IReadOnlyList<AirportDto>? airports,
    IReadOnlyList<WaypointDto>? waypoints)
{
    public static (Guid? Id, RunwayEnd? End) Decode(RegionPointType type, string value)
    {
        // Runway values go through RunwayOptionCodec because they carry an end as well as an id;
        // every other type must be a plain Guid string, and an unparseable one yields (null,
        // null).
        if (type == RegionPointType.Runway)
        {
            return RunwayOptionCodec.Decode(value);
        }

        return Guid.TryParse(value, out var id) ? (id, null) : (null, null);
    }

    /// <summary>
    /// Only points in the given area are offered. Runway entries encode the runway id and end with
    /// the same codec that Decode reads, and label them as ICAO plus end designator. An unknown
    /// type gives an empty list.
    /// </summary>
    public List<(string Value, string Label)> Options(Guid areaId, RegionPointType type) => type switch
    {
        RegionPointType.Waypoint => (waypoints ?? [])
            .Where(w => w.AreaId == areaId)
            .Select(w => (w.Id.ToString(), w.Name))
            .ToList(),
        RegionPointType.Airport => (airports ?? [])
            .Where(a => a.AreaId == areaId)
            .Select(a => (a.Id.ToString(), a.Icao))
            .ToList(),
        RegionPointType.Runway => (airports ?? [])
            .Where(a => a.AreaId == areaId)
            .SelectMany(a => a.Runways.SelectMany(rw =>
                RunwayOptionCodec.EndOptions(rw).Select(opt =>
                    (RunwayOptionCodec.Encode(rw.Id, opt.End), $"{a.Icao} {opt.Designator}"))))
            .ToList(),
        _ => [],
    };

    public (double Lat, double Lon)? Resolve(RegionPointType type, string id)
    {
        var (pointId, end) = Decode(type, id);
        if (pointId is null)
        {
            return null;
        }

        switch (type)
        {
            case RegionPointType.Waypoint:
            {
                var w = waypoints?.FirstOrDefault(x => x.Id == pointId);
                return w is null ? null : (w.Latitude, w.Longitude);
            }
            case RegionPointType.Airport:
            {
                var a = airports?.FirstOrDefault(x => x.Id == pointId);
                return a is null ? null : (a.Latitude, a.Longitude);
            }
            case RegionPointType.Runway:
            {
                // Runways are searched across all airports, not just the form's area.
                var rw = (airports ?? []).SelectMany(a => a.Runways).FirstOrDefault(x => x.Id == pointId);
                if (rw is null)
                {
                    return null;
                }

                // The End2 threshold is used only when End2 is asked for and both of its
                // coordinates are present; in every other case the End1 threshold is returned.
                return end == RunwayEnd.End2 && rw.End2ThresholdLat is { } lat && rw.End2ThresholdLon is { } lon
                    ? (lat, lon)
                    : (rw.End1ThresholdLat, rw.End1ThresholdLon);
            }
            default:
                return null;
        }
    }

    /// <summary>
    /// Points that fail to resolve are silently left out, so the result can be shorter than
    /// form.Points, and the remaining points keep their order.
    /// </summary>
    public List<(double Lat, double Lon)> ResolvedPoints(RegionFormModel form) =>
        form.Points.Select(p => Resolve(p.Type, p.Id)).Where(p => p is not null)
            .Select(p => p!.Value).ToList();

    public object? PreviewPayload(RegionFormModel form)
    {
        if (form.Shape == RegionShape.Circle)
        {
            var center = Resolve(form.CenterPointType, form.CenterPointId);
            // A circle needs both a resolved centre and a radius. The radius is converted from
            // metres to nautical miles, so 9260 m becomes 5.0. Both branches fill the same set of
            // properties, leaving the unused ones null or empty.
            return center is null || form.RadiusMeters is not { } r
                ? null
                : new { Shape = "Circle", form.ColorHex, form.FillOpacityPercent, form.LineWidth, LineStyle = form.LineStyle.ToString(), Lat = center.Value.Lat, Lon = center.Value.Lon, RadiusValue = r / 1852d, Points = Array.Empty<object>() };
        }

        var points = ResolvedPoints(form);
        // Any non-circle shape needs at least two resolved points before it can be previewed.
        return points.Count < 2
            ? null
            : new
            {
                Shape = form.Shape.ToString(),
                form.ColorHex,
                form.FillOpacityPercent,
                form.LineWidth,
                LineStyle = form.LineStyle.ToString(),
                Lat = (double?)null,
                Lon = (double?)null,
                RadiusValue = (double?)null,
                Points = points.Select(p => new { p.Lat, p.Lon }),
            };
    }

    public (double Lat, double Lon, double RangeNm) FitView(RegionFormModel form)
    {
        // A circle is framed on its centre alone, and other shapes on all of their resolved
        // points.
        var points = form.Shape == RegionShape.Circle
            ? (Resolve(form.CenterPointType, form.CenterPointId) is { } c ? [c] : [])
            : ResolvedPoints(form);
        if (points.Count == 0)
        {
            return PreviewView.DefaultAreaView(form.AreaId, airports, waypoints);
        }

        var (lat, lon, range) = GeoPreview.FitBounds(points);
        // For a circle, the range is at least 1.4 times the radius in nautical miles. For example,
        // 18520 m is 10 NM, so the range is raised to at least 14.
        double padded = form.Shape == RegionShape.Circle && form.RadiusMeters is { } r
            ? Math.Max(range, r / 1852d * 1.4)
            : range;
        return (lat, lon, padded);
    }
}
