/*
 * Carries the fields for saving a waypoint; the annotations require a name of at most 30
 * characters and keep latitude within ±90 and longitude within ±180.
 */
using System.ComponentModel.DataAnnotations;
using AtcTrainer.Contracts.Enums;

namespace AtcTrainer.Contracts.Waypoints;

public record UpsertWaypointRequest(
    Guid AreaId,
    Guid? AirportId,
    [property: Required, StringLength(30)] string Name,
    [property: Range(-90, 90)] double Latitude,
    [property: Range(-180, 180)] double Longitude,
    WaypointFunction Function,
    bool MakeBuiltIn,
    bool MakeCurated = false,
    List<string>? AdditionalTelephonyAliases = null);
