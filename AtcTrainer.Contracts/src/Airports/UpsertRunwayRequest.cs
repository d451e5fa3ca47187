using System.ComponentModel.DataAnnotations;
using AtcTrainer.Contracts.Enums;

namespace AtcTrainer.Contracts.Airports;

/// <summary>
/// Runway identity for upsert.
/// - <see cref="Id"/> != null: an existing runway row.
/// - <see cref="Id"/> == null: a fresh runway row.
/// </summary>
public record UpsertRunwayRequest(Guid? Id, [property: Required]
[property: StringLength(3, MinimumLength = 1)]
string End1Designator, [property: Range(-90, 90)]
double End1ThresholdLat, [property: Range(-180, 180)]
double End1ThresholdLon, [property: Range(108d, 112d)]
double? End1IlsFrequencyMhz, [property: StringLength(3)]
string? End2Designator, [property: Range(-90, 90)]
double? End2ThresholdLat, [property: Range(-180, 180)]
double? End2ThresholdLon, [property: Range(108d, 112d)]
double? End2IlsFrequencyMhz, [property: Range(0, 200)]
double? WidthM, RunwaySurface Surface, RunwayEdgeLighting EdgeLighting, bool HasCenterlineLighting);
