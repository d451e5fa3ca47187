/*
 * Four functions serialized by name; Nav is the zero default.
 */
using System.Text.Json.Serialization;

namespace AtcTrainer.Contracts.Enums;

[JsonConverter(typeof(JsonStringEnumConverter<WaypointFunction>))]
public enum WaypointFunction
{
    Nav,
    Virtual,
    Region,
    Runway
}
