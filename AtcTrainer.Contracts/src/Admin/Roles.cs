/*
 * Role records for reading, creating, renaming and setting permissions; names are required and
 * capped at 64 characters wherever data-annotation validation runs.
 */
using System.ComponentModel.DataAnnotations;

namespace AtcTrainer.Contracts.Admin;

public record RoleDto(Guid Id, string Name, bool IsBuiltIn, List<string> Permissions);

public record CreateRoleRequest(
    [Required, StringLength(64)] string Name,
    List<string> PermissionKeys);

public record RenameRoleRequest([Required, StringLength(64)] string Name);

public record SetRolePermissionsRequest(List<string> PermissionKeys);
