// Stand-in server: the organization routes (api/org/*: assignments, curricula, classes, members,
// class results and reports, for the organization of the signed-in organization administrator) and
// the history routes (api/sessions: the sessions the stand-in hub recorded, with a stand-in replay,
// score and report computed from what each session recorded).
using System.Security.Claims;
using System.Text;
using AtcTrainer.Contracts.Assignments;
using AtcTrainer.Contracts.Classes;
using AtcTrainer.Contracts.Curricula;
using AtcTrainer.Contracts.Reports;
using AtcTrainer.Contracts.Sessions;
using AtcTrainer.Contracts.Simulation;

namespace AtcTrainer.Stubs;

public static class OrganizationRoutes
{
    public static void MapOrganization(this WebApplication app, RouteGroupBuilder api, RouteGroupBuilder open)
    {
        var org = api.MapGroup("org");
        org.MapGet("members", (ClaimsPrincipal p, StubStore s) => OrgAdmin(p, s, (u, orgId) =>
            Results.Ok(s.Users.Where(x => x.OrganizationId == orgId).OrderBy(x => x.DisplayName)
                .Select(x => new OrganizationMemberDto(x.Id, x.DisplayName, x.Email, x.Roles.Contains(StubStore.OrgAdminRole) || x.Roles.Contains(StubStore.AdminRole)))
                .ToList())));

        // ----- Assignments -----
        org.MapGet("assignments", (ClaimsPrincipal p, StubStore s) => OrgAdmin(p, s, (u, orgId) =>
            Results.Ok(s.Assignments.Where(a => a.OrganizationId == orgId).OrderBy(a => a.Name).Select(s.Named).ToList())));
        org.MapPost("assignments", (UpsertAssignmentRequest req, ClaimsPrincipal p, StubStore s) => OrgAdmin(p, s, (u, orgId) =>
        {
            if (Invalid(s, req) is { } bad) return bad;
            var a = new AssignmentDto(Guid.NewGuid(), orgId, req.Name.Trim(), req.Description, DateTimeOffset.UtcNow, req.RuleSetId, "",
                Rows([], req.ScenarioIds), s.NextVersion());
            s.Assignments.Add(a);
            return Results.Created($"/api/org/assignments/{a.Id}", s.Named(a));
        }));
        org.MapPut("assignments/{id:guid}", (Guid id, UpsertAssignmentRequest req, HttpContext ctx, StubStore s) => OrgAdmin(ctx.User, s, (u, orgId) =>
        {
            var i = s.Assignments.FindIndex(a => a.Id == id && a.OrganizationId == orgId);
            if (i < 0) return Results.NotFound();
            if (StubStore.Conflict(ctx.Request, s.Assignments[i].Version) is { } conflict) return conflict;
            if (Invalid(s, req) is { } bad) return bad;
            s.Assignments[i] = s.Assignments[i] with
            {
                Name = req.Name.Trim(), Description = req.Description, RuleSetId = req.RuleSetId,
                Scenarios = Rows(s.Assignments[i].Scenarios, req.ScenarioIds), Version = s.NextVersion(s.Assignments[i].Version),
            };
            return Results.Ok(s.Named(s.Assignments[i]));
        }));
        org.MapDelete("assignments/{id:guid}", (Guid id, HttpContext ctx, StubStore s) => OrgAdmin(ctx.User, s, (u, orgId) =>
        {
            var a = s.Assignments.FirstOrDefault(a => a.Id == id && a.OrganizationId == orgId);
            if (a is null) return Results.NotFound();
            if (StubStore.Conflict(ctx.Request, a.Version) is { } conflict) return conflict;
            s.Assignments.Remove(a);
            // Curricula drop the deleted assignment and close up their sequence.
            for (var k = 0; k < s.Curricula.Count; k++)
            {
                if (s.Curricula[k].Assignments.Any(x => x.AssignmentId == id))
                {
                    s.Curricula[k] = s.Curricula[k] with { Assignments = Sequenced(s.Curricula[k].Assignments.Where(x => x.AssignmentId != id).Select(x => x.AssignmentId)), Version = s.NextVersion(s.Curricula[k].Version) };
                }
            }
            return Results.NoContent();
        }));
        org.MapPut("assignments/{id:guid}/scenarios/{rowId:guid}/config-overrides", (Guid id, Guid rowId, SimConfigOverridesDto overrides, ClaimsPrincipal p, StubStore s) => OrgAdmin(p, s, (u, orgId) =>
        {
            var i = s.Assignments.FindIndex(a => a.Id == id && a.OrganizationId == orgId);
            if (i < 0 || s.Assignments[i].Scenarios.All(r => r.Id != rowId)) return Results.NotFound();
            // Overrides are stored on the scenario row, so the assignment keeps its version.
            s.Assignments[i] = s.Assignments[i] with
            {
                Scenarios = s.Assignments[i].Scenarios.Select(r => r.Id == rowId ? r with { ConfigOverrides = overrides } : r).ToList(),
            };
            return Results.Ok(s.Named(s.Assignments[i]));
        }));

        // ----- Curricula -----
        org.MapGet("curricula", (ClaimsPrincipal p, StubStore s) => OrgAdmin(p, s, (u, orgId) =>
            Results.Ok(s.Curricula.Where(c => c.OrganizationId == orgId).OrderBy(c => c.Name).Select(s.Named).ToList())));
        org.MapPost("curricula", (UpsertCurriculumRequest req, ClaimsPrincipal p, StubStore s) => OrgAdmin(p, s, (u, orgId) =>
        {
            if (Invalid(s, orgId, req) is { } bad) return bad;
            var c = new CurriculumDto(Guid.NewGuid(), orgId, req.Name.Trim(), req.Description ?? "", DateTimeOffset.UtcNow, Sequenced(req.AssignmentIds), s.NextVersion());
            s.Curricula.Add(c);
            return Results.Created($"/api/org/curricula/{c.Id}", s.Named(c));
        }));
        org.MapPut("curricula/{id:guid}", (Guid id, UpsertCurriculumRequest req, HttpContext ctx, StubStore s) => OrgAdmin(ctx.User, s, (u, orgId) =>
        {
            var i = s.Curricula.FindIndex(c => c.Id == id && c.OrganizationId == orgId);
            if (i < 0) return Results.NotFound();
            if (StubStore.Conflict(ctx.Request, s.Curricula[i].Version) is { } conflict) return conflict;
            if (Invalid(s, orgId, req) is { } bad) return bad;
            s.Curricula[i] = s.Curricula[i] with { Name = req.Name.Trim(), Description = req.Description ?? "", Assignments = Sequenced(req.AssignmentIds), Version = s.NextVersion(s.Curricula[i].Version) };
            return Results.Ok(s.Named(s.Curricula[i]));
        }));
        org.MapDelete("curricula/{id:guid}", (Guid id, HttpContext ctx, StubStore s) => OrgAdmin(ctx.User, s, (u, orgId) =>
        {
            var c = s.Curricula.FirstOrDefault(c => c.Id == id && c.OrganizationId == orgId);
            if (c is null) return Results.NotFound();
            if (StubStore.Conflict(ctx.Request, c.Version) is { } conflict) return conflict;
            s.Curricula.Remove(c);
            // Classes that followed it are left without a curriculum.
            for (var k = 0; k < s.Classes.Count; k++)
            {
                if (s.Classes[k].CurriculumId == id) s.Classes[k] = s.Classes[k] with { CurriculumId = null, Version = s.NextVersion(s.Classes[k].Version) };
            }
            return Results.NoContent();
        }));

        // ----- Classes -----
        org.MapGet("classes", (ClaimsPrincipal p, StubStore s) => OrgAdmin(p, s, (u, orgId) =>
            Results.Ok(OrgClasses(s, orgId).OrderBy(c => c.Name).Select(s.Named).ToList())));
        org.MapGet("classes/{id:guid}", (Guid id, ClaimsPrincipal p, StubStore s) => OrgAdmin(p, s, (u, orgId) =>
            OrgClasses(s, orgId).FirstOrDefault(c => c.Id == id) is { } c
                ? Results.Ok(new AtcClassDetailDto(s.Named(c), s.AssignmentsOfCurriculum(c.CurriculumId)))
                : Results.NotFound()));
        org.MapPost("classes", (UpsertAtcClassRequest req, ClaimsPrincipal p, StubStore s) => OrgAdmin(p, s, (u, orgId) =>
        {
            if (Invalid(s, orgId, req) is { } bad) return bad;
            var c = new AtcClassDto(Guid.NewGuid(), req.Name.Trim(), req.Description ?? "", req.StartDate, req.State, req.CurriculumId, null,
                Members(req), DateTimeOffset.UtcNow, s.NextVersion());
            s.Classes.Add(c);
            s.ClassOrganization[c.Id] = orgId;
            return Results.Created($"/api/org/classes/{c.Id}", s.Named(c));
        }));
        org.MapPut("classes/{id:guid}", (Guid id, UpsertAtcClassRequest req, HttpContext ctx, StubStore s) => OrgAdmin(ctx.User, s, (u, orgId) =>
        {
            var i = s.Classes.FindIndex(c => c.Id == id && s.ClassOrganization.GetValueOrDefault(c.Id) == orgId);
            if (i < 0) return Results.NotFound();
            if (StubStore.Conflict(ctx.Request, s.Classes[i].Version) is { } conflict) return conflict;
            if (Invalid(s, orgId, req) is { } bad) return bad;
            s.Classes[i] = s.Classes[i] with
            {
                Name = req.Name.Trim(), Description = req.Description ?? "", StartDate = req.StartDate, State = req.State,
                CurriculumId = req.CurriculumId, Members = Members(req), Version = s.NextVersion(s.Classes[i].Version),
            };
            return Results.Ok(s.Named(s.Classes[i]));
        }));
        org.MapDelete("classes/{id:guid}", (Guid id, HttpContext ctx, StubStore s) => OrgAdmin(ctx.User, s, (u, orgId) =>
        {
            var c = OrgClasses(s, orgId).FirstOrDefault(c => c.Id == id);
            if (c is null) return Results.NotFound();
            if (StubStore.Conflict(ctx.Request, c.Version) is { } conflict) return conflict;
            s.Classes.Remove(c);
            return Results.NoContent();
        }));
        org.MapGet("classes/{id:guid}/assignments/{assignmentId:guid}/results", (Guid id, Guid assignmentId, ClaimsPrincipal p, StubStore s) =>
            OrgAdmin(p, s, (u, orgId) => ClassAssignment(s, orgId, id, assignmentId) is ({ } c, { } a) ? Results.Ok(StudentResults(s, c, a)) : Results.NotFound()));
        org.MapGet("classes/{id:guid}/assignments/{assignmentId:guid}/results/pdf", (Guid id, Guid assignmentId, ClaimsPrincipal p, StubStore s) =>
            OrgAdmin(p, s, (u, orgId) => ClassAssignment(s, orgId, id, assignmentId) is ({ } c, { } a) ? Text(ResultsText(StudentResults(s, c, a))) : Results.NotFound()));
        org.MapGet("classes/{id:guid}/assignments/{assignmentId:guid}/report", (Guid id, Guid assignmentId, Guid? ruleSetId, ClaimsPrincipal p, StubStore s) =>
            OrgAdmin(p, s, (u, orgId) => ClassAssignment(s, orgId, id, assignmentId) is ({ } c, { } a) ? Results.Ok(Report(s, c, a, ruleSetId)) : Results.NotFound()));
        org.MapGet("classes/{id:guid}/assignments/{assignmentId:guid}/report/pdf", (Guid id, Guid assignmentId, Guid? ruleSetId, ClaimsPrincipal p, StubStore s) =>
            OrgAdmin(p, s, (u, orgId) => ClassAssignment(s, orgId, id, assignmentId) is ({ } c, { } a) ? Text(ReportText(Report(s, c, a, ruleSetId))) : Results.NotFound()));

        MapSessions(api);
    }

