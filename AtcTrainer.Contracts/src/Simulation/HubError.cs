using System.Text.RegularExpressions;

namespace AtcTrainer.Contracts.Simulation;

/// <summary>
/// Encodes/decodes simulation-hub failure messages. A failed hub invocation reaches the client as
/// <c>HubException: &lt;code&gt;|&lt;text&gt;</c>; <see cref="Format"/> builds the payload and
/// <see cref="Parse"/> reads it back, so the two stay in agreement.
/// </summary>
public static class HubError
{
    private const string WrapperMarker = "HubException: ";

    public static string Format(string code, string text) => $"{code}|{text}";

    // The <text> may itself contain "|code|text" (an inner exception's message is echoed by the hub
    // wrapper), so match only the outermost prefix — the first "HubException: " wrapper — to find the
    // message the server threw from.
    private static readonly Regex Prefixed = new(
        @"^(?<code>[a-z_]+)\|(?<text>.*)$",
        RegexOptions.Compiled | RegexOptions.Singleline);

    /// <summary>
    /// Empty or null gives no code; any other text gives no code unless it starts with lowercase
    /// letters or underscores and a pipe, e.g. "quota|Limit" gives ("quota", "Limit").
    /// </summary>
    public static (string? Code, string Message) Parse(string? message)
    {
        if (string.IsNullOrEmpty(message)) return (null, string.Empty);
        // The first wrapper is used so nested echoed prefixes stay inside the outermost thrown payload.
        var marker = message.IndexOf(WrapperMarker, StringComparison.Ordinal);
        var payload = marker >= 0 ? message[(marker + WrapperMarker.Length)..] : message;
        var match = Prefixed.Match(payload);
        return match.Success
            ? (match.Groups["code"].Value, match.Groups["text"].Value)
            : (null, payload);
    }
}
