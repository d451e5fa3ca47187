// AtcTrainer.Contracts.Ground/GroundShapeDtos — wire DTOs for airport ground geometry.

namespace AtcTrainer.Contracts.Ground;

/// <summary>A single (lat, lon) vertex.</summary>
public record GroundVertex(double Lat, double Lon);
