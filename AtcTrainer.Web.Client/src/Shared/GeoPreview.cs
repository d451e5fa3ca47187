namespace AtcTrainer.Web.Client.Shared;

// Shared geometry for the coordinate preview maps (Area editor, Waypoints
// editor): the center and padded range (NM) an equirectangular preview map fits
// the given points to. Treats a degree of longitude as cos(lat) times a
// degree of latitude, enough accuracy at sector scale.
public static class GeoPreview
{
    public static (double CenterLat, double CenterLon, double RangeNm) FitBounds(
        IReadOnlyList<(double Lat, double Lon)> points)
    {
        if (points.Count == 0)
        {
            // No points gives a 20 NM range around 0,0, so an empty editor still shows a usable
            // map.
            return (0, 0, 20);
        }

        double minLat = points.Min(p => p.Lat), maxLat = points.Max(p => p.Lat);
        double minLon = points.Min(p => p.Lon), maxLon = points.Max(p => p.Lon);
        double centerLat = (minLat + maxLat) / 2;
        double centerLon = (minLon + maxLon) / 2;
        // Converts a degree of longitude to nautical miles at the center latitude: 60 at the
        // equator, 30 at 60° N.
        double nmPerDegLon = 60 * Math.Cos(centerLat * Math.PI / 180);
        double maxDistNm = 0;
        foreach (var (lat, lon) in points)
        {
            // Distances are in nautical miles (60 per degree of latitude), so the result is a radius
            // in nautical miles.
            double dLat = (lat - centerLat) * 60;
            double dLon = (lon - centerLon) * nmPerDegLon;
            maxDistNm = Math.Max(maxDistNm, Math.Sqrt(dLat * dLat + dLon * dLon));
        }
        // 25% padding so the feature does not sit on the map edge.
        double rangeNm = Math.Max(maxDistNm * 1.25, 1);
        return (centerLat, centerLon, rangeNm);
    }
}
