namespace AtcTrainer.Web.Client.Services;

/// <summary>
/// Per-user <b>non-bootstrap</b> view preferences persisted in localStorage (browser only — these are
/// client-side UI toggles). Runway layers ride on the bootstrap document; this holds the CTAF
/// on-scope toggles and the scope pan behaviour.
/// </summary>
/// <remarks>
/// Shared by the top-level page (restore + save) and the scope, so the sim page never budges. Keyed
/// per user id: <c>anonymous</c> before sign-in, the account id once known — saving again on
/// transition copies the anonymous view to the account (and vice versa). A preferences blob from an
/// older schema simply fails to deserialize and falls back to defaults; nothing stale lingers.
/// </remarks>
public sealed record ViewPreferences(
    List<Guid> ActiveRunwayIds,
    bool DisplayRouteOnSelect = false,
    bool AllowMousePan = true,
    int LabelFontSizePx = 13,
    bool ShowHistoryDots = true,
    int HistoryDotSpanSec = 120,
    bool AlwaysShowJoinCode = false)
{
    /// <summary>Allowed callsign label font sizes, small → large.</summary>
    public static readonly int[] LabelFontSizes = [11, 13, 16];
    /// <summary>
    /// Inclusive bounds that Sanitized clamps a stored history span into, so 0 becomes 5 and 7200
    /// becomes 3600.
    /// </summary>
    public const int MinHistoryDotSpanSec = 5;
    public const int MaxHistoryDotSpanSec = 3600;

    /// <summary>
    /// A new instance on every read, with no runway selected and every other member at its declared
    /// default.
    /// </summary>
    public static ViewPreferences Default => new([]);

    /// <summary>Clamp values read back from storage to sane ranges (old or tampered blobs).</summary>
    internal ViewPreferences Sanitized() =>
        this with
        {
            LabelFontSizePx = LabelFontSizes.Contains(LabelFontSizePx) ? LabelFontSizePx : Default.LabelFontSizePx,
            HistoryDotSpanSec = Math.Clamp(HistoryDotSpanSec, MinHistoryDotSpanSec, MaxHistoryDotSpanSec),
        };
}