    // ----- History: api/sessions -----

    private static void MapSessions(RouteGroupBuilder api)
    {
        api.MapGet("sessions", (int? page, int? pageSize, ClaimsPrincipal p, StubStore s) => Mine(p, s, mine =>
        {
            IEnumerable<StubSessionRecord> list = mine.OrderByDescending(x => x.StartedAt);
            if (page is { } n && pageSize is { } size)
            {
                list = list.Skip((Math.Max(n, 1) - 1) * size).Take(size);
            }
            return Results.Ok(list.Select(s.SummaryOf).ToList());
        }));
        api.MapDelete("sessions/{id:guid}", (Guid id, ClaimsPrincipal p, StubStore s) => Mine(p, s, mine =>
        {
            var rec = mine.FirstOrDefault(x => x.Id == id);
            if (rec is null) return Results.NotFound();
            // Only the host deletes a session; the others who took part keep it in their history.
            if (rec.OwnerId != s.CurrentUser(p)?.Id) return Results.Forbid();
            s.Sessions.Remove(rec);
            return Results.NoContent();
        }));
        api.MapGet("sessions/{id:guid}/replay", (Guid id, ClaimsPrincipal p, StubStore s) => Mine(p, s, mine =>
            mine.FirstOrDefault(x => x.Id == id) is { } rec ? Results.Ok(Replay(rec)) : Results.NotFound()));
        api.MapGet("sessions/{id:guid}/score", (Guid id, ClaimsPrincipal p, StubStore s) => Mine(p, s, mine =>
            mine.FirstOrDefault(x => x.Id == id) is { } rec ? Results.Ok(new SessionScoreDto(rec.Id, s.ScoreOf(rec), s.Findings(rec))) : Results.NotFound()));
        api.MapGet("sessions/{id:guid}/report", (Guid id, Guid? ruleSetId, ClaimsPrincipal p, StubStore s) => Mine(p, s, mine =>
            mine.FirstOrDefault(x => x.Id == id) is { } rec ? Results.Ok(SessionReport(s, rec, ruleSetId)) : Results.NotFound()));
        api.MapGet("sessions/{id:guid}/report/pdf", (Guid id, Guid? ruleSetId, ClaimsPrincipal p, StubStore s) => Mine(p, s, mine =>
            mine.FirstOrDefault(x => x.Id == id) is { } rec ? Text(SessionReportText(SessionReport(s, rec, ruleSetId))) : Results.NotFound()));
    }

