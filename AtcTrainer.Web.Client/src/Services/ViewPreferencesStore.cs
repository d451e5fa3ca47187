using System.Text.Json;
using Microsoft.JSInterop;

namespace AtcTrainer.Web.Client.Services;

/// <summary>
/// Reads and writes <see cref="ViewPreferences"/> to localStorage, keyed per user. Shared by the
/// top-level page (restore + save) and the scope, so the sim page never budges.
/// </summary>
/// <remarks>
/// The key is <c>atc.sim.view.&lt;idOrAnonymous&gt;</c>: before sign-in a viewer uses the
/// <c>anonymous</c> key, on sign-in their session switches to the account id — and since the page
/// re-saves on that transition, the anonymous preferences are copied into the account slot (and back
/// again on sign-out). No global, unkeyed key, so nothing lingers between accounts. A preferences
/// blob from an older schema simply fails to deserialize and falls back to defaults.
/// </remarks>
public sealed class ViewPreferencesStore(IJSRuntime js)
{
    private const string KeyPrefix = "atc.sim.view.";

    /// <summary>
    /// Format "N" gives 32 hex digits with no hyphens, so the key is the prefix plus that id, or
    /// the prefix plus "anonymous" when no id is known.
    /// </summary>
    private static string Key(Guid? userId) => KeyPrefix + (userId?.ToString("N") ?? "anonymous");

    public async Task<ViewPreferences> LoadAsync(Guid? userId)
    {
        try
        {
            // A missing key comes back as null and is treated like an empty blob, so a first visit
            // loads the defaults.
            var json = await js.InvokeAsync<string?>("localStorage.getItem", Key(userId));
            if (string.IsNullOrWhiteSpace(json)) return ViewPreferences.Default;
            // Member names must match the Stored record exactly; a blob with a renamed or retyped
            // member throws and lands in the catch.
            var s = JsonSerializer.Deserialize<Stored>(json);
            // A JSON literal null deserializes to null here, so it also yields the defaults rather
            // than an exception.
            return s == null
                ? ViewPreferences.Default
                : new ViewPreferences([], s.DisplayRouteOnSelect, s.AllowMousePan, s.LabelFontSizePx,
                    s.ShowHistoryDots, s.HistoryDotSpanSec, s.AlwaysShowJoinCode).Sanitized();
        }
        catch
        {
            // Any failure, whether JS interop, storage access or malformed JSON, degrades to
            // defaults so loading never throws to the caller.
            return ViewPreferences.Default;
        }
    }

    public async Task SaveAsync(Guid? userId, ViewPreferences view)
    {
        try
        {
            // Runway ids are left out, so a load always starts with an empty runway list whatever
            // was selected when saving.
            var json = JsonSerializer.Serialize(
                new Stored(view.DisplayRouteOnSelect, view.AllowMousePan, view.LabelFontSizePx,
                    view.ShowHistoryDots, view.HistoryDotSpanSec, view.AlwaysShowJoinCode));
            await js.InvokeVoidAsync("localStorage.setItem", Key(userId), json);
        }
        catch
        {
            // Non-critical — preferences just won't survive a reload in this browser.
        }
    }

    /// <summary>
    /// Runway choices belong to the bootstrap document (they drive which runway layers are
    /// subscribed), so they stay out of this blob.
    /// </summary>
    private sealed record Stored(
        bool DisplayRouteOnSelect,
        bool AllowMousePan,
        int LabelFontSizePx,
        bool ShowHistoryDots,
        int HistoryDotSpanSec,
        bool AlwaysShowJoinCode = false);
}
