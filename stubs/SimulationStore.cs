// Stand-in server: the simulation part of the store. The hub records each session here; the
// history, replay and collaborator routes read these records.
namespace AtcTrainer.Stubs;

/// <summary>What the stand-in hub recorded of one session.</summary>
public sealed class StubSessionRecord
{
    public Guid Id { get; init; } = Guid.NewGuid();
    public Guid OwnerId { get; init; }
    public Guid? ScenarioId { get; init; }
    public string ScenarioName { get; init; } = "";
    public Guid? AssignmentScenarioId { get; init; }
    public DateTimeOffset StartedAt { get; init; } = DateTimeOffset.UtcNow;
    public DateTimeOffset? EndedAt { get; set; }
    /// <summary>Everyone who took part, the owner included.</summary>
    public List<Guid> ParticipantIds { get; } = [];
    /// <summary>Each aircraft command the hub accepted: when, who, callsign, hub method, argument.</summary>
    public List<(DateTimeOffset At, Guid UserId, string Callsign, string Method, string? Argument)> Commands { get; } = [];
    /// <summary>Callsigns of every aircraft spawned in the session.</summary>
    public List<string> Callsigns { get; } = [];
}

public sealed partial class StubStore
{
    public List<StubSessionRecord> Sessions { get; } = [];

    /// <summary>Live sessions on the stand-in hub, for the capacity level.</summary>
    public int LiveSessionCount { get { lock (Gate) { return Sessions.Count(s => s.EndedAt is null); } } }
}
