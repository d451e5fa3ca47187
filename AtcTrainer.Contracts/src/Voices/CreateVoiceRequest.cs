/*
 * Holds four plain strings with no length or format limits declared.
 */
namespace AtcTrainer.Contracts.Voices;

public record CreateVoiceRequest(string Key, string DisplayName, string ModelUrl, string ConfigUrl);
