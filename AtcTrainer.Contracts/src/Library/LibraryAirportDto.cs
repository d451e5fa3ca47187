namespace AtcTrainer.Contracts.Library;

/// <summary>Lightweight airport summary for library browse and search results.</summary>
public record LibraryAirportDto(
    Guid Id,
    string Icao,
    string? Iata,
    string Name,
    string? City,
    string? Country,
    Guid AreaId,
    string AreaName,
    int RunwayCount,
    string? PublishedByDisplayName,
    bool AlreadyOwned,
    int CloneCount,
    DateTimeOffset? UpdatedAtUtc,
    bool UpdateAvailable);

/// <summary>Request to clone a library airport into a selected area.</summary>
public record CloneAirportRequest(Guid AreaId);
