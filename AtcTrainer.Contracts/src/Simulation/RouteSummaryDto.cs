/*
 * Pairs a route's name with a list of waypoint snapshots.
 */
namespace AtcTrainer.Contracts.Simulation;

public record RouteSummaryDto(string Name, List<RouteWaypointSnapshotDto> Waypoints);
