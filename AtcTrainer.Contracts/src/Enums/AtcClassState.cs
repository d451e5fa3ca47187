using System.Text.Json.Serialization;

namespace AtcTrainer.Contracts.Enums;

/// <summary>Persisted lifecycle state of a class.</summary>
[JsonConverter(typeof(JsonStringEnumConverter<AtcClassState>))]
public enum AtcClassState
{
    /// <summary>
    /// Serialized as names, so renaming a member breaks stored and sent values.
    /// </summary>
    Concept,
    Active,
    Cancelled,
    Finished
}
