using System.ComponentModel.DataAnnotations;
using AtcTrainer.Contracts.Assignments;
using AtcTrainer.Contracts.Curricula;
using AtcTrainer.Contracts.Enums;

namespace AtcTrainer.Contracts.Classes;

/// <summary>A member of a class (student or instructor).</summary>
public record AtcClassMemberDto(Guid UserId, string DisplayName, string Email);

/// <summary>Summary DTO for list pages and dropdowns. Includes state and curriculum name.</summary>
public record AtcClassDto(
    Guid Id,
    string Name,
    string Description,
    DateOnly StartDate,
    AtcClassState State,
    Guid? CurriculumId,
    string? CurriculumName,
    List<AtcClassMemberDto> Members,
    DateTimeOffset CreatedAt,
    string? Version = null) : IVersioned;

/// <summary>Full class with assignments.</summary>
public record AtcClassDetailDto(
    AtcClassDto Class,
    List<AssignmentDto> Assignments);

/// <summary>Request body for create and update.</summary>
public record UpsertAtcClassRequest(
    [property: Required, StringLength(100)] string Name,
    [property: StringLength(500)] string Description,
    DateOnly StartDate,
    AtcClassState State,
    Guid? CurriculumId,
    List<Guid> MemberIds);

/// <summary>Minimal user record of an organization member.</summary>
public record OrganizationMemberDto(Guid Id, string DisplayName, string Email, bool IsAdmin);
