/*
 * Serialized by name; BuiltIn is member zero and the default value.
 */
using System.Text.Json.Serialization;

namespace AtcTrainer.Contracts.Enums;

[JsonConverter(typeof(JsonStringEnumConverter<OwnershipType>))]
public enum OwnershipType
{
    BuiltIn,
    User,
    Organization
}