    /// <summary>Runs <paramref name="then"/> under the store's lock with the sessions the signed-in user took part in.</summary>
    private static IResult Mine(ClaimsPrincipal p, StubStore s, Func<List<StubSessionRecord>, IResult> then)
    {
        if (s.CurrentUser(p) is not { } u) return Results.Unauthorized();
        lock (s.Gate)
        {
            return then(s.Sessions.Where(x => x.OwnerId == u.Id || x.ParticipantIds.Contains(u.Id)).ToList());
        }
    }

    /// <summary>
    /// The frames the stand-in hub recorded (one per tick); a session recorded without them gets one
    /// empty frame at the start and one at each accepted command. The event feed lists the commands.
    /// </summary>
    private static SessionReplayDto Replay(StubSessionRecord rec)
    {
        var times = rec.Commands.Select(c => (c.At - rec.StartedAt).TotalSeconds).Prepend(0).Distinct().Order().ToList();
        return new SessionReplayDto(rec.Id, rec.ScenarioName, rec.StartedAt, rec.EndedAt,
            rec.Snapshots.Count > 0 ? [.. rec.Snapshots] : times.Select((t, i) => new SimulationSnapshotDto(t, i, [], [])).ToList(),
            rec.Map.Regions, rec.Map.Waypoints, rec.Map.Runways, rec.Map.GroundLayouts,
            rec.Commands.OrderBy(c => c.At).Select(c => new SimEventSummaryDto((c.At - rec.StartedAt).TotalSeconds, "Command",
                $"{c.Callsign}: {c.Method}{(c.Argument is null ? "" : " " + c.Argument)}")).ToList());
    }

