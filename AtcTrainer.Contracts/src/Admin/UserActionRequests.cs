/*
 * Request records for changing a user's role, tier or organization.
 */
using System.ComponentModel.DataAnnotations;

namespace AtcTrainer.Contracts.Admin;

/// <summary>
/// Role is capped at 64 characters when annotations are validated.
/// </summary>
public record UpdateUserRoleRequest(
    [property: StringLength(64)] string Role,
    bool Grant);

public record UpdateUserTierRequest(
    System.Guid? TierId);

public record UpdateUserOrganizationRequest(
    System.Guid? OrganizationId);
