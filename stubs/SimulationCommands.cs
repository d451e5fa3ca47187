// Stand-in server: the aircraft commands of the stand-in simulation hub. Each sets the aircraft's
// targets or clearances; the next ticks fly them (SimulationPhysics.cs). No readback audio.
using System.Globalization;
using AtcTrainer.Contracts;
using AtcTrainer.Contracts.Enums;
using AtcTrainer.Contracts.Simulation;
using Microsoft.AspNetCore.SignalR;

namespace AtcTrainer.Stubs;

public sealed partial class SimulationHub
{
    private static readonly string[] Positions = ["Ground", "Tower", "Approach", "Center"];

    /// <summary>Applies a command to the named aircraft of the caller's session and records it.</summary>
    private Task<T> Command<T>(string callsign, string method, object? argument, Func<LiveSession, SimAircraft, T> apply) => Run(() =>
    {
        var (s, me) = Mine();
        var aircraft = s.Aircraft.FirstOrDefault(a => string.Equals(a.Callsign, callsign?.Trim(), StringComparison.OrdinalIgnoreCase))
            ?? throw Error(HubErrorCode.NotFound, $"No aircraft {callsign} in this session.");
        var result = apply(s, aircraft);
        s.Record.Commands.Add((DateTimeOffset.UtcNow, me, aircraft.Callsign, method,
            argument is null ? null : Convert.ToString(argument, CultureInfo.InvariantCulture)));
        return result;
    });

    private Task<byte[]?> Command(string callsign, string method, object? argument, Action<LiveSession, SimAircraft> apply) =>
        Command<byte[]?>(callsign, method, argument, (s, a) => { apply(s, a); return null; });

    private static void Altitude(SimAircraft a, double feet, bool expedite)
    {
        if (!AltitudeInput.IsValidFeet(feet)) throw Error(HubErrorCode.Invalid, $"{feet:0} ft is not a valid altitude.");
        if (a.GroundPhase is not null) throw Error(HubErrorCode.CommandRejected, $"{a.Callsign} is on the ground.");
        a.TargetAlt = feet;
        a.AltAssigned = true;
        a.Expedite = expedite;
        a.GsCaptured = false;
    }

    private static void OnGround(SimAircraft a)
    {
        if (a.GroundPhase is null or "TakeoffRoll") throw Error(HubErrorCode.CommandRejected, $"{a.Callsign} is not waiting on the ground.");
    }

    private static void Airborne(SimAircraft a)
    {
        if (a.GroundPhase is not null) throw Error(HubErrorCode.CommandRejected, $"{a.Callsign} is on the ground.");
    }

    public Task<byte[]?> SetTargetAltitude(string callsign, double feet, bool isFeet) =>
        Command(callsign, HubMethods.SetTargetAltitude, feet, (_, a) => Altitude(a, feet, false));

    public Task<byte[]?> SetExpediteTarget(string callsign, double feet, bool isFeet) =>
        Command(callsign, HubMethods.SetExpediteTarget, feet, (_, a) => Altitude(a, feet, true));

    public Task<VoiceCommandResultDto> StopClimb(string callsign, double altitudeEntry) =>
        Command(callsign, HubMethods.StopClimb, altitudeEntry, (_, a) =>
        {
            if (!AltitudeInput.TryToStopClimbFeet(altitudeEntry, out var feet, out var error)) throw Error(HubErrorCode.Invalid, error);
            Altitude(a, feet, false);
            var level = feet >= 18000 ? $"flight level {feet / 100:0}" : $"{feet:0} feet";
            return new VoiceCommandResultDto(true, "", "", $"{a.Callsign}, stop climb at {level}.", null!, a.Callsign);
        });

    public Task<byte[]?> SetTargetHeading(string callsign, double heading) =>
        Command(callsign, HubMethods.SetTargetHeading, heading, (_, a) =>
        {
            if (heading is < 0 or > 360) throw Error(HubErrorCode.Invalid, $"{heading} is not a heading.");
            Airborne(a);
            a.TargetHdg = heading;
            a.Lateral = "HDG";
            a.IlsActive = a.GsCaptured = false;
        });

    public Task<byte[]?> SetTargetSpeed(string callsign, double speed) =>
        Command(callsign, HubMethods.SetTargetSpeed, speed, (_, a) =>
        {
            if (speed is < 100 or > 600) throw Error(HubErrorCode.Invalid, $"{speed} kt is out of range.");
            Airborne(a);
            a.TargetSpd = speed;
        });

