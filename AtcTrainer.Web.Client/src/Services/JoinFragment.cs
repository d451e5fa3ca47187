using Microsoft.AspNetCore.Components;

namespace AtcTrainer.Web.Client.Services;

/// <summary>
/// The shareable join link: <c>/simulation#join=CODE</c>.
/// </summary>
/// <remarks>
/// A fragment rather than a query string. The fragment is never sent to the server, so a
/// classroom code cannot land in access logs or a Referer header. That matters: the code is
/// the whole authority for joining, so a link that leaks it could be used by someone who was
/// never meant to have one.
/// </remarks>
public static class JoinFragment
{
    private const string Prefix = "join=";

    /// <summary>
    /// Where a joining code is held between the link and the page accepting it.
    /// </summary>
    public const string StorageKey = "atc.pendingJoin";

    /// <summary>Builds the absolute link for a join code.</summary>
    public static string BuildLink(NavigationManager nav, string code) =>
        nav.ToAbsoluteUri("/simulation").ToString() + "#" + Prefix + Uri.EscapeDataString(code);

    /// <summary>
    /// Reads a code out of a fragment (<c>#join=CODE</c>).
    /// </summary>
    public static bool TryRead(string? fragment, out string code)
    {
        // The out value is empty on every failed path.
        code = "";
        var value = (fragment ?? "").TrimStart('#');
        // The prefix is matched case-insensitively, so "#JOIN=abc" is read too.
        if (!value.StartsWith(Prefix, StringComparison.OrdinalIgnoreCase))
            return false;
        // Unescaped before validation, so an escaped non-alphanumeric character is still rejected.
        return TryReadCode(Uri.UnescapeDataString(value[Prefix.Length..]), out code);
    }

    /// <summary>
    /// Validates a code before it is used, since a fragment is attacker-supplied input: it is
    /// trimmed, length-capped, and restricted to ASCII letters and digits. Rejected here
    /// rather than sent, so a crafted link cannot put noise in the join box or log lines.
    /// </summary>
    public static bool TryReadCode(string? raw, out string code)
    {
        code = (raw ?? "").Trim();
        // Trimmed length must be 1 to 32; " AB12 " becomes "AB12", and "AB-12" is rejected.
        if (code.Length is > 32 or 0 || !code.All(char.IsAsciiLetterOrDigit))
        {
            code = "";
            return false;
        }
        return true;
    }
}
