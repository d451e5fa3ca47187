/*
 * Airport preview record holding identity, coordinates as doubles, and a mutable runway list built
 * from the airports contract's RunwayDto.
 */
using System;
using System.Collections.Generic;
using AtcTrainer.Contracts.Airports;

namespace AtcTrainer.Contracts.Library;

public record LibraryAirportPreviewDto(
    Guid Id,
    string Icao,
    string Name,
    double Latitude,
    double Longitude,
    List<RunwayDto> Runways);
