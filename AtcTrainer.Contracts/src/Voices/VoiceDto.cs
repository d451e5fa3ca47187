/*
 * Describes a voice with its optional model and config URLs and download state.
 */
using AtcTrainer.Contracts.Enums;

namespace AtcTrainer.Contracts.Voices;

public record VoiceDto(
    Guid Id,
    string Key,
    string DisplayName,
    string? ModelUrl,
    string? ConfigUrl,
    bool IsBuiltIn,
    VoiceDownloadStatus Status,
    string? Error,
    bool FilesPresent);
