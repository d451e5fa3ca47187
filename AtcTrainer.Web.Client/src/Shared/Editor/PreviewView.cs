using System.Linq;
using AtcTrainer.Contracts.Airports;
using AtcTrainer.Contracts.Waypoints;

namespace AtcTrainer.Web.Client.Shared.Editor;

/// <summary>
/// The preview map's own view — the centre and range a user pans and zooms it to — held independently of the live
/// radar's view, and stepped through <see cref="Step"/>.
/// </summary>
public sealed class PreviewView
{
    public double CenterLat { get; set; }

    public double CenterLon { get; set; }

    /// <summary>Nautical miles from the centre to the edge of the view.</summary>
    public double RangeNm { get; set; } = 20.0;

    /// <summary>Whether the first boundary load has fitted the view to the data yet.</summary>
    public bool HasFit { get; set; }

    /// <summary>Below one mile the range is written to one decimal, from one mile up as a whole number.</summary>
    public string FormatRange => RangeNm < 1 ? RangeNm.ToString("0.0") : RangeNm.ToString("0");

    /// <summary>Adopts the view the radar canvas reports back once it has framed the airspace.</summary>
    public void Set((double CenterLat, double CenterLon, double RangeNm) view)
    {
        (CenterLat, CenterLon, RangeNm) = view;
    }

    /// <summary>One step of the zoom control, snapped to the next <see cref="RangeSteps"/> either side of the current
    /// range; past either end of the ladder the range stays at that end.</summary>
    public void Step(int direction)
    {
        // Snapping means an off-ladder range goes to the nearest rung in that direction, so 4 NM
        // steps up to 5 and down to 3. Zero counts as zooming out.
        RangeNm = direction >= 0
            ? RangeSteps.Where(r => r > RangeNm).DefaultIfEmpty(RangeSteps[^1]).Min()
            : RangeSteps.Where(r => r < RangeNm).DefaultIfEmpty(RangeSteps[0]).Max();
    }

    /// <summary>The range control's steps, in nautical miles.</summary>
    public static readonly double[] RangeSteps = [0.5, 1, 2, 3, 5, 10, 20, 30, 50, 80, 120, 240, 480];

    /// <summary>
    /// The view a map opens at when nothing positions it deliberately: centred on the area's airport first by ICAO
    /// code, failing that on its waypoint first by name, failing both on (0, 0) — always at a 20 NM range.
    /// </summary>
    public static (double CenterLat, double CenterLon, double RangeNm) DefaultAreaView(
        Guid areaId, IEnumerable<AirportDto>? airports, IEnumerable<WaypointDto>? waypoints)
    {
        // The ICAO code is compared case-insensitively, so the choice does not depend on the order
        // the airports arrive in.
        var airport = (airports ?? [])
            .Where(a => a.AreaId == areaId)
            .OrderBy(a => a.Icao, StringComparer.OrdinalIgnoreCase).FirstOrDefault();

        if (airport is not null)
        {
            return (airport.Latitude, airport.Longitude, 20.0);
        }

        var waypoint = (waypoints ?? [])
            .Where(w => w.AreaId == areaId)
            .OrderBy(w => w.Name, StringComparer.OrdinalIgnoreCase).FirstOrDefault();

        // (0, 0) is only the fallback when the area has neither an airport nor a waypoint.
        return waypoint is null ? (0.0, 0.0, 20.0) : (waypoint.Latitude, waypoint.Longitude, 20.0);
    }
}
