using System.Collections.Generic;
using AtcTrainer.Contracts.Enums;
using MessagePack;

namespace AtcTrainer.Contracts.Sessions;

/// <summary>
/// What a code resolves to *before* the player commits to joining: a teaser of the session — who
/// runs it, the scenario, the area, how many aircraft are in play, the seats open right now, and
/// whether a join would be allowed. Read-only and side-effect free: previewing a code neither
/// joins the session nor reveals anything the code didn't already identify. <paramref name="Traffic"/>
/// carries traffic composition and scenario objectives.
/// </summary>
[MessagePackObject]
public record SessionPreviewDto(
    [property: Key(0)] string HostDisplayName,
    [property: Key(1)] string ScenarioName,
    [property: Key(2)] string AreaName,
    [property: Key(3)] int ElapsedSeconds,
    [property: Key(4)] bool Paused,
    [property: Key(5)] int ParticipantCount,
    [property: Key(6)] int SpectatorCount,
    // How many aircraft are currently in play.
    [property: Key(7)] int AircraftCount,
    [property: Key(8)] List<string> AircraftTypes,
    // Traffic composition and scenario objectives.
    [property: Key(9)] PreviewTrafficDto Traffic,
    [property: Key(10)] List<PreviewSeatDto> Seats,
    // The session's join policy (Open / Request / InviteOnly).
    [property: Key(11)] JoinPolicy Policy,
    // True if there's an assignment awaiting this player.
    [property: Key(12)] bool IsAssignment,
    // Can the player join at all *right now*? False with a reason when not.
    [property: Key(13)] bool CanJoin,
    // Why not joinable right now; empty when joinable.
    [property: Key(14)] string BlockedReason,
    // True when joining would bypass the join policy.
    [property: Key(15)] bool BypassesPolicy = false,
    // Who may join the session.
    [property: Key(16)] JoinAudience Audience = JoinAudience.Anyone,
    // The audience as plain text for the preview.
    [property: Key(17)] string AudienceLabel = "Anyone with the code");
