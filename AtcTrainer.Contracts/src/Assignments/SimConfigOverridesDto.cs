/*
 * Simulation settings as one immutable record whose members are all nullable and default to null,
 * so a caller passes only the values it names.
 */
namespace AtcTrainer.Contracts.Assignments;

/// <summary>
/// Named arguments pick out single settings: new SimConfigOverridesDto(WindSpeedKt: 15) leaves the
/// other twenty-two members null, and record equality compares every member.
/// </summary>
public record SimConfigOverridesDto(
    int? MinDepSeparationSec = null,
    int? MaxDepAircraft = null,
    int? MinArrSeparationSec = null,
    int? MaxArrAircraft = null,
    int? MinCivilCrossSeparationSec = null,
    int? MaxCivilCrossAircraft = null,
    int? MinMillCrossSeparationSec = null,
    int? MaxMillCrossAircraft = null,
    int? MinWaypointSeparationSec = null,
    int? MinGlobalSeparationSec = null,
    bool? MillAcControllable = null,
    double? WaypointCaptureDistNm = null,
    int? ConflictVerticalSepFt = null,
    double? ConflictHorizontalSepNm = null,
    double? WindDirectionDeg = null,
    double? WindSpeedKt = null,
    double? TowerHandoffAglFt = null,
    double? ApproachExitHandoffNm = null,
    double? AreaToApproachHandoffNm = null,
    double? AreaToApproachAltitudeBufferFt = null,
    double? ApproachToTowerIafNm = null,
    double? ArrivalSpacingTargetNm = null,
    double? ConvergingClearanceSeparationNm = null);
