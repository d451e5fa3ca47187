namespace AtcTrainer.Contracts.Admin;

/// <summary>Bounded ICAO phraseology reference served to the Trainer.</summary>
public record PhraseologyCheatsheetDto(List<PhraseologyCheatsheetEntryDto> Entries, string MilitaryNote);
