namespace AtcTrainer.Contracts.Curricula;

/// <summary>An ordered assignment list — the curriculum's authored content unit.</summary>
public record CurriculumDto(
    Guid Id,
    Guid OrganizationId,
    string Name,
    string Description,
    DateTimeOffset CreatedAt,
    List<CurriculumAssignmentDto> Assignments,
    string? Version = null) : IVersioned;

/// <summary>One assignment reference within a curriculum, by its position.</summary>
public record CurriculumAssignmentDto(
    int Sequence,
    Guid AssignmentId,
    string AssignmentName);
