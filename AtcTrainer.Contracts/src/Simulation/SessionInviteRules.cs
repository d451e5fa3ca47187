namespace AtcTrainer.Contracts.Simulation;

/// <summary>Invite policy: the host-selectable lifetimes, the default lifetime, and the limits on open invites and
/// token length.</summary>
public static class SessionInviteRules
{
    /// <summary>Host creation's default lifetime, in minutes.</summary>
    public const int DefaultLifetimeMinutes = 15;

    /// <summary>Maximum number of open invites.</summary>
    public const int MaxOpenInvites = 10;

    /// <summary>The allowed <c>ExpiresAt</c> presets, in minutes.</summary>
    public static readonly IReadOnlyList<int> AllowedLifetimeMinutes = [5, 15, 60];

    /// <summary>Upper bound on an invite token's length.</summary>
    public const int MaxTokenLength = 64;
}
