using AtcTrainer.Contracts.Enums;

namespace AtcTrainer.Contracts.Library;

/// <summary>Lightweight route summary for library browse and search results.</summary>
public record LibraryRouteDto(
    Guid Id,
    string Name,
    RouteType RouteType,
    int LegCount,
    string SourceAreaName,
    Guid? AirportId,
    string? AirportIcao,
    string? PublishedByDisplayName,
    bool AlreadyOwned,
    int CloneCount,
    DateTimeOffset? UpdatedAtUtc,
    bool UpdateAvailable);

/// <summary>Request to clone a library route into a selected area.</summary>
public record CloneRouteRequest(Guid AreaId);