    private static SessionReportDto SessionReport(StubStore s, StubSessionRecord rec, Guid? ruleSetId) =>
        new(rec.Id, rec.ScenarioName, rec.StartedAt, rec.EndedAt, StubStore.Breakdown(s.Findings(rec, ruleSetId), rec.Commands.Count),
            ruleSetId, s.RuleSetNameOf(ruleSetId));

    // ----- Class results and reports -----

    /// <summary>A student's attempts at each scenario of the assignment: the recorded sessions of that assignment scenario they took part in.</summary>
    private static AssignmentResultsDto StudentResults(StubStore s, AtcClassDto c, AssignmentDto a)
    {
        var students = c.Members.Select(m => s.Users.FirstOrDefault(x => x.Id == m.UserId)).OfType<StubUser>().Select(u =>
        {
            var rows = a.Scenarios.Select(row =>
            {
                var runs = Runs(s, u.Id, row.Id);
                return new ScenarioResultDto(row.Id, runs.Count, runs.Count == 0 ? 0 : runs.Max(s.ScoreOf), runs.Count == 0 ? null : runs.Max(r => r.StartedAt));
            }).ToList();
            return new StudentAssignmentResultDto(u.Id, u.DisplayName, u.Email, rows, rows.Sum(r => r.BestScore), rows.All(r => r.AttemptCount > 0));
        }).ToList();
        return new AssignmentResultsDto(a.Id, a.Name, a.Description ?? "", a.Scenarios, students);
    }

