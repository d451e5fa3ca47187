/*
 * Payload for creating or updating an aircraft type; DataAnnotations attributes set length and
 * numeric bounds on most positional properties.
 */
using System.ComponentModel.DataAnnotations;

namespace AtcTrainer.Contracts.AircraftTypes;

public record UpsertAircraftTypeRequest(
    [property: Required, StringLength(10)] string Code,
    [property: Required, StringLength(100)] string Name,
    [property: Range(0, 700)] double ClimbSpeedKt,
    [property: Range(0, 700)] double CruiseSpeedKt,
    [property: Range(0, 700)] double DescentSpeedKt,
    [property: Range(0, 700)] double MaxSpeedKt,
    [property: Range(0, 20000)] double ClimbRateFpm,
    [property: Range(0, 20000)] double DescentRateFpm,
    [property: Range(0, 10)] double TurnRateDegPerSec,
    [property: Range(0, 20)] double? AccelerationKtPerSec,
    [property: Range(0, 20)] double? DecelerationKtPerSec,
    [property: Range(0, 400)] double? RotationSpeedKt,
    bool MakeBuiltIn,
    bool MakeCurated = false);
