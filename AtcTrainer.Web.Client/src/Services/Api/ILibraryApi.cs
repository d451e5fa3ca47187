using AtcTrainer.Contracts.Library;

namespace AtcTrainer.Web.Client.Services.Api;

/// <summary>The Curated Library + per-user Library surface. One set of verbs drives both tabs —
/// the <c>curated</c> flag picks which pool.</summary>
public interface ILibraryApi
{
    /// <summary><c>{segment}</c> is the server's kind slug (<c>airports</c>, <c>ground-layouts</c>,…).</summary>
    /// <param name="query">The filter expression forwarded to the server.</param>
    Task<HttpResponseMessage> GetPageAsync(string segment, bool curated, string? query, CancellationToken ct = default);

    /// <summary>The distinct filter values on this kind, for the library toolbar's dropdown pickers.</summary>
    Task<LibraryFacetsDto?> GetFacetsAsync(string segment, bool curated, CancellationToken ct = default);
    /// <summary>
    /// A null preview means nothing usable came back for that id and kind.
    /// </summary>
    Task<TPreview?> GetPreviewAsync<TPreview>(string segment, Guid id, CancellationToken ct = default) where TPreview : class;
    /// <summary>
    /// The overload without a request body clones with default options.
    /// </summary>
    Task<HttpResponseMessage> CloneAsync<TRequest>(string segment, Guid id, TRequest request, CancellationToken ct = default);
    Task<HttpResponseMessage> CloneAsync(string segment, Guid id, CancellationToken ct = default);
    /// <summary>
    /// This refreshes a user's copy from the curated entry it came from, so it only applies to
    /// items that have a curated source.
    /// </summary>
    Task<HttpResponseMessage> UpdateFromCuratedAsync(string segment, Guid id, CancellationToken ct = default);
}
