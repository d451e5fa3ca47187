namespace AtcTrainer.Contracts.Me;

/// <summary>
/// A user blocked by the caller, with display name and when the block was created.
/// </summary>
public record BlockedUserDto(Guid UserId, string DisplayName, DateTimeOffset BlockedAt);
