/*
 * Declares the collaborator calls: one nullable list read, then actions keyed by user id that
 * return the raw HttpResponseMessage.
 */
using AtcTrainer.Contracts.Me;

namespace AtcTrainer.Web.Client.Services.Api;

/// <summary>The collaborators list + controls (auto-admit / forget / block), for instructors and
/// admins.</summary>
public interface ICollaboratorsApi
{
    Task<List<CollaboratorDto>?> GetAsync(CancellationToken ct = default);
    /// <summary>
    /// autoAdmit carries the new setting, so this one call turns it both on and off.
    /// </summary>
    Task<HttpResponseMessage> SetAutoAdmitAsync(Guid userId, bool autoAdmit, CancellationToken ct = default);
    Task<HttpResponseMessage> BlockAsync(Guid userId, CancellationToken ct = default);
    Task<HttpResponseMessage> ForgetAsync(Guid userId, CancellationToken ct = default);
    Task<HttpResponseMessage> ForgetAllAsync(CancellationToken ct = default);
}
