/*
 * Record types describing scenario upsert requests and scheduled event results, with
 * DataAnnotations attributes bounding the string lengths, numeric ranges and list sizes that
 * validation checks. A scenario request nests spawn flow and scheduled event requests, while the
 * event record carries each referenced id beside its display name.
 */
using System.ComponentModel.DataAnnotations;
using AtcTrainer.Contracts.Enums;

namespace AtcTrainer.Contracts.Scenarios;

/// <summary>
/// Request to create or update a scenario. Each list is capped by MaxLength with the constants in
/// the body (100 linked ids, 50 flows, 2000 events).
/// </summary>
public record UpsertScenarioRequest(
    Guid AreaId,
    [property: Required, StringLength(100)] string Name,
    [property: Range(1, 1440)] int DurationMinutes,
    int? Seed,
    bool MakeBuiltIn,
    [property: MaxLength(UpsertScenarioRequest.MaxLinkedIds)] List<Guid> AircraftTypeIds,
    [property: MaxLength(UpsertScenarioRequest.MaxLinkedIds)] List<Guid> RegionIds,
    [property: MaxLength(UpsertScenarioRequest.MaxLinkedIds)] List<Guid> AirlineIds,
    [property: MaxLength(UpsertScenarioRequest.MaxSpawnFlows)] List<UpsertSpawnFlowRequest> SpawnFlows,
    [property: MaxLength(UpsertScenarioRequest.MaxScheduledEvents)] List<UpsertScheduledEventRequest> ScheduledEvents = null!,
    bool MakeCurated = false)
{
    /// <summary>
    /// These are const so the MaxLength attributes above can take them as compile-time arguments.
    /// </summary>
    public const int MaxSpawnFlows = 50;
    public const int MaxScheduledEvents = 2000;
    public const int MaxLinkedIds = 100;
}

/// <summary>
/// A MaxAircraft or Priority of 0 passes validation, because both ranges start at zero.
/// </summary>
public record UpsertSpawnFlowRequest(
    Guid RouteId,
    [property: Required, StringLength(50)] string Name,
    FlowType FlowType,
    [property: Range(1, 3600)] int SpawnIntervalSeconds,
    [property: Range(0, 100)] int MaxAircraft,
    [property: Range(0, 100)] int Priority,
    Guid? ContinuationRouteId = null);

/// <summary>
/// Route and aircraft type appear both as ids and as readable names, with the continuation route
/// name optional like its id.
/// </summary>
public record ScheduledEventDto(
    Guid Id,
    int TriggerTimeSeconds,
    Guid RouteId,
    string RouteName,
    RouteType RouteType,
    Guid AircraftTypeId,
    string AircraftTypeCode,
    string CallsignOverride,
    Guid? ContinuationRouteId = null,
    string ContinuationRouteName = null);
