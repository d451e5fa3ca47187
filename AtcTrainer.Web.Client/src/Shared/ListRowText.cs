namespace AtcTrainer.Web.Client.Shared;

// Joins list-row metadata segments with a middle dot, dropping blank parts:
// the admin grids' convention for every "thing · scope · state" line. Null
// parts and blanks alike are skipped, so callers can pass optional segments
// unconditionally.
public static class ListRowText
{
    /// <summary>
    /// Whitespace-only parts are dropped too, and no parts at all gives an empty string.
    /// </summary>
    public static string Join(params string?[] parts) =>
        string.Join(" · ", parts.Where(p => !string.IsNullOrWhiteSpace(p)));
}
