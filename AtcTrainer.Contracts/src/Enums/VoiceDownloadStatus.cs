using System.Text.Json.Serialization;

namespace AtcTrainer.Contracts.Enums;

/// <summary>Status of an application's <see cref="Models.VoiceDownload"/>: whether the configured TTS engine is actually present at
/// the configured key. <see cref="Ready"/> is also the catch-all for an application with no <c>VoiceDownload</c> row at all — only
/// the voice-download endpoints' PUT/DELETE ever create one.</summary>
[JsonConverter(typeof(JsonStringEnumConverter<VoiceDownloadStatus>))]
public enum VoiceDownloadStatus
{
    /// <summary>
    /// Serialized by name. Pending is the numeric default, but a missing row is read as Ready, not
    /// Pending.
    /// </summary>
    Pending,
    Downloading,
    Ready,
    Failed
}
