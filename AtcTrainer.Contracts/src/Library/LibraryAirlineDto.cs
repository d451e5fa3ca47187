/*
 * Positional record describing one library airline with publisher name, ownership flag, clone
 * count and a nullable update time.
 */
using System;

namespace AtcTrainer.Contracts.Library;

public record LibraryAirlineDto(
    Guid Id,
    string IcaoCode,
    string AirlineName,
    string PublishedByDisplayName,
    bool AlreadyOwned,
    int CloneCount,
    DateTimeOffset? UpdatedAtUtc,
    bool UpdateAvailable);
