using System.Text.Json.Serialization;

namespace AtcTrainer.Contracts.Enums;

/// <summary>How a session admits participants beyond the initial seats: no one new (<see cref="Locked"/>), through a join code / link
/// (<see cref="Open"/>), or by host approval (<see cref="Ask"/>). Live mutable session state.</summary>
[JsonConverter(typeof(JsonStringEnumConverter<JoinPolicy>))]
public enum JoinPolicy
{
    /// <summary>
    /// Serialized by name. Member order is not the documented order, so nothing should rely on
    /// numeric values.
    /// </summary>
    Open,
    Ask,
    Locked
}
