/*
 * MessagePack record carrying a single boolean session setting under key zero.
 */
using MessagePack;

namespace AtcTrainer.Contracts.Simulation;

[MessagePackObject]
public record SessionSettingsDto(
    [property: Key(0)] bool AllowMultiSeatPerPosition);
