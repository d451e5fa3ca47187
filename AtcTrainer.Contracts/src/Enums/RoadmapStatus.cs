/*
 * Two states only; JSON carries Open or Implemented as text.
 */
using System.Text.Json.Serialization;

namespace AtcTrainer.Contracts.Enums;

[JsonConverter(typeof(JsonStringEnumConverter<RoadmapStatus>))]
public enum RoadmapStatus
{
    Open,
    Implemented
}
