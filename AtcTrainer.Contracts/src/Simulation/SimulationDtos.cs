using MessagePack;

namespace AtcTrainer.Contracts.Simulation;

/// <summary>
/// Only this record carries MessagePack keys; the key numbers fix the wire order, so never renumber
/// or reuse one, and append new fields with the next key.
/// </summary>
[MessagePackObject]
public record ConflictSnapshotDto(
    [property: Key(0)] string Id,
    [property: Key(1)] string Ac1,
    [property: Key(2)] string Ac2,
    [property: Key(3)] double HorizontalNm,
    [property: Key(4)] double VerticalFt,
    [property: Key(5)] string Severity);

/// <summary>
/// Audio for a single recipient's hearing radius line. ADR-031 — a non-emergency
/// BackSep hit broadcasts each recipient's own line on the conflict's frequency.
/// </summary>
public record AnnouncementDto(byte[] AudioWav, string Text, string ListenerPosition);

/// <summary>
/// Ringing indicator on the recipient side of an in-progress outbound call (ADR-014).
/// Carries the caller's label, the listening positions and the TTS greeting audio.
/// </summary>
public record IncomingCallDto(
    string FromLabel,
    List<string> ListenerPositions,
    byte[] GreetingAudioWav,
    string GreetingText);

/// <summary>
/// Optional parameters go last, so new ones stay defaulted and existing callers keep compiling.
/// </summary>
public record VoiceCommandResultDto(
    bool Success,
    string Transcript,
    string ErrorMessage,
    string ReadbackText,
    byte[] ReadbackAudioWav,
    string? Callsign = null,
    string? ErrorCode = null);

/// <summary>
/// One WebRTC voice signaling message, routed position-to-position on its frequency.
/// Kind is one of <see cref="VoiceSignalKinds"/>; Payload is JSON per Kind.
/// </summary>
public record VoiceSignalDto(Guid FromUserId, string Kind, string Payload);

/// <summary>
/// WebRTC ICE server (STUN/TURN) handed to the client at JoinSession.
/// </summary>
public record IceServerDto(string[] Urls, string? Username, string? Credential);

/// <summary>
/// Well-known voice signaling kinds.
/// </summary>
public static class VoiceSignalKinds
{
    /// <summary>
    /// These strings go over the wire and must match the client's values.
    /// </summary>
    public const string Offer = "offer";
    public const string Answer = "answer";
    public const string Candidate = "candidate";
    public const string Hangup = "hangup";

    /// <summary>
    /// Matching is exact and case-sensitive, so "Offer" or " offer" is rejected; a null kind also
    /// returns false. Add any new constant here too, or its messages will fail validation.
    /// </summary>
    public static bool IsValid(string kind) =>
        kind == Offer || kind == Answer || kind == Candidate || kind == Hangup;
}
