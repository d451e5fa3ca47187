/*
 * Immutable record holding one sequenced, named region point whose coordinates may be absent.
 */
namespace AtcTrainer.Contracts.Library;

public record LibraryRegionPointPreviewDto(
    int Sequence,
    string Name,
    double? Latitude,
    double? Longitude);
