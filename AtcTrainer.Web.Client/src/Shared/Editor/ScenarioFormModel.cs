/*
 * Holds a scenario in an editable shape and converts it back and forth. From copies a ScenarioDto
 * in, turning Guid ids into strings, null continuation routes into "" and sorting scheduled events
 * by trigger time. ToRequest parses those strings back into Guids to build an
 * UpsertScenarioRequest. It takes its events from the caller rather than from ScheduledEvents, so
 * callers are expected to pass a list from SortedScheduledEvents. TimeText on each event lets the
 * form edit trigger times as minutes and seconds over the stored seconds value.
 */
using System.ComponentModel.DataAnnotations;
using AtcTrainer.Contracts.Enums;
using AtcTrainer.Contracts.Scenarios;

namespace AtcTrainer.Web.Client.Shared.Editor;

// Mutable edit buffer for a scenario. Guid references are held as strings
// so the form can bind them to selects.

public sealed class ScenarioFormModel : IOwnershipFlags
{
    [Required]
    public Guid AreaId { get; set; }

    [Required]
    public string Name { get; set; } = "";

    public int DurationMinutes { get; set; } = 45;

    public int? Seed { get; set; }

    public List<SpawnFlowFormModel> SpawnFlows { get; set; } = new();

    public List<ScheduledEventFormModel> ScheduledEvents { get; set; } = new();

    public HashSet<string> AircraftTypeIds { get; set; } = new();
    public HashSet<string> AirlineIds { get; set; } = new();
    public HashSet<string> RegionIds { get; set; } = new();

    public bool MakeBuiltIn { get; set; }
    public bool MakeCurated { get; set; }

    /// <summary>
    /// A curated DTO loads with MakeBuiltIn false and MakeCurated true, so this method never sets
    /// both flags together.
    /// </summary>
    public static ScenarioFormModel From(ScenarioDto s) => new()
    {
        AreaId = s.AreaId,
        Name = s.Name,
        DurationMinutes = s.DurationMinutes,
        Seed = s.Seed,
        MakeBuiltIn = s.IsBuiltIn && !s.IsCurated,
        MakeCurated = s.IsCurated,
        SpawnFlows = s.SpawnFlows.Select(f => new SpawnFlowFormModel
        {
            RouteId = f.RouteId.ToString(),
            Name = f.Name,
            FlowType = f.FlowType,
            SpawnIntervalSeconds = f.SpawnIntervalSeconds,
            MaxAircraft = f.MaxAircraft,
            Priority = f.Priority,
            ContinuationRouteId = f.ContinuationRouteId?.ToString() ?? ""
        }).ToList(),
        ScheduledEvents = s.ScheduledEvents.OrderBy(e => e.TriggerTimeSeconds)
            .Select(e => new ScheduledEventFormModel
            {
                TriggerTimeSeconds = e.TriggerTimeSeconds,
                RouteId = e.RouteId.ToString(),
                AircraftTypeId = e.AircraftTypeId.ToString(),
                CallsignOverride = e.CallsignOverride,
                ContinuationRouteId = e.ContinuationRouteId?.ToString() ?? ""
            }).ToList(),
        AircraftTypeIds = s.AircraftTypeIds.Select(id => id.ToString()).ToHashSet(),
        AirlineIds = s.AirlineIds.Select(id => id.ToString()).ToHashSet(),
        RegionIds = s.RegionIds.Select(id => id.ToString()).ToHashSet()
    };

    /// <summary>
    /// Returns a new list and leaves ScheduledEvents as it is; OrderBy is stable, so events with
    /// equal trigger times keep their current relative order.
    /// </summary>
    public List<ScheduledEventFormModel> SortedScheduledEvents() =>
        ScheduledEvents.OrderBy(e => e.TriggerTimeSeconds).ToList();

