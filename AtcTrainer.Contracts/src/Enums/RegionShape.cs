/*
 * Circle is member zero; the converter writes member names, not numbers.
 */
using System.Text.Json.Serialization;

namespace AtcTrainer.Contracts.Enums;

[JsonConverter(typeof(JsonStringEnumConverter<RegionShape>))]
public enum RegionShape
{
    Circle,
    Polygon,
    Line
}
