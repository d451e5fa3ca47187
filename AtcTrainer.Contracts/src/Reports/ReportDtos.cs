/*
 * Immutable report records that pair score breakdowns with a session, a student or an assignment.
 */
namespace AtcTrainer.Contracts.Reports;

/// <summary>
/// EndedAt and both rule set fields are nullable, so a report can have no end time or rule set.
/// </summary>
public record SessionReportDto(
    Guid SessionId,
    string ScenarioName,
    DateTimeOffset StartedAt,
    DateTimeOffset? EndedAt,
    ScoreBreakdownDto Breakdown,
    Guid? RuleSetId,
    string? RuleSetName);

public record StudentBreakdownDto(
    Guid UserId,
    string DisplayName,
    ScoreBreakdownDto Breakdown);

/// <summary>
/// Students holds one breakdown per student, and ClassAggregate carries a separate breakdown for
/// the whole class.
/// </summary>
public record AssignmentReportDto(
    Guid AssignmentId,
    string AssignmentName,
    string? Description,
    List<StudentBreakdownDto> Students,
    ScoreBreakdownDto ClassAggregate,
    Guid? RuleSetId,
    string? RuleSetName);
