/*
 * Reports a student's assignment outcome as a total score and completion flag, with each
 * scenario's attempt count, best score and optional last attempt time.
 */
namespace AtcTrainer.Contracts.Assignments;

public record StudentAssignmentResultDto(
    Guid UserId,
    string DisplayName,
    string Email,
    List<ScenarioResultDto> ScenarioResults,
    double TotalScore,
    bool CompletedAll);

public record ScenarioResultDto(
    Guid AssignmentScenarioId,
    int AttemptCount,
    double BestScore,
    DateTimeOffset? LastAttemptAt);
