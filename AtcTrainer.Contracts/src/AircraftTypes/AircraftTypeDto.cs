/*
 * Carries one aircraft type's performance figures, where acceleration, deceleration and rotation
 * speed may be null, along with its publish, ownership and edit flags; Version is null when the
 * caller omits it.
 */
using AtcTrainer.Contracts.Enums;

namespace AtcTrainer.Contracts.AircraftTypes;

public record AircraftTypeDto(
    Guid Id,
    string Code,
    string Name,
    double ClimbSpeedKt,
    double CruiseSpeedKt,
    double DescentSpeedKt,
    double MaxSpeedKt,
    double ClimbRateFpm,
    double DescentRateFpm,
    double TurnRateDegPerSec,
    double? AccelerationKtPerSec,
    double? DecelerationKtPerSec,
    double? RotationSpeedKt,
    bool IsPublished,
    bool CanPublish,
    OwnershipType OwnershipType,
    string? OwnerOrganizationName,
    bool IsBuiltIn,
    bool CanEdit,
    bool IsCurated,
    bool IsCuratedClone,
    string? Version = null) : IVersioned;
