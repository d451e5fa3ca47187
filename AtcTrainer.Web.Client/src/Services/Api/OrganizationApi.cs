/*
 * Calls the organization endpoints under api/org for curricula, assignments, classes, members, and
 * per-class assignment results and reports. ClassAssignment builds the shared
 * class-plus-assignment prefix that the results, report and PDF members extend, so their paths
 * stay in step. Updates and deletes of curricula, assignments and classes accept a version for
 * If-Match, while creates and config-override writes do not. The two PDF members return a relative
 * URL string instead of calling the server.
 */
using System.Net.Http;
using AtcTrainer.Contracts.Assignments;
using AtcTrainer.Contracts.Classes;
using AtcTrainer.Contracts.Curricula;
using AtcTrainer.Contracts.Reports;

namespace AtcTrainer.Web.Client.Services.Api;

public sealed class OrganizationApi : ApiClientBase, IOrganizationApi
{
    public OrganizationApi(HttpClient http) : base(http) { }

    /// <summary>
    /// Holds the single definition of the class/assignment prefix. Changing it moves every results,
    /// report and PDF URL built on it.
    /// </summary>
    private static string ClassAssignment(Guid classId, Guid assignmentId) =>
        $"api/org/classes/{classId}/assignments/{assignmentId}";

    // Curricula
    public Task<List<CurriculumDto>?> GetCurriculaAsync(CancellationToken ct = default) =>
        GetAsync<List<CurriculumDto>>("api/org/curricula", ct);

    public Task<HttpResponseMessage> CreateCurriculumAsync<TRequest>(TRequest request, CancellationToken ct = default) =>
        PostAsync("api/org/curricula", request, ct);

    /// <summary>
    /// The version is forwarded to the base PUT, which adds a quoted If-Match header only when it
    /// is not null.
    /// </summary>
    public Task<HttpResponseMessage> UpdateCurriculumAsync<TRequest>(Guid id, TRequest request, CancellationToken ct = default, string? version = null) =>
        PutAsync($"api/org/curricula/{id}", request, ct, version);

    public Task<HttpResponseMessage> DeleteCurriculumAsync(Guid id, CancellationToken ct = default, string? version = null) =>
        DeleteAsync($"api/org/curricula/{id}", ct, version);

    // Assignments
    public Task<List<AssignmentDto>?> GetAssignmentsAsync(CancellationToken ct = default) =>
        GetAsync<List<AssignmentDto>>("api/org/assignments", ct);

    public Task<HttpResponseMessage> CreateAssignmentAsync<TRequest>(TRequest request, CancellationToken ct = default) =>
        PostAsync("api/org/assignments", request, ct);

    public Task<HttpResponseMessage> UpdateAssignmentAsync<TRequest>(Guid id, TRequest request, CancellationToken ct = default, string? version = null) =>
        PutAsync($"api/org/assignments/{id}", request, ct, version);

    public Task<HttpResponseMessage> DeleteAssignmentAsync(Guid id, CancellationToken ct = default, string? version = null) =>
        DeleteAsync($"api/org/assignments/{id}", ct, version);

    /// <summary>
    /// Targets one scenario inside an assignment, so both ids are needed. The overrides are sent as
    /// the body with no version check.
    /// </summary>
    public Task<HttpResponseMessage> UpdateConfigOverridesAsync<TRequest>(Guid assignmentId, Guid assignmentScenarioId, TRequest overrides, CancellationToken ct = default) =>
        PutAsync($"api/org/assignments/{assignmentId}/scenarios/{assignmentScenarioId}/config-overrides", overrides, ct);

    // Classes
    public Task<List<AtcClassDto>?> GetClassesAsync(CancellationToken ct = default) =>
        GetAsync<List<AtcClassDto>>("api/org/classes", ct);

    /// <summary>
    /// Fetches one class's detail DTO. A non-success status makes GetFromJsonAsync throw rather
    /// than return null.
    /// </summary>
    public Task<AtcClassDetailDto?> GetClassAsync(Guid id, CancellationToken ct = default) =>
        GetAsync<AtcClassDetailDto>($"api/org/classes/{id}", ct);

    public Task<HttpResponseMessage> CreateClassAsync<TRequest>(TRequest request, CancellationToken ct = default) =>
        PostAsync("api/org/classes", request, ct);

    public Task<HttpResponseMessage> UpdateClassAsync<TRequest>(Guid id, TRequest request, CancellationToken ct = default, string? version = null) =>
        PutAsync($"api/org/classes/{id}", request, ct, version);

    public Task<HttpResponseMessage> DeleteClassAsync(Guid id, CancellationToken ct = default, string? version = null) =>
        DeleteAsync($"api/org/classes/{id}", ct, version);

    // Members
    public Task<List<OrganizationMemberDto>?> GetMembersAsync(CancellationToken ct = default) =>
        GetAsync<List<OrganizationMemberDto>>("api/org/members", ct);

    // Results / reports
    public Task<AssignmentResultsDto?> GetClassAssignmentResultsAsync(Guid classId, Guid assignmentId, CancellationToken ct = default) =>
        GetAsync<AssignmentResultsDto>(ClassAssignment(classId, assignmentId) + "/results", ct);

    /// <summary>
    /// With a rule set id, the URL gains ?ruleSetId=&lt;guid&gt; after /report. With null, the bare
    /// /report path is used and no query string is sent.
    /// </summary>
    public Task<AssignmentReportDto?> GetClassAssignmentReportAsync(Guid classId, Guid assignmentId, Guid? ruleSetId, CancellationToken ct = default) =>
        GetAsync<AssignmentReportDto>(
            ruleSetId is { } rs
                ? $"{ClassAssignment(classId, assignmentId)}/report?ruleSetId={rs}"
                : ClassAssignment(classId, assignmentId) + "/report",
            ct);

    /// <summary>
    /// Only builds the path. The string is relative, so the caller must resolve it against the API
    /// base address before use.
    /// </summary>
    public string ClassAssignmentResultsPdfUrl(Guid classId, Guid assignmentId) =>
        ClassAssignment(classId, assignmentId) + "/results/pdf";

    /// <summary>
    /// Applies the same ruleSetId choice as GetClassAssignmentReportAsync, so the PDF and JSON
    /// report URLs filter alike.
    /// </summary>
    public string ClassAssignmentReportPdfUrl(Guid classId, Guid assignmentId, Guid? ruleSetId) =>
        ruleSetId is { } rs
            ? $"{ClassAssignment(classId, assignmentId)}/report/pdf?ruleSetId={rs}"
            : ClassAssignment(classId, assignmentId) + "/report/pdf";
}
