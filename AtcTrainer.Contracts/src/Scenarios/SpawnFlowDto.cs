using MessagePack;
using AtcTrainer.Contracts.Enums;

namespace AtcTrainer.Contracts.Scenarios;

/// <summary>
/// Spawn flow DTO
/// </summary>
[MessagePackObject(AllowPrivate = true)]
public record SpawnFlowDto(
    [property: Key(0)] Guid Id,
    [property: Key(1)] Guid RouteId,
    [property: Key(2)] string RouteName,
    [property: Key(3)] string Name,
    [property: Key(4)] FlowType FlowType,
    [property: Key(5)] int SpawnIntervalSeconds,
    [property: Key(6)] int MaxAircraft,
    [property: Key(7)] int Priority,
    [property: Key(8)] Guid? ContinuationRouteId = null,
    [property: Key(9)] string? ContinuationRouteName = null
);
