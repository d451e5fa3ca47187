using System.Text.Json;
using System.Text.Json.Serialization;

namespace AtcTrainer.Contracts.Admin;

/// <summary>Runtime phraseology configuration: phrase templates keyed by entry slug.</summary>
public record PhraseologyConfigDto(
    Guid Id,
    JsonElement Config,
    string? Version = null) : IVersioned;

/// <summary>Replaces the in-use phraseology configuration.</summary>
public record UpdatePhraseologyConfigRequest(JsonElement Config);
