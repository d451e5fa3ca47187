using System.Diagnostics.CodeAnalysis;
using AtcTrainer.Contracts.Enums;
using MessagePack;

namespace AtcTrainer.Contracts.Scenarios;

/// <summary>
/// Full scenario with linked entities
/// </summary>
[MessagePackObject(AllowPrivate = true)]
[SuppressMessage("Maintainability", "MA0048:File name must match type name")]
public record ScenarioDto(
    [property: Key(0)]
    Guid Id,
    [property: Key(1)]
    Guid AreaId,
    [property: Key(2)]
    string AreaName,
    [property: Key(3)]
    string Name,
    [property: Key(4)]
    int DurationMinutes,
    [property: Key(5)]
    int? Seed,
    [property: Key(6)]
    OwnershipType OwnershipType,
    [property: Key(7)]
    string? OwnerOrganizationName,
    [property: Key(8)]
    bool IsBuiltIn,
    [property: Key(9)]
    bool CanEdit,
    [property: Key(10)]
    bool IsPublished,
    [property: Key(11)]
    bool CanPublish,
    [property: Key(12)]
    List<Guid> AircraftTypeIds,
    [property: Key(13)]
    List<string> AircraftTypeCodes,
    [property: Key(14)]
    List<Guid> RegionIds,
    [property: Key(15)]
    List<string> RegionNames,
    [property: Key(16)]
    List<Guid> AirlineIds,
    [property: Key(17)]
    List<string> AirlineIcaoCodes,
    [property: Key(18)]
    List<SpawnFlowDto> SpawnFlows,
    [property: Key(19)]
    List<ScheduledEventDto> ScheduledEvents,
    [property: Key(20)]
    bool IsCurated,
    [property: Key(21)]
    bool IsCuratedClone,
    [property: Key(22)]
    string? Version = null
) : IVersioned;
