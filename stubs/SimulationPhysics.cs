// Stand-in server: plain traffic physics for the stand-in simulation hub. The product's game server
// owns the real flight model; this one flies straight lines at rate-limited turns, climbs and speed
// changes, computed each tick from the aircraft's targets.
using AtcTrainer.Contracts.Enums;
using AtcTrainer.Contracts.Simulation;

namespace AtcTrainer.Stubs;

/// <summary>One aircraft in a live stand-in session.</summary>
public sealed class SimAircraft
{
    public required string Callsign { get; init; }
    public required FlowType Flow { get; init; }
    public required string Type { get; init; }
    public required string RouteName { get; set; }
    public List<SimPoint> Route { get; set; } = [];
    public double Lat, Lon, Alt, Heading, Ias, Vs, Gs, Track;
    public double? TargetAlt, TargetHdg, TargetSpd;
    public bool Expedite, AltAssigned, IlsArmed, IlsActive, GsCaptured, ClearedToLand, AwaitingClearance, Done;
    public string Lateral = "LNAV";
    public string Controller = "Center";
    public string? SeatName, GroundPhase, GroundRunway;
    public RunwaySnapshotDto? IlsRunway;

    private const double TurnRateDegPerSec = 3, ClimbFpm = 1800, ExpediteFpm = 3000, SpeedKtPerSec = 2, GlideFtPerNm = 318;

    public void Tick(double dt, SimConfigDto config)
    {
        if (GroundPhase is "HoldingShort" or "LinedUp") { Vs = 0; Gs = 0; return; }
        if (GroundPhase == "TakeoffRoll")
        {
            Ias = Math.Min(Ias + 4 * dt, 150);
            if (Ias >= 140) GroundPhase = null;
            Move(dt, 0, 0);
            return;
        }
        double? want = Lateral == "HDG" ? TargetHdg : null;
        if (IlsRunway is { } rwy)
        {
            var d = Geo.DistanceNm(Lat, Lon, rwy.ThresholdLat, rwy.ThresholdLon);
            var brg = Geo.Bearing(Lat, Lon, rwy.ThresholdLat, rwy.ThresholdLon);
            if (IlsArmed && !IlsActive && d <= 20 && Math.Abs(Geo.Diff(rwy.HeadingDeg, brg)) <= 10)
            {
                IlsActive = true;
                Lateral = "LOC";
            }
            if (IlsActive)
            {
                want = brg;
                var glide = d * GlideFtPerNm;
                if (!GsCaptured && Alt >= glide - 100) GsCaptured = true;
                if (GsCaptured) { TargetAlt = glide; Expedite = false; }
                if (d < 0.3 && ClearedToLand) Done = true;
                else if (d < 0.3)
                {
                    // Not cleared to land at the threshold: it goes around on the runway heading.
                    IlsArmed = IlsActive = GsCaptured = false;
                    IlsRunway = null;
                    Lateral = "HDG";
                    TargetHdg = Math.Round(rwy.HeadingDeg);
                    TargetAlt = 3000;
                    AltAssigned = true;
                }
            }
        }
        if (Lateral == "LNAV" && Route.Count > 0)
        {
            var next = Route[0];
            if (Geo.DistanceNm(Lat, Lon, next.Lat, next.Lon) <= Math.Max(config.WaypointCaptureDistNm, 0.5))
            {
                Route.RemoveAt(0);
                if (next.AltitudeFt is { } alt && !AltAssigned) TargetAlt = alt;
                if (next.SpeedKt is { } spd) TargetSpd = spd;
                // Departures and crossings leave the sector at the end of their route.
                if (Route.Count == 0 && Flow != FlowType.Arrival && !IlsArmed) Done = true;
            }
            if (Route.Count > 0) want = Geo.Bearing(Lat, Lon, Route[0].Lat, Route[0].Lon);
        }
        if (want is { } w) Heading = Geo.Norm(Heading + Math.Clamp(Geo.Diff(Heading, w), -TurnRateDegPerSec * dt, TurnRateDegPerSec * dt));

        Vs = 0;
        if (TargetAlt is { } target && Math.Abs(target - Alt) > 0.5)
        {
            var fpm = GsCaptured ? Math.Max(ClimbFpm, Gs * GlideFtPerNm / 60 * 1.5) : Expedite ? ExpediteFpm : ClimbFpm;
            var step = Math.Min(Math.Abs(target - Alt), fpm / 60 * dt);
            Vs = Math.Sign(target - Alt) * step * 60 / dt;
            Alt += Math.Sign(target - Alt) * step;
        }
        else if (TargetAlt is not null) Expedite = false;
        if (TargetSpd is { } spdTarget)
            Ias += Math.Clamp(spdTarget - Ias, -SpeedKtPerSec * dt, SpeedKtPerSec * dt);
        Move(dt, config.WindDirectionDeg, config.WindSpeedKt);
    }

