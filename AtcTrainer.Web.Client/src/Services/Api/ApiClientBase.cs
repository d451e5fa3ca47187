using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using AtcTrainer.Contracts.Json;

namespace AtcTrainer.Web.Client.Services.Api;

/// <summary>
/// Shared base for every typed API client. Holds the <see cref="HttpClient"/> and a shared
/// <see cref="WireJson"/> instance, and offers small typed request helpers.
/// </summary>
public abstract class ApiClientBase
{
    /// <summary>
    /// One options instance for all clients, so every request and response uses the same wire
    /// format.
    /// </summary>
    public static JsonSerializerOptions Json { get; } = WireJson.Create();

    protected ApiClientBase(HttpClient http) => Http = http;

    protected HttpClient Http { get; }

    /// <summary>
    /// Throws on a non-success status, unlike the raw and mutating helpers, which hand back the
    /// response.
    /// </summary>
    protected Task<T?> GetAsync<T>(string url, CancellationToken ct) => Http.GetFromJsonAsync<T>(url, Json, ct);

    /// <summary>Raw GET returning the full response message.</summary>
    protected Task<HttpResponseMessage> GetRawAsync(string url, CancellationToken ct) => Http.GetAsync(url, ct);

    protected Task<HttpResponseMessage> PostAsync<TRequest>(string url, TRequest request, CancellationToken ct) =>
        Http.PostAsJsonAsync(url, request, Json, ct);

    /// <summary>
    /// Passes null content, so the POST goes out with no body at all.
    /// </summary>
    protected Task<HttpResponseMessage> PostEmptyAsync(string url, CancellationToken ct) =>
        Http.PostAsync(url, content: null, ct);

    /// <summary>PUT with an optional optimistic-concurrency ETag (If-Match) on mutations.</summary>
    protected Task<HttpResponseMessage> PutAsync<TRequest>(string url, TRequest request, CancellationToken ct, string? version = null)
    {
        // A null version means no concurrency check; an empty string still sends If-Match with an
        // empty quoted tag.
        if (version is null)
        {
            return Http.PutAsJsonAsync(url, request, Json, ct);
        }

        // PutAsJsonAsync cannot add headers, so the request is built by hand when a version is
        // present.
        var msg = new HttpRequestMessage(HttpMethod.Put, url)
        {
            Content = JsonContent.Create(request, options: Json),
        };
        return Http.SendAsync(WithVersion(msg, version), ct);
    }

    /// <summary>DELETE with an optional optimistic-concurrency ETag (If-Match) on mutations.</summary>
    protected Task<HttpResponseMessage> DeleteAsync(string url, CancellationToken ct, string? version = null)
    {
        if (version is null)
        {
            return Http.DeleteAsync(url, ct);
        }

        return Http.SendAsync(WithVersion(new HttpRequestMessage(HttpMethod.Delete, url), version), ct);
    }

    /// <summary>
    /// Wraps the version in double quotes to form an entity tag. TryAddWithoutValidation skips
    /// header parsing, so a value that already has quotes is quoted again.
    /// </summary>
    private static HttpRequestMessage WithVersion(HttpRequestMessage request, string version)
    {
        request.Headers.TryAddWithoutValidation("If-Match", $"\"{version}\"");
        return request;
    }
}
