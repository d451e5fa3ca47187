using System.Text.Json.Serialization;

namespace AtcTrainer.Contracts.Enums;

/// <summary>Persisted spec state for feature 45 class lifecycle.</summary>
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