    /// <summary>
    /// Guid.Parse throws on any set entry that is not a Guid, whereas route and aircraft-type
    /// fields fall back to Guid.Empty and continuation fields to null. A blank or whitespace-only
    /// callsign is sent as null; any other callsign is trimmed.
    /// </summary>
    public UpsertScenarioRequest ToRequest(
        IReadOnlyList<ScheduledEventFormModel> sortedScheduledEvents) => new(
        AreaId, Name, DurationMinutes, Seed, MakeBuiltIn,
        AircraftTypeIds.Select(Guid.Parse).ToList(),
        RegionIds.Select(Guid.Parse).ToList(),
        AirlineIds.Select(Guid.Parse).ToList(),
        SpawnFlows.Select(f => new UpsertSpawnFlowRequest(
            Guid.TryParse(f.RouteId, out var r) ? r : Guid.Empty,
            f.Name, f.FlowType,
            f.SpawnIntervalSeconds, f.MaxAircraft, f.Priority,
            Guid.TryParse(f.ContinuationRouteId, out var c) ? c : null)).ToList(),
        sortedScheduledEvents.Select(e => new UpsertScheduledEventRequest(
            e.TriggerTimeSeconds,
            Guid.TryParse(e.RouteId, out var r) ? r : Guid.Empty,
            Guid.TryParse(e.AircraftTypeId, out var t) ? t : Guid.Empty,
            string.IsNullOrWhiteSpace(e.CallsignOverride) ? null : e.CallsignOverride.Trim(),
            Guid.TryParse(e.ContinuationRouteId, out var c) ? c : null)).ToList(),
        MakeCurated);

    // Inserts a blank event and re-sorts the list by trigger time.
    public void InsertScheduledEvent(int index)
    {
        // An index past the end is clamped to Count, which appends. The new event triggers at 0
        // seconds, so after the sort it moves ahead of every later event and lands behind only
        // earlier zero-second ones, whatever index was given.
        ScheduledEvents.Insert(Math.Min(index, ScheduledEvents.Count),
            new ScheduledEventFormModel());
        // Replaces the list instance rather than sorting in place.
        ScheduledEvents = SortedScheduledEvents();
    }
}

public sealed class SpawnFlowFormModel
{
    public string RouteId { get; set; } = "";
    public string Name { get; set; } = "";
    public FlowType FlowType { get; set; }
    public int SpawnIntervalSeconds { get; set; } = 300;
    public int MaxAircraft { get; set; } = 3;
    public int Priority { get; set; } = 1;
    public string ContinuationRouteId { get; set; } = "";
}

public sealed class ScheduledEventFormModel
{
    public int TriggerTimeSeconds { get; set; }

    // "m:ss" text projection of TriggerTimeSeconds — the form edits times in
    // M:SS (54:00 reads faster than 3240s); canonical storage and the DTO
    // stay in seconds. Bad input keeps the previous value; negatives clamp
    // to 0.
    public string TimeText
    {
        // 3240 seconds shows as "54:00" and 75 seconds shows as "1:15".
        get => $"{TriggerTimeSeconds / 60}:{TriggerTimeSeconds % 60:D2}";
        set
        {
            // "1:30" and "90" both give 90 seconds, and the seconds part is not range-checked, so
            // "1:75" gives 135. "-1:30" computes -30 and clamps to 0. "1:2:3" splits into three
            // parts and is not a plain integer, so the value stays unchanged.
            var parts = value.Split(':');
            if (parts.Length == 2 && int.TryParse(parts[0], out var m)
                && int.TryParse(parts[1], out var s))
                TriggerTimeSeconds = Math.Max(0, m * 60 + s);
            else if (int.TryParse(value, out var raw))
                TriggerTimeSeconds = Math.Max(0, raw);
        }
    }

    public string RouteId { get; set; } = "";
    public string AircraftTypeId { get; set; } = "";
    public string? CallsignOverride { get; set; }
    public string ContinuationRouteId { get; set; } = "";
}