    /// <summary>Moves along the heading at true airspeed, drifted by the wind (blowing from its direction).</summary>
    private void Move(double dt, double windFromDeg, double windKt)
    {
        var tas = Ias * (1 + Alt / 1000 * 0.02);
        var h = Geo.Rad(Heading);
        var w = Geo.Rad(windFromDeg + 180);
        var east = tas * Math.Sin(h) + windKt * Math.Sin(w);
        var north = tas * Math.Cos(h) + windKt * Math.Cos(w);
        Gs = Math.Sqrt(east * east + north * north);
        Track = Gs > 0 ? Geo.Norm(Math.Atan2(east, north) * 180 / Math.PI) : Heading;
        Lat += north * dt / 3600 / 60;
        Lon += east * dt / 3600 / (60 * Math.Cos(Geo.Rad(Lat)));
    }

    public AircraftSnapshotDto ToSnapshot() => new(
        Callsign, Lat, Lon, Math.Round(Alt), Math.Round(Heading, 1), Math.Round(Track, 1), Math.Round(Ias), Math.Round(Gs),
        Math.Round(Vs), Controller, Flow.ToString(), Type, TargetAlt, TargetHdg, TargetSpd,
        Route.FirstOrDefault()?.Name ?? "", Lateral, VerticalMode, IlsArmed, IlsActive,
        Route.Select(p => new RouteWaypointSnapshotDto(p.Name, p.Lat, p.Lon, p.Function)).ToList(), RouteName,
        GroundPhase, GroundPhase is null ? null : GroundRunway, AwaitingClearance || IlsActive && !ClearedToLand, IlsActive, GsCaptured, SeatName);

    private string VerticalMode => GsCaptured ? "GS"
        : TargetAlt is not { } t || Math.Abs(t - Alt) <= 0.5 ? "ALT"
        : Expedite ? "EXP" : t > Alt ? "CLB" : "DES";
}

/// <summary>Great-circle helpers in nautical miles and degrees.</summary>
public static class Geo
{
    public static double Rad(double deg) => deg * Math.PI / 180;
    public static double Norm(double deg) => (deg % 360 + 360) % 360;
    /// <summary>Signed shortest turn from one heading to another, -180..180.</summary>
    public static double Diff(double from, double to) => (to - from + 540) % 360 - 180;

    public static double DistanceNm(double lat1, double lon1, double lat2, double lon2)
    {
        var dLat = Rad(lat2 - lat1);
        var dLon = Rad(lon2 - lon1);
        var a = Math.Pow(Math.Sin(dLat / 2), 2) + Math.Cos(Rad(lat1)) * Math.Cos(Rad(lat2)) * Math.Pow(Math.Sin(dLon / 2), 2);
        return 2 * Math.Asin(Math.Min(1, Math.Sqrt(a))) * 3440.065;
    }

    public static double Bearing(double lat1, double lon1, double lat2, double lon2)
    {
        var y = Math.Sin(Rad(lon2 - lon1)) * Math.Cos(Rad(lat2));
        var x = Math.Cos(Rad(lat1)) * Math.Sin(Rad(lat2)) - Math.Sin(Rad(lat1)) * Math.Cos(Rad(lat2)) * Math.Cos(Rad(lon2 - lon1));
        return Norm(Math.Atan2(y, x) * 180 / Math.PI);
    }
}
