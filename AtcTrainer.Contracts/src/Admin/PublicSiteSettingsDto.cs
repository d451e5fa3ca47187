namespace AtcTrainer.Contracts.Admin;

/// <summary>Global public-site switches consumed by the Trainer.</summary>
public record PublicSiteSettingsDto(
    bool SignupsEnabled,
    bool PaymentsEnabled,
    bool ShowPrices,
    bool LoginsEnabled,
    DateTimeOffset? SignOffAtUtc);
