/*
 * One user's identity, roles, nullable tier and organization with names, sign-in provider, and
 * subscription status as text.
 */
using System.Collections.Generic;
using AtcTrainer.Contracts.Enums;

namespace AtcTrainer.Contracts.Admin;

public record UserSummaryDto(
    System.Guid Id,
    string Email,
    string DisplayName,
    List<string> Roles,
    System.Guid? TierId,
    string? TierName,
    System.Guid? OrganizationId,
    string? OrganizationName,
    AuthProvider AuthProvider,
    string SubscriptionStatus);
