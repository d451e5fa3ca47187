using System.Text.Json.Serialization;

namespace AtcTrainer.Contracts.Enums;

/// <summary>Which end of a <see cref="Procedures.Runway"/> an analysis or a <see cref="Sim.Runway"/>'s occupancy/wind asymmetry refers to.</summary>
[JsonConverter(typeof(JsonStringEnumConverter<RunwayEnd>))]
public enum RunwayEnd
{
    /// <summary>
    /// Starts at 1, so default(RunwayEnd) is 0, matches neither end, and serializes as the number
    /// 0.
    /// </summary>
    End1 = 1,
    End2 = 2
}
