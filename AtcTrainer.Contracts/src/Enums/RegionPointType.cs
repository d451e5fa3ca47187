/*
 * Waypoint is member zero and the default; JSON carries member names.
 */
using System.Text.Json.Serialization;

namespace AtcTrainer.Contracts.Enums;

[JsonConverter(typeof(JsonStringEnumConverter<RegionPointType>))]
public enum RegionPointType
{
    Waypoint,
    Airport,
    Runway
}
