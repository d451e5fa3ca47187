/*
 * Calls the current user's collaborator endpoints under api/me/collaborators: one list read and
 * four writes. Each write returns the raw response for the caller to check and dispose.
 */
using System.Net.Http;
using AtcTrainer.Contracts.Me;

namespace AtcTrainer.Web.Client.Services.Api;

public sealed class CollaboratorsApi : ApiClientBase, ICollaboratorsApi
{
    public CollaboratorsApi(HttpClient http) : base(http) { }

    public Task<List<CollaboratorDto>?> GetAsync(CancellationToken ct = default) =>
        GetAsync<List<CollaboratorDto>>("api/me/collaborators", ct);

    /// <summary>
    /// Wraps the flag in a SetAutoAdmitRequest, so callers pass a bool rather than building a body.
    /// </summary>
    public Task<HttpResponseMessage> SetAutoAdmitAsync(Guid userId, bool autoAdmit, CancellationToken ct = default) =>
        PutAsync($"api/me/collaborators/{userId}/auto-admit", new SetAutoAdmitRequest(autoAdmit), ct);

    public Task<HttpResponseMessage> BlockAsync(Guid userId, CancellationToken ct = default) =>
        PostEmptyAsync($"api/me/collaborators/{userId}/block", ct);

    public Task<HttpResponseMessage> ForgetAsync(Guid userId, CancellationToken ct = default) =>
        DeleteAsync($"api/me/collaborators/{userId}", ct);

    /// <summary>
    /// Deletes the collection path with no user id, in a single request.
    /// </summary>
    public Task<HttpResponseMessage> ForgetAllAsync(CancellationToken ct = default) =>
        DeleteAsync("api/me/collaborators", ct);
}