    public Task<byte[]?> ResumeLnav(string callsign) =>
        Command(callsign, HubMethods.ResumeLnav, null, (_, a) => { a.Lateral = "LNAV"; a.TargetHdg = null; });

    public Task SetController(string callsign, string position, string? seatName) =>
        Command(callsign, HubMethods.SetController, position, (_, a) =>
        {
            if (!Positions.Contains(position)) throw Error(HubErrorCode.Invalid, $"No position named {position}.");
            a.Controller = position;
            a.SeatName = seatName;
        });

    public Task<byte[]?> SetWaypoint(string callsign, string waypoint) =>
        Command(callsign, HubMethods.SetWaypoint, waypoint, (s, a) =>
        {
            Airborne(a);
            var index = a.Route.FindIndex(p => string.Equals(p.Name, waypoint, StringComparison.OrdinalIgnoreCase));
            if (index >= 0) a.Route = a.Route.Skip(index).ToList();
            else
            {
                var point = s.Scenario.Routes.Concat(s.Scenario.Flows.Select(f => f.Route)).SelectMany(r => r.Points)
                    .FirstOrDefault(p => string.Equals(p.Name, waypoint, StringComparison.OrdinalIgnoreCase))
                    ?? throw Error(HubErrorCode.Invalid, $"No waypoint named {waypoint}.");
                a.Route = [point];
            }
            a.Lateral = "LNAV";
            a.TargetHdg = null;
        });

    public Task<byte[]?> ClearApproach(string callsign, string approach) =>
        Command(callsign, HubMethods.ClearApproach, approach, (s, a) =>
        {
            Airborne(a);
            var route = s.Scenario.Routes.FirstOrDefault(r => string.Equals(r.Name, approach, StringComparison.OrdinalIgnoreCase))
                ?? throw Error(HubErrorCode.Invalid, $"No approach named {approach}.");
            a.Route = [.. route.Points];
            a.RouteName = route.Name;
            a.Lateral = "LNAV";
            a.TargetHdg = null;
        });

    public Task<byte[]?> ClearedIlsRunway(string callsign, Guid runwayId, string runwayLabel) =>
        Command(callsign, HubMethods.ClearedIlsRunway, runwayLabel, (s, a) =>
        {
            Airborne(a);
            a.IlsRunway = s.Scenario.Runways.FirstOrDefault(r => r.Id == runwayId)
                ?? throw Error(HubErrorCode.Invalid, $"No runway {runwayLabel} in this scenario.");
            a.IlsArmed = true;
        });

    public Task HoldShort(string callsign) =>
        Command(callsign, HubMethods.HoldShort, null, (_, a) => { OnGround(a); a.GroundPhase = "HoldingShort"; a.AwaitingClearance = true; });

    public Task LineUpAndWait(string callsign) =>
        Command(callsign, HubMethods.LineUpAndWait, null, (_, a) => { OnGround(a); a.GroundPhase = "LinedUp"; a.AwaitingClearance = true; });

    public Task ClearedForTakeoff(string callsign) =>
        Command(callsign, HubMethods.ClearedForTakeoff, null, (_, a) => { OnGround(a); a.GroundPhase = "TakeoffRoll"; a.AwaitingClearance = false; });

    public Task ClearedToLand(string callsign) =>
        Command(callsign, HubMethods.ClearedToLand, null, (_, a) =>
        {
            if (!a.IlsArmed) throw Error(HubErrorCode.CommandRejected, $"{a.Callsign} is not cleared for an approach.");
            a.ClearedToLand = true;
        });

    public Task GoAround(string callsign) =>
        Command(callsign, HubMethods.GoAround, null, (_, a) =>
        {
            Airborne(a);
            a.IlsArmed = a.IlsActive = a.GsCaptured = a.ClearedToLand = false;
            a.IlsRunway = null;
            a.Lateral = "HDG";
            a.TargetHdg = Math.Round(a.Heading);
            a.TargetAlt = Math.Max(a.Alt, 3000);
            a.AltAssigned = true;
        });

    public Task ContactGround(string callsign) =>
        Command(callsign, HubMethods.ContactGround, null, (_, a) => { a.Controller = "Ground"; a.SeatName = null; });
}
