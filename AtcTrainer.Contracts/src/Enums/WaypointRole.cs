/*
 * Eleven roles written to JSON by name, so renaming one changes the value on the wire.
 */
using System.Text.Json.Serialization;

namespace AtcTrainer.Contracts.Enums;

[JsonConverter(typeof(JsonStringEnumConverter<WaypointRole>))]
public enum WaypointRole
{
    Enroute,
    Vector,
    Iaf,
    Runway,
    Entry,
    Exit,
    Faf,
    Hold,
    Transition,
    MissedApproach,
    RadarVectors
}
