/*
 * Immutable records describing why a participant was removed and whether a join was decided.
 */
namespace AtcTrainer.Contracts.Simulation;

public record RemovedDto(string Reason, bool Banned);

public record JoinDecisionDto(string Status, string? Message);
