namespace AtcTrainer.Contracts.Library;

/// <summary>One page of a library kind: its rows and how many rows match the filters in all.</summary>
public record LibraryPage<T>(List<T> Items, int Total);
