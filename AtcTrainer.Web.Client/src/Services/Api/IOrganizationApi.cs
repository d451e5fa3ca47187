/*
 * Declares the custom-scenario, assignment and class calls. Each group pairs a nullable list read
 * with a generic create, and updates and deletes that return the raw HttpResponseMessage and
 * accept an optional version string after the cancellation token. The two PDF members are
 * synchronous and only build URL strings for the browser to open.
 */
using AtcTrainer.Contracts.Assignments;
using AtcTrainer.Contracts.Classes;
using AtcTrainer.Contracts.Curricula;
using AtcTrainer.Contracts.Reports;

namespace AtcTrainer.Web.Client.Services.Api;

/// <summary>Custom Scenarios (<c>Curricula</c>), Assignments, and Classes.</summary>
public interface IOrganizationApi
{
    // Custom Scenarios (a.k.a. Curricula in the contract).
    Task<List<CurriculumDto>?> GetCurriculaAsync(CancellationToken ct = default);
    /// <summary>
    /// Create takes no version; only update and delete accept one.
    /// </summary>
    Task<HttpResponseMessage> CreateCurriculumAsync<TRequest>(TRequest request, CancellationToken ct = default);
    /// <summary>
    /// version follows the token, so callers either name it or pass the token first.
    /// </summary>
    Task<HttpResponseMessage> UpdateCurriculumAsync<TRequest>(Guid id, TRequest request, CancellationToken ct = default,
        string? version = null);
    /// <summary>
    /// Id-keyed, with the same optional version as the update.
    /// </summary>
    Task<HttpResponseMessage> DeleteCurriculumAsync(Guid id, CancellationToken ct = default, string? version = null);

    // Assignments.
    Task<List<AssignmentDto>?> GetAssignmentsAsync(CancellationToken ct = default);
    /// <summary>
    /// As with curricula, create takes no version.
    /// </summary>
    Task<HttpResponseMessage> CreateAssignmentAsync<TRequest>(TRequest request, CancellationToken ct = default);
    /// <summary>
    /// Same optional version placement as the curriculum update.
    /// </summary>
    Task<HttpResponseMessage> UpdateAssignmentAsync<TRequest>(Guid id, TRequest request, CancellationToken ct = default,
        string? version = null);
    /// <summary>
    /// Id-keyed, with the same optional version.
    /// </summary>
    Task<HttpResponseMessage> DeleteAssignmentAsync(Guid id, CancellationToken ct = default, string? version = null);

    /// <summary>Overrides one assignment-scenario's configuration.</summary>
    Task<HttpResponseMessage> UpdateConfigOverridesAsync<TRequest>(Guid assignmentId, Guid assignmentScenarioId,
        TRequest overrides, CancellationToken ct = default);

    // Classes.
    Task<List<AtcClassDto>?> GetClassesAsync(CancellationToken ct = default);
    /// <summary>
    /// Returns the detail DTO for one class, as opposed to the list entries from GetClassesAsync.
    /// </summary>
    Task<AtcClassDetailDto?> GetClassAsync(Guid id, CancellationToken ct = default);
    /// <summary>
    /// Generic create returning the raw response.
    /// </summary>
    Task<HttpResponseMessage> CreateClassAsync<TRequest>(TRequest request, CancellationToken ct = default);
    /// <summary>
    /// Same optional version placement as the other updates.
    /// </summary>
    Task<HttpResponseMessage> UpdateClassAsync<TRequest>(Guid id, TRequest request, CancellationToken ct = default,
        string? version = null);
    /// <summary>
    /// Id-keyed, with the same optional version.
    /// </summary>
    Task<HttpResponseMessage> DeleteClassAsync(Guid id, CancellationToken ct = default, string? version = null);

    // Members — for the class edit page's member picker.
    Task<List<OrganizationMemberDto>?> GetMembersAsync(CancellationToken ct = default);

    // Results dashboard / report. The PDF exports are browser-navigable download URLs.
    Task<AssignmentResultsDto?> GetClassAssignmentResultsAsync(Guid classId, Guid assignmentId, CancellationToken ct = default);

    /// <summary>
    /// ruleSetId is nullable, so the report can be requested without choosing a rule set.
    /// </summary>
    Task<AssignmentReportDto?> GetClassAssignmentReportAsync(Guid classId, Guid assignmentId, Guid? ruleSetId,
        CancellationToken ct = default);

    /// <summary>
    /// Builds a string without sending a request, from the same class and assignment ids as the
    /// results read.
    /// </summary>
    string ClassAssignmentResultsPdfUrl(Guid classId, Guid assignmentId);
    /// <summary>
    /// Takes the same optional ruleSetId as the report read, so the PDF and the on-screen report
    /// can be requested with matching arguments.
    /// </summary>
    string ClassAssignmentReportPdfUrl(Guid classId, Guid assignmentId, Guid? ruleSetId);
}
