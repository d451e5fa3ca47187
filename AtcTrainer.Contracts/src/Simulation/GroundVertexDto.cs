/*
 * Holds one ground point as a latitude and longitude pair.
 */
namespace AtcTrainer.Contracts.Simulation;

public record GroundVertexDto(double Lat, double Lon);
