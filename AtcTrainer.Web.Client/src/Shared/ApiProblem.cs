using System.Net;
using System.Net.Http;
using System.Text.Json;

namespace AtcTrainer.Web.Client.Shared;

/// <summary>
/// Turns a failed <see cref="HttpResponseMessage"/> into friendly text. Prefers
/// the server's ASP.NET
/// <c>ValidationProblemDetails</c>/<c>ProblemDetails</c> JSON (a
/// <c>detail</c> headline, or an <c>errors</c> map of field → messages) over a
/// generic status fallback, so page banners and per-field validation show the
/// server's own wording instead of an "Endpoint responded with status code 400"
/// string.
/// </summary>
public static class ApiProblem
{
    /// <summary>The best single human-readable message for a failed response, or <paramref name="fallback"/>.</summary>
    public static async Task<string> ReadMessageAsync(HttpResponseMessage response, string? fallback = null)
    {
        var body = await ReadBodyAsync(response);
        var fromBody = MessageFromBody(body);
        if (!string.IsNullOrEmpty(fromBody))
            return fromBody;
        // Example: a 503 with an empty or HTML body and no fallback gives "Request failed (503)."
        return fallback ?? $"Request failed ({(int)response.StatusCode}).";
    }

    /// <summary>
    /// True when the response is a 409 whose problem <c>type</c> marks a
    /// concurrency conflict.
    /// </summary>
    public static async Task<bool> IsConcurrencyConflictAsync(HttpResponseMessage response)
    {
        // Only a 409 is checked, so a non-JSON body is never parsed for any other status.
        if (response.StatusCode != HttpStatusCode.Conflict)
            return false;
        try
        {
            // An empty body makes Parse throw a JsonException, which yields false.
            using var doc = JsonDocument.Parse(await ReadBodyAsync(response));
            return doc.RootElement.ValueKind == JsonValueKind.Object
                && doc.RootElement.TryGetProperty("type", out var type)
                && type.ValueKind == JsonValueKind.String
                && type.GetString() == "urn:atc-trainer:problem:concurrency-conflict";
        }
        catch (JsonException)
        {
            return false;
        }
    }

    /// <summary>
    /// Per-field messages from a ValidationProblemDetails body's <c>errors</c>
    /// map (property name → messages).
    /// </summary>
    /// <remarks>
    /// Empty when the response has no JSON errors map — callers fall back to
    /// <see cref="ReadMessageAsync"/>.
    /// </remarks>
    public static async Task<Dictionary<string, string[]>> ReadErrorsAsync(HttpResponseMessage response)
    {
        Dictionary<string, string[]> errors = new();
        try
        {
            using var doc = JsonDocument.Parse(await ReadBodyAsync(response));
            if (doc.RootElement.ValueKind == JsonValueKind.Object
                && doc.RootElement.TryGetProperty("errors", out var map)
                && map.ValueKind == JsonValueKind.Object)
            {
                foreach (var prop in map.EnumerateObject())
                {
                    // Non-array values are skipped, and non-string entries are dropped from each
                    // array. A field whose array holds only non-strings maps to an empty array.
                    if (prop.Value.ValueKind == JsonValueKind.Array)
                        errors[prop.Name] = prop.Value.EnumerateArray()
                            .Where(e => e.ValueKind == JsonValueKind.String)
                            .Select(e => e.GetString()!)
                            .ToArray();
                }
            }
        }
        catch (JsonException)
        {
            // Not JSON — no field errors.
        }

        return errors;
    }

    /// <summary>
    /// Friendly text for a wire/HTTP failure, so user-facing banners never show
    /// raw <c>HttpRequestException</c> text ("Endpoint responded with status
    /// code 400").
    /// </summary>
    public static string Describe(Exception ex)
    {
        return ex switch
        {
            HttpRequestException { StatusCode: HttpStatusCode.Unauthorized } => "You need to sign in again.",
            HttpRequestException { StatusCode: HttpStatusCode.Forbidden } => "You don't have permission to do that.",
            HttpRequestException { StatusCode: HttpStatusCode.NotFound } => "That item wasn't found.",
            HttpRequestException { StatusCode: HttpStatusCode.TooManyRequests } =>
                "Too many requests. Wait a moment and try again.",
            HttpRequestException { StatusCode: { } code } when (int)code >= 500 =>
                "The server hit a problem. Try again in a moment.",
            HttpRequestException { StatusCode: not null } => "The request was rejected.",
            HttpRequestException => "Could not reach the server. Check your connection and try again.",
            TaskCanceledException => "The request timed out. Try again.",
            // Unanticipated error kinds — never echo raw text to the user.
            _ => "Something went wrong. Try again.",
        };
    }

    private static async Task<string> ReadBodyAsync(HttpResponseMessage response)
    {
        try
        {
            // Trimming lets the empty-body check and the leading '<' HTML check work despite
            // surrounding whitespace.
            return (await response.Content.ReadAsStringAsync()).Trim();
        }
        catch (Exception ex) when (ex is HttpRequestException or ObjectDisposedException or IOException)
        {
            // A body that can't be read counts as empty, so callers fall back to the status-based
            // text instead of throwing.
            return string.Empty;
        }
    }

    /// <summary>
    /// Extract a readable message from a response body: a
    /// `ValidationProblemDetails` <c>errors</c> map → joined messages, else
    /// <c>detail</c>/<c>title</c>, else the plain text body — and never raw
    /// HTML (an ASP.NET error page) or anything else non-JSON.
    /// </summary>
    private static string MessageFromBody(string body)
    {
        if (body.Length == 0)
            return string.Empty;

        try
        {
            using var doc = JsonDocument.Parse(body);
            switch (doc.RootElement.ValueKind)
            {
                case JsonValueKind.Object:
                {
                    var root = doc.RootElement;
                    // An empty errors object is ignored so that detail or title can supply the
                    // message.
                    if (root.TryGetProperty("errors", out var errors) &&
                        errors.ValueKind == JsonValueKind.Object &&
                        errors.EnumerateObject().Any())
                    {
                        var summarized = ValidationErrorFormatter.Summarize(
                            errors.EnumerateObject()
                                .Where(p => p.Value.ValueKind == JsonValueKind.Array)
                                .ToDictionary(
                                    p => p.Name,
                                    p => p.Value.EnumerateArray()
                                        .Where(e => e.ValueKind == JsonValueKind.String)
                                        .Select(e => e.GetString()!)
                                        .ToArray()));
                        // When the summary comes back empty, detail and title are tried next.
                        if (summarized.Length > 0)
                            return summarized;
                    }

                    // Order matters: detail is preferred over title. Whitespace-only values are
                    // ignored.
                    foreach (var name in new[] { "detail", "title" })
                    {
                        if (root.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String)
                        {
                            var s = value.GetString();
                            if (!string.IsNullOrWhiteSpace(s))
                                return s!;
                        }
                    }

                    // A JSON object with no usable field yields empty, never its raw JSON text.
                    return string.Empty;
                }

                case JsonValueKind.String:
                    // A JSON string body, such as "\"Name taken\"", is shown unquoted.
                    return doc.RootElement.GetString() ?? string.Empty;
            }
        }
        catch (JsonException)
        {
            // Not JSON; fall through to the raw-body guard below.
        }

        // Plain text is safe to show; an HTML document is not.
        return body.StartsWith('<') ? string.Empty : body;
    }
}
