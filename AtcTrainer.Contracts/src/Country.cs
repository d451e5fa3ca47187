/*
 * Holds a region code and a name as a record compared by value.
 */
namespace AtcTrainer.Contracts;

public record Country(string RegionCode, string Name);
