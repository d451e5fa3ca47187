/*
 * Reads and copies library items. In every path, segment selects the item kind, and curated
 * selects between two listings.
 */
using System.Net.Http;
using AtcTrainer.Contracts.Library;

namespace AtcTrainer.Web.Client.Services.Api;

public sealed class LibraryApi : ApiClientBase, ILibraryApi
{
    public LibraryApi(HttpClient http) : base(http) { }

    /// <summary>
    /// The query is appended after ? verbatim, so it must already be encoded. For segment x,
    /// curated true and query page=2, the URL is api/library/x/curated?page=2, and the raw response
    /// is returned for the caller to parse.
    /// </summary>
    public Task<HttpResponseMessage> GetPageAsync(string segment, bool curated, string query, CancellationToken ct = default) =>
        GetRawAsync($"api/library/{segment}{(curated ? "/curated" : "")}?{query}", ct);

    /// <summary>
    /// Facets pass the choice as a query value instead of a path segment: curated gives
    /// tab=curated, otherwise tab=published.
    /// </summary>
    public Task<LibraryFacetsDto?> GetFacetsAsync(string segment, bool curated, CancellationToken ct = default) =>
        GetAsync<LibraryFacetsDto?>("api/library/" + segment + "/facets?tab=" + (curated ? "curated" : "published"), ct);

    public Task<TPreview?> GetPreviewAsync<TPreview>(string segment, Guid id, CancellationToken ct = default) where TPreview : class =>
        GetAsync<TPreview?>($"api/library/{segment}/{id}/preview", ct);

    public Task<HttpResponseMessage> CloneAsync<TRequest>(string segment, Guid id, TRequest request, CancellationToken ct = default) =>
        PostAsync($"api/library/{segment}/{id}/clone", request, ct);

    /// <summary>
    /// This overload posts to the same clone path as the generic one, but with no content.
    /// </summary>
    public Task<HttpResponseMessage> CloneAsync(string segment, Guid id, CancellationToken ct = default) =>
        PostEmptyAsync($"api/library/{segment}/{id}/clone", ct);

    public Task<HttpResponseMessage> UpdateFromCuratedAsync(string segment, Guid id, CancellationToken ct = default) =>
        PostEmptyAsync($"api/library/{segment}/{id}/update-from-curated", ct);
}
