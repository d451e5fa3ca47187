/*
 * Positional record describing a library ground layout by source airport, shape count, source kind
 * enum and attribution text.
 */
using System;
using AtcTrainer.Contracts.Enums;

namespace AtcTrainer.Contracts.Library;

/// <summary>
/// Records compare by value, so two instances with equal fields are equal.
/// </summary>
public record LibraryGroundLayoutDto(
    Guid Id,
    string Name,
    string SourceAirportIcao,
    int ShapeCount,
    GroundLayoutSource SourceKind,
    string SourceAttribution,
    string PublishedByDisplayName,
    bool AlreadyOwned,
    int CloneCount,
    DateTimeOffset? UpdatedAtUtc,
    bool UpdateAvailable);
