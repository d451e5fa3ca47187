/*
 * Bundles simulation time, tick count, aircraft and conflicts into one snapshot that MessagePack
 * can serialize.
 */
using MessagePack;

namespace AtcTrainer.Contracts.Simulation;

/// <summary>
/// The integer keys fix each field's place in the serialized form, so renumbering them breaks
/// reading of previously written data.
/// </summary>
[MessagePackObject]
public record SimulationSnapshotDto(
    [property: Key(0)] double SimTime,
    [property: Key(1)] int TickCount,
    [property: Key(2)] List<AircraftSnapshotDto> Aircraft,
    [property: Key(3)] List<ConflictSnapshotDto> Conflicts);
