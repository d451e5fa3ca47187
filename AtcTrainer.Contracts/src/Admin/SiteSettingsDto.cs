/*
 * Immutable record of site-wide switches and capacity limits, compared through its optional
 * Version string.
 */
using AtcTrainer.Contracts.Capacity;

namespace AtcTrainer.Contracts.Admin;

/// <summary>
/// Trailing parameters have defaults, so callers may omit them.
/// </summary>
public record SiteSettingsDto(
    bool SignupsEnabled,
    bool PaymentsEnabled,
    bool ShowPrices,
    bool LoginsEnabled,
    System.DateTimeOffset? SignOffAtUtc,
    bool AllowButtonOnlyWhenBusy = true,
    CapacityOverride CapacityOverride = CapacityOverride.Auto,
    int? MaxActiveSessions = null,
    string? Version = null)
    : IVersioned;
