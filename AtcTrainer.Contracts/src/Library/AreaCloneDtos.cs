using AtcTrainer.Contracts.Enums;

namespace AtcTrainer.Contracts.Library;

/// <summary>
/// A single row in the Library Region index, with a per-row
/// <c>UpdateAvailable</c> signal.
/// </summary>
public record LibraryRegionDto(
    Guid Id,
    string Name,
    RegionShape Shape,
    string SourceAreaName,
    string PublishedByDisplayName,
    bool AlreadyOwned,
    int CloneCount,
    DateTimeOffset? UpdatedAtUtc,
    bool UpdateAvailable);

/// <summary>
/// POST body for cloning a Library Region into the caller's account.
/// </summary>
public record CloneRegionRequest(Guid AreaId);

/// <summary>
/// A single row in the Library Scenario index. Mirrors
/// <see cref="LibraryRegionDto"/> but carries the scenario's
/// <c>DurationMinutes</c> in place of the region's <c>Shape</c>.
/// </summary>
public record LibraryScenarioDto(
    Guid Id,
    string Name,
    int DurationMinutes,
    string SourceAreaName,
    string PublishedByDisplayName,
    bool AlreadyOwned,
    int CloneCount,
    DateTimeOffset? UpdatedAtUtc,
    bool UpdateAvailable);

/// <summary>
/// POST body for cloning a Library Scenario into the caller's account.
/// </summary>
public record CloneScenarioRequest(Guid AreaId);

/// <summary>
/// A single row in the Library Aircraft type index. Carries the type
/// code and name, the publisher display name, the per-row
/// <c>AlreadyOwned</c> / <c>CloneCount</c> aggregates, and the same
/// <c>UpdateAvailable</c> signal the other Library kinds use.
/// </summary>
public record LibraryAircraftTypeDto(
    Guid Id,
    string Code,
    string Name,
    string PublishedByDisplayName,
    bool AlreadyOwned,
    int CloneCount,
    DateTimeOffset? UpdatedAtUtc,
    bool UpdateAvailable);
