namespace AtcTrainer.Contracts.Library;

/// <summary>
/// The distinct values of each filterable field of one library kind, keyed by the field's name,
/// with how many rows carry each value.
/// </summary>
public record LibraryFacetsDto(Dictionary<string, List<LibraryFacetValueDto>> Facets);

public record LibraryFacetValueDto(string Value, int Count);
