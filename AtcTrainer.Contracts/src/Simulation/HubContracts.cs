/*
 * Gathers the fixed strings and the one integer that both ends of the simulation hub must agree
 * on: protocol version, its query key and hub path, join decision statuses, method names clients
 * invoke, handler names the server calls, and error codes. The classes hold only constants and
 * share no state. Calls and replies are matched on these exact strings, so renaming a method or
 * handler without changing it here breaks dispatch at run time, not at compile time.
 */
namespace AtcTrainer.Contracts.Simulation;

/// <summary>Named contract version for connection mismatch UX; the same integer still rides each hub payload as before.</summary>
public static class SimulationProtocol
{
    /// <summary>
    /// Plain integer; a client built with any other value is on a different protocol revision.
    /// </summary>
    public const int Version = 6;

    /// <summary>
    /// Query-string key; renaming it breaks clients that still send the old key.
    /// </summary>
    public const string QueryParameter = "protocol";

    /// <summary>
    /// Relative hub URL, leading slash included; the server mapping and the client connection must
    /// use the same string.
    /// </summary>
    public const string HubPath = "/hubs/simulation";
}

/// <summary>
/// Lowercase wire values for a join outcome; compare against these strings, not the member names.
/// </summary>
public static class JoinDecisionStatus
{
    public const string Pending = "pending";
    public const string Admitted = "admitted";
    public const string Denied = "denied";
    public const string Banned = "banned";
    public const string Expired = "expired";
}

/// <summary>
/// Each value equals its constant's name, so renaming a server method means changing the string
/// here too.
/// </summary>
public static class HubMethods
{
    /// <summary>
    /// The Async suffix is part of this wire name, as in the three other Async entries below.
    /// </summary>
    public const string ResumeSessionAsync = "ResumeSessionAsync";
    public const string CreateSession = "CreateSession";
    public const string CreateSessionFromAssignment = "CreateSessionFromAssignment";
    public const string JoinSession = "JoinSession";
    public const string StopSession = "StopSession";
    public const string EndSession = "EndSession";
    public const string SetJoinPolicy = "SetJoinPolicy";
    public const string RotateJoinCode = "RotateJoinCode";
    public const string RequestJoin = "RequestJoin";
    public const string CancelJoinRequest = "CancelJoinRequest";
    public const string ResolveJoinRequest = "ResolveJoinRequest";
    public const string RemoveParticipant = "RemoveParticipant";
    public const string SetAudience = "SetAudience";
    public const string BlockUserPermanently = "BlockUserPermanently";
    public const string ReportParticipant = "ReportParticipant";
    public const string ReleaseSeatOf = "ReleaseSeatOf";
    public const string GetAccess = "GetAccess";
    public const string CreateInvite = "CreateInvite";
    public const string RevokeInvite = "RevokeInvite";
    public const string CreateInviteForUser = "CreateInviteForUser";
    public const string RevokeAllInvites = "RevokeAllInvites";
    public const string RedeemInvite = "RedeemInvite";
    public const string RelayVoiceSignal = "RelayVoiceSignal";
    public const string GetIceServers = "GetIceServers";
    public const string ReportPeerVoice = "ReportPeerVoice";
    public const string TakePosition = "TakePosition";
    public const string ReleasePosition = "ReleasePosition";
    /// <summary>
    /// From here through ContactGround, each aircraft instruction has its own invoked name rather
    /// than one generic command method.
    /// </summary>
    public const string SetTargetAltitude = "SetTargetAltitude";
    public const string SetExpediteTarget = "SetExpediteTarget";
    public const string StopClimb = "StopClimb";
    public const string SetTargetHeading = "SetTargetHeading";
    public const string SetTargetSpeed = "SetTargetSpeed";
    public const string ResumeLnav = "ResumeLnav";
    public const string SetController = "SetController";
    public const string SetWaypoint = "SetWaypoint";
    public const string ClearApproach = "ClearApproach";
    public const string ClearedIlsRunway = "ClearedIlsRunway";
    public const string HoldShort = "HoldShort";
    public const string LineUpAndWait = "LineUpAndWait";
    public const string ClearedForTakeoff = "ClearedForTakeoff";
    public const string ClearedToLand = "ClearedToLand";
    public const string GoAround = "GoAround";
    public const string ContactGround = "ContactGround";
    public const string SubmitVoiceCommandAsync = "SubmitVoiceCommandAsync";
    public const string SubmitCommsTransmissionAsync = "SubmitCommsTransmissionAsync";
    public const string AnswerPhoneCallAsync = "AnswerPhoneCallAsync";
    public const string SetAtisAirport = "SetAtisAirport";
    public const string SetAtisMode = "SetAtisMode";
    public const string SetAtisRotationMinutes = "SetAtisRotationMinutes";
    public const string UpdateSessionSettings = "UpdateSessionSettings";
    public const string UpdateSimConfig = "UpdateSimConfig";
    public const string SetRunning = "SetRunning";
}

/// <summary>
/// Handler names clients register for server-sent messages; again each value matches its constant
/// name exactly.
/// </summary>
public static class HubClientMethods
{
    public const string ReceiveSnapshot = "ReceiveSnapshot";
    public const string ReceiveSeats = "ReceiveSeats";
    public const string ReceiveSessionSettings = "ReceiveSessionSettings";
    public const string ReceiveSimConfig = "ReceiveSimConfig";
    public const string ReceiveRunningState = "ReceiveRunningState";
    public const string ReceiveAnnouncement = "ReceiveAnnouncement";
    public const string ReceiveIncomingCall = "ReceiveIncomingCall";
    public const string ReceiveAtis = "ReceiveAtis";
    public const string ReceiveCapacity = "ReceiveCapacity";
    public const string ReceiveProtocolMismatch = "ReceiveProtocolMismatch";
    public const string ReceiveAccess = "ReceiveAccess";
    public const string ReceiveJoinRequest = "ReceiveJoinRequest";
    public const string ReceiveJoinDecision = "ReceiveJoinDecision";
    public const string ReceiveRemoved = "ReceiveRemoved";
    public const string ReceiveAuthority = "ReceiveAuthority";
    public const string ReceiveVoiceSignal = "ReceiveVoiceSignal";
}

/// <summary>
/// Values here do not always match names, as with NotAuthenticated and CommandRejected, so clients
/// must match on the value.
/// </summary>
public static class HubErrorCode
{
    public const string Invalid = "invalid";
    public const string NotFound = "not_found";
    public const string Forbidden = "forbidden";
    /// <summary>
    /// Sent as unauthenticated.
    /// </summary>
    public const string NotAuthenticated = "unauthenticated";
    public const string LimitReached = "limit_reached";
    public const string Throttled = "throttled";
    /// <summary>
    /// Sent as rejected.
    /// </summary>
    public const string CommandRejected = "rejected";
    public const string Banned = "banned";
    public const string Audience = "audience";
    public const string Locked = "locked";
    public const string ApprovalRequired = "approval_required";
    public const string TooManyPending = "too_many_pending";
    /// <summary>
    /// Same text as CapacityMessages.FullHubMessage; changing only one makes the two codes diverge.
    /// </summary>
    public const string CapacityFull = "capacity_full";
}
