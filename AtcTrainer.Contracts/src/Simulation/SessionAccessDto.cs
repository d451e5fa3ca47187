/*
 * Immutable snapshot of a session's join policy, join code, participants and pending join
 * requests.
 */
using AtcTrainer.Contracts.Enums;

namespace AtcTrainer.Contracts.Simulation;

/// <summary>
/// Callers may omit Audience and Invites, and Invites can then be null rather than an empty list.
/// </summary>
public record SessionAccessDto(
    JoinPolicy Policy,
    string JoinCode,
    List<ParticipantDto> Participants,
    List<JoinRequestDto> Pending,
    JoinAudience Audience = JoinAudience.Anyone,
    List<SessionInviteDto>? Invites = null);
