using AtcTrainer.Contracts.Enums;
using AtcTrainer.Contracts.Scenarios;

namespace AtcTrainer.Web.Client.Shared;

/// <summary>
/// Derived summary facts for a scenario (mode badge, flow counts, estimated throughput), centralized so every
/// scenario card or editor can share the same logic.
/// </summary>
public static class ScenarioSummary
{
    /// <summary>The scenario's mode badge: Scripted if scheduled events exist but no generators, Mixed if both
    /// exist, Semi-random otherwise.</summary>
    public static string Mode(ScenarioDto s)
    {
        // Mode depends only on whether each list is non-empty, not on how many entries it has.
        var hasGenerators = s.SpawnFlows.Count > 0;
        var hasScheduledEvents = s.ScheduledEvents.Count > 0;
        return hasScheduledEvents
            ? hasGenerators ? "Mixed" : "Scripted"
            : "Semi-random";
    }

    /// <summary><see cref="Mode"/> plus an optional "(deterministic, seed N)" qualifier shown only when the
    /// scenario has a seed.</summary>
    public static string ModeLong(ScenarioDto s)
        => s.Seed is { } seed ? $"{Mode(s)} (deterministic, seed {seed})" : Mode(s);

    /// <summary>Mode-badge chip kind: 'purple' for Scripted, 'info' for every other mode.</summary>
    public static string ModeChipKind(ScenarioDto s)
        => Mode(s) is "Scripted" ? "purple" : "info";

    /// <summary>
    /// Counts generators of one flow type; zero when none match.
    /// </summary>
    public static int Flows(ScenarioDto s, FlowType type)
        => s.SpawnFlows.Count(f => f.FlowType == type);

    /// <summary>Estimated "~N aircraft / hour", derived and never stored: generator-rate throughput plus
    /// scripted-event throughput over the scenario's duration.</summary>
    public static int AircraftPerHour(ScenarioDto s)
    {
        // Flows with a non-positive interval are skipped to avoid dividing by zero; a 90 s
        // interval adds 3600 / 90 = 40 per hour.
        var flowsPerHour = s.SpawnFlows.Where(f => f.SpawnIntervalSeconds > 0)
            .Sum(f => 3600.0 / f.SpawnIntervalSeconds);
        // Scripted events are spread evenly across the duration: 12 events over 30 minutes gives
        // 12 × 60 / 30 = 24 per hour; a zero duration contributes nothing.
        var scriptedPerHour = s.DurationMinutes > 0
            ? s.ScheduledEvents.Count * 60.0 / s.DurationMinutes
            : 0;
        // For example 40 + 24 = 64; the combined total is rounded once, so fractions from several
        // sources are not lost.
        return (int)Math.Round(flowsPerHour + scriptedPerHour);
    }
}
