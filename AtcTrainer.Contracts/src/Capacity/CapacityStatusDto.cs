namespace AtcTrainer.Contracts.Capacity;

/// <summary>
/// Capacity load level plus reason codes.
/// </summary>
public record CapacityStatusDto(
    CapacityLevel Level,
    IReadOnlyList<string> Reasons,
    DateTimeOffset UpdatedAt,
    bool SimulationAvailable);
