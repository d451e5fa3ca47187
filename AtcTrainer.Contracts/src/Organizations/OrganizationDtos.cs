/*
 * Describes organization data sent to clients, plus a name-only request whose name is capped at
 * 100 characters.
 */
using System.ComponentModel.DataAnnotations;

namespace AtcTrainer.Contracts.Organizations;

public record OrganizationDto(
    Guid Id,
    string Name,
    int MemberCount,
    DateTimeOffset CreatedAt);

public record UpsertOrganizationRequest(
    [property: StringLength(100)] string Name);
