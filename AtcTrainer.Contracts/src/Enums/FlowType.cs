using System.Text.Json.Serialization;

namespace AtcTrainer.Contracts.Enums;

/// <summary>The four fixed aircraft flows a <see cref="Models.Session"/> can simulate. Fixed rather than data-driven because the simulation proper
/// keys entity-spawning and per-aircraft victory tracking on it; the editable parts of a flow (aircraft types, airlines, route, intervals)
/// live on the <see cref="Models.Session"/> as <see cref="Models.FlowSettings"/> instead.</summary>
[JsonConverter(typeof(JsonStringEnumConverter<FlowType>))]
public enum FlowType
{
    /// <summary>
    /// Serialized by name. Adding a member needs matching spawning and victory-tracking support in
    /// the simulation, because it keys on these values.
    /// </summary>
    Arrival,
    Departure,
    CivilCrossing,
    MilitaryCrossing
}
