/*
 * One cheatsheet entry: a category, an action, its trigger strings and an example sentence.
 */
namespace AtcTrainer.Contracts.Admin;

public record PhraseologyCheatsheetEntryDto(
    string Category,
    string Action,
    List<string> Triggers,
    string ExampleSentence);