    /// <summary>Each student's breakdown over every run of the assignment's scenarios; the class's is their average over the students who ran any.</summary>
    private static AssignmentReportDto Report(StubStore s, AtcClassDto c, AssignmentDto a, Guid? ruleSetId)
    {
        var ruleSet = ruleSetId ?? a.RuleSetId;
        var students = new List<StudentBreakdownDto>();
        var attempted = new List<ScoreBreakdownDto>();
        foreach (var u in c.Members.Select(m => s.Users.FirstOrDefault(x => x.Id == m.UserId)).OfType<StubUser>())
        {
            var runs = a.Scenarios.SelectMany(row => Runs(s, u.Id, row.Id)).Distinct().ToList();
            var breakdown = StubStore.Breakdown(runs.SelectMany(r => s.Findings(r, ruleSet)).ToList(), runs.Sum(r => r.Commands.Count));
            students.Add(new StudentBreakdownDto(u.Id, u.DisplayName, breakdown));
            if (runs.Count > 0) attempted.Add(breakdown);
        }
        var n = Math.Max(attempted.Count, 1);
        var aggregate = new ScoreBreakdownDto(attempted.Sum(b => b.TotalScore) / n,
            attempted.SelectMany(b => b.Categories).GroupBy(k => k.Category)
                .Select(g => new CategoryScoreDto(g.Key, g.First().DisplayName, g.Sum(k => k.Points) / n, g.SelectMany(k => k.Findings).ToList())).ToList(),
            new ReportMetricsDto((int)Math.Round(attempted.Sum(b => b.Metrics.CommandCount) / (double)n), null, null));
        return new AssignmentReportDto(a.Id, a.Name, a.Description, students, aggregate, ruleSet, s.RuleSetNameOf(ruleSet));
    }

    private static List<StubSessionRecord> Runs(StubStore s, Guid userId, Guid assignmentScenarioId) =>
        s.Sessions.Where(r => r.AssignmentScenarioId == assignmentScenarioId && (r.OwnerId == userId || r.ParticipantIds.Contains(userId))).ToList();

    private static (AtcClassDto?, AssignmentDto?) ClassAssignment(StubStore s, Guid orgId, Guid classId, Guid assignmentId)
    {
        var c = OrgClasses(s, orgId).FirstOrDefault(c => c.Id == classId);
        return (c, c is null ? null : s.AssignmentsOfCurriculum(c.CurriculumId).FirstOrDefault(a => a.Id == assignmentId));
    }

    // The stand-in answers the PDF downloads with the same content as plain text.
    private static IResult Text(string text) => Results.Text(text, "text/plain", Encoding.UTF8);

    private static string ResultsText(AssignmentResultsDto r) =>
        $"{r.AssignmentName}\n" + string.Join("\n", r.Students.Select(x => $"{x.DisplayName}\t{x.TotalScore}\t{(x.CompletedAll ? "completed" : "not completed")}"));

    private static string ReportText(AssignmentReportDto r) =>
        $"{r.AssignmentName} ({r.RuleSetName})\n" + string.Join("\n", r.Students.Select(x => $"{x.DisplayName}\t{x.Breakdown.TotalScore}")) + $"\nClass\t{r.ClassAggregate.TotalScore}";

    private static string SessionReportText(SessionReportDto r) =>
        $"{r.ScenarioName} ({r.RuleSetName})\nTotal\t{r.Breakdown.TotalScore}\n"
        + string.Join("\n", r.Breakdown.Categories.SelectMany(c => c.Findings).Select(f => $"{f.Description}\t{f.Points}"));

