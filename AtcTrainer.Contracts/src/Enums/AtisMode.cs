/*
 * Serialized by name; Fixed is member zero and the default value.
 */
using System.Text.Json.Serialization;

namespace AtcTrainer.Contracts.Enums;

[JsonConverter(typeof(JsonStringEnumConverter<AtisMode>))]
public enum AtisMode
{
    Fixed,
    Rotating,
    Real
}
