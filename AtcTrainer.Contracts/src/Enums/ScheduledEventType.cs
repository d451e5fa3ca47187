/*
 * Spawn is the only named member and also the default.
 */
using System.Text.Json.Serialization;

namespace AtcTrainer.Contracts.Enums;

[JsonConverter(typeof(JsonStringEnumConverter<ScheduledEventType>))]
public enum ScheduledEventType
{
    Spawn
}
