/*
 * Defines the request for adding or updating a scheduled spawn event, and a scenario preview
 * result listing spawns by sim time, suppressed spawns with reasons, and aircraft-pair conflicts.
 */
using System.ComponentModel.DataAnnotations;

namespace AtcTrainer.Contracts.Scenarios;

public record UpsertScheduledEventRequest(
    [property: Range(0, 86400)] int TriggerTimeSeconds,
    Guid RouteId,
    Guid AircraftTypeId,
    [property: StringLength(10)] string? CallsignOverride,
    Guid? ContinuationRouteId = null);

public record ScenarioPreviewResultDto(
    List<PreviewSpawnDto> Spawns,
    List<PreviewSuppressedSpawnDto> SuppressedSpawns,
    List<PreviewConflictDto> Conflicts);

public record PreviewSpawnDto(
    double SimTimeSec,
    string Callsign,
    string? FlowName,
    string? FlowType,
    string Origin,
    string Destination);

public record PreviewSuppressedSpawnDto(
    int TriggerTimeSeconds,
    string RouteName,
    string Reason);

public record PreviewConflictDto(
    double SimTimeSec,
    string Ac1,
    string Ac2,
    string Kind);
