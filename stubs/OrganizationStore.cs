// Stand-in server: the organization part of the store — each organization's assignments, curricula
// and classes, and the stand-in scoring of recorded sessions (the product's game server scores runs;
// this stand-in only counts what the session recorded).
//
// For the member routes: StubStore.AssignmentsFor(Guid userId) answers api/me/assignments — the
// assignments of every active class the user is a member of.
using AtcTrainer.Contracts.Assignments;
using AtcTrainer.Contracts.Classes;
using AtcTrainer.Contracts.Curricula;
using AtcTrainer.Contracts.Enums;
using AtcTrainer.Contracts.Reports;
using AtcTrainer.Contracts.Sessions;

namespace AtcTrainer.Stubs;

public sealed partial class StubStore
{
    /// <summary>Stored with empty scenario names and rule-set names; <see cref="Named(AssignmentDto)"/> fills them on read.</summary>
    public List<AssignmentDto> Assignments { get; } = [];
    public List<CurriculumDto> Curricula { get; } = [];
    public List<AtcClassDto> Classes { get; } = [];
    /// <summary>The organization each class belongs to (the class contract does not carry it).</summary>
    public Dictionary<Guid, Guid> ClassOrganization { get; } = [];
    /// <summary>The assignments of every active class the user is a member of, in curriculum order.</summary>
    public List<MyClassAssignmentsDto> AssignmentsFor(Guid userId)
    {
        lock (Gate)
        {
            return Classes.Where(c => c.State == AtcClassState.Active && c.Members.Any(m => m.UserId == userId))
                .Select(c => new MyClassAssignmentsDto(c.Id, c.Name, Curricula.FirstOrDefault(k => k.Id == c.CurriculumId)?.Name ?? "",
                    c.StartDate, AssignmentsOfCurriculum(c.CurriculumId)))
                .ToList();
        }
    }

    /// <summary>The curriculum's assignments in sequence order (none without a curriculum).</summary>
    public List<AssignmentDto> AssignmentsOfCurriculum(Guid? curriculumId) =>
        (Curricula.FirstOrDefault(k => k.Id == curriculumId)?.Assignments ?? [])
            .OrderBy(a => a.Sequence)
            .Select(a => Assignments.FirstOrDefault(x => x.Id == a.AssignmentId))
            .OfType<AssignmentDto>().Select(Named).ToList();

    public AssignmentDto Named(AssignmentDto a) => a with
    {
        RuleSetName = RuleSetNameOf(a.RuleSetId),
        Scenarios = a.Scenarios.Select(s => s with { ScenarioName = ScenarioNameOf(s.ScenarioId) ?? "" }).ToList(),
    };

    public CurriculumDto Named(CurriculumDto c) => c with
    {
        Assignments = c.Assignments.Select(a => a with { AssignmentName = Assignments.FirstOrDefault(x => x.Id == a.AssignmentId)?.Name ?? "" }).ToList(),
    };

    public AtcClassDto Named(AtcClassDto c) => c with
    {
        CurriculumName = Curricula.FirstOrDefault(k => k.Id == c.CurriculumId)?.Name,
        Members = c.Members.Select(m => Users.FirstOrDefault(u => u.Id == m.UserId) is { } u ? new AtcClassMemberDto(u.Id, u.DisplayName, u.Email) : m).ToList(),
    };

    // ----- Stand-in scoring: computed from what the session recorded -----

    /// <summary>The stand-in's default rules: points for each aircraft that was given a command, and for each that never was.</summary>
    public static readonly (string Id, string Description, int Points, string Category)[] DefaultScoringRules =
    [
        ("aircraft-handled", "Aircraft handled", 10, "handling"),
        ("aircraft-unhandled", "Aircraft never given a command", -10, "handling"),
    ];

    /// <summary>The findings of one session: one per spawned aircraft, handled or not. A rule set's rule of the same id sets the points.</summary>
    public List<FindingDto> Findings(StubSessionRecord s, Guid? ruleSetId = null)
    {
        var points = DefaultScoringRules.ToDictionary(r => r.Id, r => (double)r.Points);
        foreach (var (id, p) in RulePointsOf(ruleSetId))
        {
            if (points.ContainsKey(id)) points[id] = p;
        }
        var end = (s.EndedAt ?? DateTimeOffset.UtcNow) - s.StartedAt;
        var findings = new List<FindingDto>();
        foreach (var callsign in s.Callsigns.Distinct())
        {
            var first = s.Commands.Where(c => c.Callsign == callsign).OrderBy(c => c.At).Select(c => (DateTimeOffset?)c.At).FirstOrDefault();
            findings.Add(first is { } at
                ? new FindingDto("aircraft-handled", $"{callsign} handled", points["aircraft-handled"], (at - s.StartedAt).TotalSeconds, "handling", callsign)
                : new FindingDto("aircraft-unhandled", $"{callsign} never given a command", points["aircraft-unhandled"], end.TotalSeconds, "handling", callsign));
        }
        return findings.OrderBy(f => f.SimTime).ToList();
    }

    public double ScoreOf(StubSessionRecord s) => Findings(s).Sum(f => f.Points);

    public static ScoreBreakdownDto Breakdown(List<FindingDto> findings, int commandCount) => new(
        findings.Sum(f => f.Points),
        findings.GroupBy(f => f.Category).Select(g => new CategoryScoreDto(g.Key, char.ToUpperInvariant(g.Key[0]) + g.Key[1..], g.Sum(f => f.Points), g.ToList())).ToList(),
        new ReportMetricsDto(commandCount, null, null));

    public SessionSummaryDto SummaryOf(StubSessionRecord s) =>
        new(s.Id, s.ScenarioId ?? Guid.Empty, s.ScenarioName, s.AssignmentScenarioId, s.StartedAt, s.EndedAt, ScoreOf(s));
}

// Lookups into the other areas' parts of the store (scenarios: world editor; rule sets: administration).
public sealed partial class StubStore
{
    public string? ScenarioNameOf(Guid id) => Scenarios.TryGetValue(id, out var s) ? s.Name : null;

    /// <summary>A rule set's name; without one the system default's (the session is scored by the default rules).</summary>
    public string RuleSetNameOf(Guid? id) =>
        (id is null ? RuleSets.FirstOrDefault(r => r.IsSystemDefault) : RuleSets.FirstOrDefault(r => r.Id == id))?.Name ?? "Default";

    /// <summary>The points a chosen rule set gives each of its rules (none without a chosen set).</summary>
    public IEnumerable<(string RuleId, double Points)> RulePointsOf(Guid? ruleSetId) =>
        RuleSets.FirstOrDefault(r => r.Id == ruleSetId)?.Rules.Select(r => (r.Id, (double)r.Points)) ?? [];
}
