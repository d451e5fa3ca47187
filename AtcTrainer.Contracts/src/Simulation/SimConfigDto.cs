/*
 * Carries simulation settings as one MessagePack record of twenty-three positional values, with
 * the unit spelled out in each name: seconds, nautical miles, feet, knots or degrees.
 */
using MessagePack;

namespace AtcTrainer.Contracts.Simulation;

/// <summary>
/// The integer keys fix each value's slot in the serialized array, so renumbering or reusing them
/// breaks exchange with peers that still expect the old layout.
/// </summary>
[MessagePackObject]
public record SimConfigDto(
	[property: Key(0)] int MinDepSeparationSec,
	[property: Key(1)] int MaxDepAircraft,
	[property: Key(2)] int MinArrSeparationSec,
	[property: Key(3)] int MaxArrAircraft,
	[property: Key(4)] int MinCivilCrossSeparationSec,
	[property: Key(5)] int MaxCivilCrossAircraft,
	[property: Key(6)] int MinMillCrossSeparationSec,
	[property: Key(7)] int MaxMillCrossAircraft,
	[property: Key(8)] int MinWaypointSeparationSec,
	[property: Key(9)] int MinGlobalSeparationSec,
	[property: Key(10)] bool MillAcControllable,
	[property: Key(11)] double WaypointCaptureDistNm,
	[property: Key(12)] int ConflictVerticalSepFt,
	[property: Key(13)] double ConflictHorizontalSepNm,
	[property: Key(14)] double WindDirectionDeg,
	[property: Key(15)] double WindSpeedKt,
	[property: Key(16)] double TowerHandoffAglFt,
	[property: Key(17)] double ApproachExitHandoffNm,
	[property: Key(18)] double AreaToApproachHandoffNm,
	[property: Key(19)] double AreaToApproachAltitudeBufferFt,
	[property: Key(20)] double ApproachToTowerIafNm,
	[property: Key(21)] double ArrivalSpacingTargetNm,
	[property: Key(22)] double ConvergingClearanceSeparationNm);
