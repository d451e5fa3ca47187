/*
 * Carries an area's identity, ownership, edit permission and curation flags, plus an optional
 * Version that defaults to null.
 */
using AtcTrainer.Contracts.Enums;

namespace AtcTrainer.Contracts.Areas;

public record AreaDto(
    Guid Id,
    string Name,
    OwnershipType OwnershipType,
    string? OwnerOrganizationName,
    bool IsBuiltIn,
    bool CanEdit,
    bool IsCurated,
    bool IsCuratedClone,
    string? Version = null) : IVersioned;
