/*
 * Positional records carry airport, ATIS weather, seat and aircraft speed data, and compare by
 * value.
 */
using System;

namespace AtcTrainer.Contracts.Simulation;

public record AtisAirportOptionDto(string Icao, string Name);

/// <summary>
/// Callers that omit the last two arguments get a 20-minute rotation and Fixed mode.
/// </summary>
public record AtisDto(
    string AirportIcao,
    string InfoLetter,
    double QnhHpa,
    double WindDirectionDeg,
    double WindSpeedKt,
    DateTimeOffset GeneratedAtUtc,
    bool IsRealData,
    bool IsFallbackData,
    int RotationMinutes = 20,
    AtcTrainer.Contracts.Enums.AtisMode Mode = AtcTrainer.Contracts.Enums.AtisMode.Fixed);

public record SeatDefinitionDto(string SeatName, string Family, string TelephonyName);

public record AircraftTypePerformanceDto(string Code, double MaxSpeedKt);
