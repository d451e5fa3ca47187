/*
 * Immutable record bundling an assignment's identity, description, scenario list and per-student
 * results.
 */
namespace AtcTrainer.Contracts.Assignments;

public record AssignmentResultsDto(
    Guid AssignmentId,
    string AssignmentName,
    string Description,
    List<AssignmentScenarioDto> Scenarios,
    List<StudentAssignmentResultDto> Students
);
