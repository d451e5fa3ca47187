/*
 * JSON uses member names; Anyone is member zero, the enum's default.
 */
using System.Text.Json.Serialization;

namespace AtcTrainer.Contracts.Enums;

[JsonConverter(typeof(JsonStringEnumConverter<JoinAudience>))]
public enum JoinAudience
{
    Anyone,
    Organization,
    Class
}
