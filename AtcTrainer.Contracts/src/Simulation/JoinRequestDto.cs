/*
 * Immutable record of one join request, stamped with its request and expiry times.
 */
namespace AtcTrainer.Contracts.Simulation;

public record JoinRequestDto(
    Guid UserId,
    string DisplayName,
    DateTimeOffset RequestedAt,
    DateTimeOffset ExpiresAt);
