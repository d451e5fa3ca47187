/*
 * Five route kinds serialized by name, so reordering members keeps JSON values stable.
 */
using System.Text.Json.Serialization;

namespace AtcTrainer.Contracts.Enums;

[JsonConverter(typeof(JsonStringEnumConverter<RouteType>))]
public enum RouteType
{
    Departure,
    Arrival,
    Crossing,
    Approach,
    GoAround
}
