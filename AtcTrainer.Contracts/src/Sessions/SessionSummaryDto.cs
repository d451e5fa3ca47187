namespace AtcTrainer.Contracts.Sessions;

/// <summary>
/// Summary of a training session — used in list views and reports.
/// </summary>
public record SessionSummaryDto(
    Guid Id,
    Guid ScenarioId,
    string ScenarioName,
    Guid? AssignmentScenarioId,
    DateTimeOffset StartedAt,
    DateTimeOffset? EndedAt,
    double TotalScore);
