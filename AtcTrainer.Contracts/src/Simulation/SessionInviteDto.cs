namespace AtcTrainer.Contracts.Simulation;

/// <summary>A pilot-session invite — metadata only. The raw token is never serialized here.</summary>
public record SessionInviteDto(
    Guid InviteId,
    DateTimeOffset CreatedAt,
    DateTimeOffset ExpiresAt,
    Guid? BoundUserId,
    string BoundUserName);

/// <summary>A freshly created invite together with its raw token.</summary>
public record CreatedInviteDto(string Token, SessionInviteDto Invite);
