namespace AtcTrainer.Contracts.Simulation;

/// <summary>
/// One participant in the session; a user may hold several seats at once.
/// </summary>
public record ParticipantDto(
    Guid UserId,
    string DisplayName,
    List<string> Seats,     // positions this user has claimed
    DateTimeOffset JoinedAt,
    bool IsHost,
    bool IsSupervisor);
