/*
 * Three line styles, read and written as names in JSON.
 */
using System.Text.Json.Serialization;

namespace AtcTrainer.Contracts.Enums;

[JsonConverter(typeof(JsonStringEnumConverter<RegionLineStyle>))]
public enum RegionLineStyle
{
    Solid,
    Dashed,
    Dotted
}
