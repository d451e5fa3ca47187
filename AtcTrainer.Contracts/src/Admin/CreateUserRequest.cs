/*
 * Immutable record of the fields for creating a user; StringLength caps each string property for
 * data-annotation validation, while TierId may be null.
 */
using System.ComponentModel.DataAnnotations;

namespace AtcTrainer.Contracts.Admin;

public record CreateUserRequest(
    [property: StringLength(100)] string DisplayName,
    [property: StringLength(256)] string Email,
    [property: StringLength(8)] string PhoneRegionCode,
    [property: StringLength(32)] string PhoneNationalNumber,
    [property: StringLength(64)] string Role,
    [property: StringLength(128)] string Password,
    [property: StringLength(128)] string ConfirmPassword,
    Guid? TierId,
    bool SendWelcomeEmail);
