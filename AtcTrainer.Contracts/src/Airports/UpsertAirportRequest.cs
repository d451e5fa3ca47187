using System.ComponentModel.DataAnnotations;

namespace AtcTrainer.Contracts.Airports;

/// <summary>
/// Admin/builder upsert request for an airport + its runways.
/// <para>
/// - Runway has <see cref="UpsertRunwayRequest.Id"/> != null: identifies an existing runway.
/// - Runway has <see cref="UpsertRunwayRequest.Id"/> == null: a new runway.
/// </para>
/// </summary>
public record UpsertAirportRequest([property: Required]
Guid AreaId, [property: Required]
[property: StringLength(4, MinimumLength = 2)]
string Icao, [property: StringLength(3)]
string? Iata, [property: Required]
[property: StringLength(200)]
string Name, [property: StringLength(100)]
string? City, [property: StringLength(100)]
string? Country, [property: Range(-90, 90)]
double Latitude, [property: Range(-180, 180)]
double Longitude, [property: Range(-1500, 30000)]
double? ElevationFt, bool MakeBuiltIn,
    // Entries WITH an Id refer to existing runways; entries WITHOUT an Id are new.
    List<UpsertRunwayRequest> Runways, bool MakeCurated = false);
