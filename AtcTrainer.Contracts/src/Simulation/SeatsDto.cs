/*
 * Serializable record that pairs string keys with optional Guids and keeps a Guid-to-name lookup
 * alongside.
 */
using System;
using System.Collections.Generic;
using MessagePack;

namespace AtcTrainer.Contracts.Simulation;

[MessagePackObject]
public record SeatsDto(
	[property: Key(0)] Dictionary<string, Guid?> Seats,
	[property: Key(1)] Dictionary<Guid, string> DisplayNames);
