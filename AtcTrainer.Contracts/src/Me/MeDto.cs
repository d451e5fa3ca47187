/*
 * Immutable record of the current user's profile, tier, organization and preference flags;
 * DefaultAreaId is null when omitted.
 */
using System;

namespace AtcTrainer.Contracts.Me;

public record MeDto(
    Guid Id,
    string Email,
    string DisplayName,
    Guid? TierId,
    string? TierName,
    Guid? OrganizationId,
    string? OrganizationName,
    bool HasSeenTutorial,
    bool ShowBuiltIns,
    bool PreferOrganizationMode,
    bool CanManageOrganizationContent,
    bool HasStripeCustomerId,
    Guid? DefaultAreaId = null)
{
    /// <summary>
    /// True only if an organization is set, organization mode is preferred and content management
    /// is allowed; any one false makes it false.
    /// </summary>
    public bool InOrganizationWorkspace =>
        OrganizationId is not null && PreferOrganizationMode && CanManageOrganizationContent;
}
