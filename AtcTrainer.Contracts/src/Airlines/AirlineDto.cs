/*
 * Describes an airline for output: its codes, names and country, its publication, ownership,
 * curation and edit flags, its extra callsign aliases and its category, plus an optional Version
 * that defaults to null.
 */
using AtcTrainer.Contracts.Enums;

namespace AtcTrainer.Contracts.Airlines;

public record AirlineDto(
    Guid Id,
    string IcaoCode,
    string AirlineName,
    string TelephonyName,
    string Country,
    bool IsPublished,
    bool CanPublish,
    OwnershipType OwnershipType,
    string? OwnerOrganizationName,
    bool IsBuiltIn,
    bool CanEdit,
    bool IsCurated,
    bool IsCuratedClone,
    List<string> AdditionalTelephonyAliases,
    AirlineCategory Category,
    string? Version = null) : IVersioned;
