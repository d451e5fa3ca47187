using System.Text.Json.Serialization;

namespace AtcTrainer.Contracts.Capacity;

/// <summary>Coarse level of simulation load, driving the hub's real-time degradation.</summary>
[JsonConverter(typeof(JsonStringEnumConverter<CapacityLevel>))]
public enum CapacityLevel
{
    /// <summary>Every feature active.</summary>
    Normal,

    /// <summary>No text command input; only the button → action translation.</summary>
    ButtonOnly,

    /// <summary>Admin-only text commands; everyone else has buttons only, with them the pilot Frequency map (to choose a voice
    /// recipient), the text transcript, and speech recognition removed.</summary>
    Full
}

// Machine-readable so the client can match on it rather than the English text.
public static class CapacityMessages
{
    /// <summary>
    /// Clients match on these codes, so changing a value breaks existing clients.
    /// </summary>
    public const string VoiceUnavailableCode = "voice_unavailable";
    /// <summary>
    /// Same text as HubErrorCode.CapacityFull; change both together.
    /// </summary>
    public const string FullHubMessage = "capacity_full";
}

/// <summary>Admin control over capacity: let it decide from real load, or pin a level regardless.</summary>
[JsonConverter(typeof(JsonStringEnumConverter<CapacityOverride>))]
public enum CapacityOverride
{
    /// <summary>
    /// Auto lets real load pick the level; each Force value pins one CapacityLevel regardless of
    /// load.
    /// </summary>
    Auto,
    ForceNormal,
    ForceButtonOnly,
    ForceFull
}
