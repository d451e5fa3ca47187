namespace AtcTrainer.Contracts.Simulation;

/// <summary>What the current user is allowed to do on the settings page.</summary>
public record SessionAuthorityDto(bool CanSetRules, bool CanModerate);
