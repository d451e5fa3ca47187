/*
 * Immutable records describe an airport ground layout in two forms, a full one with its shape list
 * and a lighter summary with only a shape count, both carrying the same ownership, publishing and
 * curation flags.
 */
namespace AtcTrainer.Contracts.Ground;

using AtcTrainer.Contracts.Enums;

/// <summary>
/// Version defaults to null when a caller omits it.
/// </summary>
public record GroundLayoutDto(
    Guid Id,
    Guid AirportId,
    string AirportIcao,
    string Name,
    List<GroundShape> Shapes,
    string SourceAttribution,
    GroundLayoutSource SourceKind,
    OwnershipType OwnershipType,
    string? OwnerOrganizationName,
    bool IsBuiltIn,
    bool CanEdit,
    bool IsPublished,
    bool CanPublish,
    bool IsCurated,
    bool IsCuratedClone,
    string? Version = null) : IVersioned;

/// <summary>
/// Shapes is replaced by ShapeCount here.
/// </summary>
public record GroundLayoutSummaryDto(
    Guid Id,
    Guid AirportId,
    string AirportIcao,
    string Name,
    int ShapeCount,
    string SourceAttribution,
    GroundLayoutSource SourceKind,
    OwnershipType OwnershipType,
    string? OwnerOrganizationName,
    bool IsBuiltIn,
    bool CanEdit,
    bool IsPublished,
    bool CanPublish,
    bool IsCurated,
    bool IsCuratedClone,
    string? Version = null) : IVersioned;
