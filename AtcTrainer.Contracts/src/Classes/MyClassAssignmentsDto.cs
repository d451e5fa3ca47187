using AtcTrainer.Contracts.Assignments;

namespace AtcTrainer.Contracts.Classes;

/// <summary>
/// Class info plus assignments.
/// </summary>
public record MyClassAssignmentsDto(
    Guid ClassId,
    string ClassName,
    string CurriculumName,
    DateOnly StartDate,
    List<AssignmentDto> Assignments);
