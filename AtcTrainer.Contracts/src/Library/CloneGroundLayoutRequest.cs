/*
 * Positional record whose only content is one airport Guid.
 */
using System;

namespace AtcTrainer.Contracts.Library;

public record CloneGroundLayoutRequest(Guid AirportId);
