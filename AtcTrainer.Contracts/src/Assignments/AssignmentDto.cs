/*
 * Carries one assignment with its organization id, an optional rule set id, a rule set name,
 * scenarios, and a version that defaults to null.
 */
namespace AtcTrainer.Contracts.Assignments;

public record AssignmentDto(
    Guid Id,
    Guid OrganizationId,
    string Name,
    string? Description,
    DateTimeOffset CreatedAt,
    Guid? RuleSetId,
    string RuleSetName,
    List<AssignmentScenarioDto> Scenarios,
    string? Version = null) : IVersioned;
