using System.Text.RegularExpressions;

namespace AtcTrainer.Web.Client.Services;

/// <summary>
/// Reads the server's log-in throttle message, so the lobby can tell a host how long to
/// wait rather than just saying "try again later".
/// </summary>
/// <remarks>
/// The server words the throttle as "Too many failed attempts. Try again in {n} seconds."
/// — only the wait is pulled out here.
/// </remarks>
public static class JoinThrottle
{
    /// <summary>
    /// The pattern accepts both "second" and "seconds", so a wait of 1 still parses; any other
    /// wording yields no match.
    /// </summary>
    private static readonly Regex Pattern = new(
        @"Too many failed attempts\. Try again in (\d+) seconds?\.",
        RegexOptions.Compiled);

    public static int? TryParseSeconds(string? message)
    {
        if (message is null)
            return null;

        var match = Pattern.Match(message);
        // A digit run too long for an int fails TryParse and returns null rather than throwing.
        return match.Success && int.TryParse(match.Groups[1].Value, out var seconds)
            ? seconds
            : null;
    }
}
