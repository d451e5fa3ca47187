namespace AtcTrainer.Web.Client.Shared;

// Shared geometry for the coordinate preview maps (Area editor, Waypoints
// editor): the center and padded span an equirectangular preview map fits
// the given points to. Treats a degree of longitude as cos(lat) times a
// degree of latitude, enough accuracy at sector scale.
public static class GeoPreview
{
    public static (double CenterLat, double CenterLon, double SpanLat) FitBounds(
        IReadOnlyList<(double Lat, double Lon)> points)
    {
        if (points.Count == 0)
        {
            // No points gives a 20 degree span around 0,0, so an empty editor still shows a usable
            // map.
            return (0, 0, 20);
        }

        double minLat = points.Min(p => p.Lat), maxLat = points.Max(p => p.Lat);
        double minLon = points.Min(p => p.Lon), maxLon = points.Max(p => p.Lon);
        double centerLat = (minLat + maxLat) / 2;
        double centerLon = (minLon + maxLon) / 2;
        // Converts a degree of longitude to nautical miles at the center latitude: 60 at the
        // equator, 30 at 60° N.
        double degToDeg = 60 * Math.Cos(centerLat * Math.PI / 180);
        double maxDeg = 0;
        foreach (var (lat, lon) in points)
        {
            // Distances are in nautical miles (60 per degree of latitude), so the span is a radius
            // in miles, not degrees, despite the names.
            double dLat = (lat - centerLat) * 60;
            double dLon = (lon - centerLon) * degToDeg;
            maxDeg = Math.Max(maxDeg, Math.Sqrt(dLat * dLat + dLon * dLon));
        }
        // 25% padding so the feature does not sit on the map edge.
        double span = Math.Max(maxDeg * 1.25, 1);
        return (centerLat, centerLon, span);
    }
}