    // ----- Access, validation, concurrency -----

    /// <summary>Runs <paramref name="then"/> under the store's lock for an organization administrator, with their organization.</summary>
    private static IResult OrgAdmin(ClaimsPrincipal p, StubStore s, Func<StubUser, Guid, IResult> then)
    {
        if (s.CurrentUser(p) is not { } u) return Results.Unauthorized();
        if (u.OrganizationId is not { } orgId || !s.PermissionsOf(u).Contains("classes.manage")) return Results.Forbid();
        lock (s.Gate)
        {
            return then(u, orgId);
        }
    }

    private static IEnumerable<AtcClassDto> OrgClasses(StubStore s, Guid orgId) =>
        s.Classes.Where(c => s.ClassOrganization.GetValueOrDefault(c.Id) == orgId);

    private static IResult? Problems(Dictionary<string, string[]> errors) => errors.Count == 0 ? null : Results.ValidationProblem(errors);

    /// <summary>A name is required; a class's (UpsertAtcClassRequest) is at most 100 characters.</summary>
    private static void Name(Dictionary<string, string[]> errors, string? name, int? max = null)
    {
        if (string.IsNullOrWhiteSpace(name)) errors["Name"] = ["Name is required."];
        else if (name.Trim().Length > max) errors["Name"] = [$"Name must be at most {max} characters."];
    }

    private static IResult? Invalid(StubStore s, UpsertAssignmentRequest req)
    {
        var errors = new Dictionary<string, string[]>();
        Name(errors, req.Name);
        if (req.ScenarioIds is null || req.ScenarioIds.Count == 0) errors["ScenarioIds"] = ["Add at least one scenario."];
        else if (req.ScenarioIds.Any(id => s.ScenarioNameOf(id) is null)) errors["ScenarioIds"] = ["A chosen scenario no longer exists."];
        return Problems(errors);
    }

    private static IResult? Invalid(StubStore s, Guid orgId, UpsertCurriculumRequest req)
    {
        var errors = new Dictionary<string, string[]>();
        Name(errors, req.Name);
        if ((req.AssignmentIds ?? []).Any(id => !s.Assignments.Any(a => a.Id == id && a.OrganizationId == orgId)))
        {
            errors["AssignmentIds"] = ["A chosen assignment is not one of your organization's."];
        }
        return Problems(errors);
    }

    private static IResult? Invalid(StubStore s, Guid orgId, UpsertAtcClassRequest req)
    {
        var errors = new Dictionary<string, string[]>();
        Name(errors, req.Name, 100);
        if ((req.Description ?? "").Length > 500) errors["Description"] = ["Description must be at most 500 characters."];
        if (req.CurriculumId is { } cid && !s.Curricula.Any(c => c.Id == cid && c.OrganizationId == orgId))
        {
            errors["CurriculumId"] = ["The chosen curriculum is not one of your organization's."];
        }
        if ((req.MemberIds ?? []).Any(id => !s.Users.Any(x => x.Id == id && x.OrganizationId == orgId)))
        {
            errors["MemberIds"] = ["Every student must be a member of your organization."];
        }
        return Problems(errors);
    }

    /// <summary>The assignment's scenario rows for the requested scenarios; a scenario already there keeps its row (and overrides).</summary>
    private static List<AssignmentScenarioDto> Rows(List<AssignmentScenarioDto> old, List<Guid> scenarioIds)
    {
        var free = old.ToList();
        return scenarioIds.Select((id, i) =>
        {
            var kept = free.FirstOrDefault(r => r.ScenarioId == id);
            if (kept is not null) free.Remove(kept);
            return new AssignmentScenarioDto(kept?.Id ?? Guid.NewGuid(), i, id, "", kept?.ConfigOverrides);
        }).ToList();
    }

    private static List<CurriculumAssignmentDto> Sequenced(IEnumerable<Guid> assignmentIds) =>
        assignmentIds.Select((id, i) => new CurriculumAssignmentDto(i, id, "")).ToList();

    private static List<AtcClassMemberDto> Members(UpsertAtcClassRequest req) =>
        (req.MemberIds ?? []).Distinct().Select(id => new AtcClassMemberDto(id, "", "")).ToList();
}
