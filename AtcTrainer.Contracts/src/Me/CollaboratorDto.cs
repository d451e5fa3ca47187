namespace AtcTrainer.Contracts.Me;

/// <summary>
/// One row in `/me` Collaborators — a peer the calling user has trained with.
/// </summary>
/// <param name="UserId">The peer's persistent user id.</param>
/// <param name="DisplayName">Friendly name of the peer.</param>
/// <param name="LastSessionAt">Most recent session start across all shared sessions.</param>
/// <param name="SessionCount">Distinct sessions shared with this peer.</param>
/// <param name="AutoAdmit">
/// True when the caller has added this peer to their <i>Favourite controllers</i> list
/// (auto-admit on connect).
/// </param>
public record CollaboratorDto(
    Guid UserId,
    string DisplayName,
    DateTimeOffset LastSessionAt,
    int SessionCount,
    bool AutoAdmit);
