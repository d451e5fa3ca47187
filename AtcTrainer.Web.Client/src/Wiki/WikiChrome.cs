using System.Net;
using System.Text.RegularExpressions;

namespace AtcTrainer.Web.Client.Wiki;

/// <summary>
/// Pure helpers behind the wiki reader's navigation: heading extraction for
/// the page TOC, slugifying, the "last verified" footer, prev/next
/// neighbours over the manifest, and search over a text index.
/// </summary>
public static partial class WikiChrome
{
    /// <summary>
    /// Extract the in-page TOC entries (H1 – H3) from rendered page HTML.
    /// Markdig has already slugified the anchors using GitHub-flavoured rules,
    /// so the ids here are the real deep-link targets.
    /// </summary>
    public static IReadOnlyList<WikiHeading> HeadingsFromHtml(string html)
    {
        // Null or empty HTML yields an empty list rather than letting the regex run on null.
        if (string.IsNullOrEmpty(html))
        {
            return Array.Empty<WikiHeading>();
        }

        // Group 1 is the level digit (1 to 3 only), group 2 the id Markdig wrote, group 3 the
        // inner HTML; nested tags are stripped and entities decoded, so "A &amp; <code>B</code>"
        // becomes "A & B".
        return
        [
            .. HeadingHtml().Matches(html)
                .Select(m => new WikiHeading(
                    int.Parse(m.Groups[1].Value),
                    m.Groups[2].Value,
                    WebUtility.HtmlDecode(Tags().Replace(m.Groups[3].Value, "")).Trim()))
                // Only the page's own outline; H4 bylines and deep headings
                // stay out of the mini-TOC.
                .Where(h => h.Text.Length > 0)
        ];
    }

    /// <summary>
    /// The table of contents for the home page: its ATX headings, in
    /// document order (skipping code fences). Each heading's <b>level</b> is
    /// its <c>#</c> count, so the home page's own outline nests — and updates
    /// whenever the wiki markdown's headings change — without hard-coding any
    /// of it here. The slug is Markdig's GitHub-flavoured anchor, matching
    /// <see cref="HeadingsFromHtml"/> so in-page links resolve identically.
    /// </summary>
    public static IReadOnlyList<WikiHeading> HeadingsFromMarkdown(string markdown)
    {
        var result = new List<WikiHeading>();
        var inFence = false;
        foreach (var line in markdown.Split('\n'))
        {
            // A fence line flips the state and is itself skipped, so "# comment" lines inside code
            // blocks never become headings; an unclosed fence hides every heading after it.
            if (line.TrimStart().StartsWith("```", StringComparison.Ordinal))
            {
                inFence = !inFence;
                continue;
            }

            if (inFence)
            {
                continue;
            }

            // Splitting on '\n' leaves '\r' on CRLF lines; trimming it keeps the trailing-hash and
            // end-of-line match working for Windows line endings.
            var match = MarkdownHeading().Match(line.TrimEnd('\r'));
            if (!match.Success)
            {
                continue;
            }

            // Only '*' and '`' emphasis marks are removed before slugifying; other inline markdown
            // such as links stays in the text and reaches Slugify as-is.
            var text = match.Groups[2].Value
                .Replace("*", "")
                .Replace("`", "")
                .Trim();
            // Level is the count of leading hashes, 1 to 3; the regex rejects four or more because
            // "####" does not match "#{1,3}\s+".
            result.Add(new WikiHeading(match.Groups[1].Length, Slugify(text), text));
        }

        return result;
    }

    /// <summary>
    /// Port of Markdig's GitHub-flavoured heading-id generation, so deep links
    /// resolve to the same id Markdig assigned: lowercase; letters, digits and
    /// underscore kept (even accented ones); spaces, "-" and "." collapse to a
    /// single hyphen between kept characters; other characters are dropped
    /// (so "1.5 NMi" → "1-5-nmi").
    /// </summary>
    public static string Slugify(string text)
    {
        // separatorNeeded defers the hyphen until the next kept character, so runs like " - " give
        // one hyphen and trailing separators leave none: "Hello - World." becomes "hello-world".
        var id = new List<char>();
        var separatorNeeded = false;
        foreach (var raw in text.ToLowerInvariant())
        {
            if (char.IsLetterOrDigit(raw) || raw == '_')
            {
                // The id.Count check means leading separators never produce a leading hyphen.
                if (separatorNeeded && id.Count > 0)
                {
                    id.Add('-');
                }

                separatorNeeded = false;
                id.Add(raw);
            }
            else if ((raw == ' ' || raw == '-' || raw == '.') && id.Count > 0)
            {
                separatorNeeded = true;
            }
        }

        return new string(id.ToArray());
    }

    /// <summary>Parse the "last verified" date from page markdown, if recorded.</summary>
    public static DateOnly? LastVerified(string markdown)
    {
        if (markdown is null)
        {
            return null;
        }

        // Only the first marker in the page counts; the regex already forces the yyyy-MM-dd shape,
        // but TryParseExact still rejects impossible dates such as 2024-13-40, giving null.
        var match = LastVerifiedComment().Match(markdown);
        return match.Success
            && DateOnly.TryParseExact(match.Groups[1].Value, "yyyy-MM-dd", out var date)
            ? date
            : null;
    }

    /// <summary>
    /// Every real page in reading order (index nodes flattened away) —
    /// the prev/next footer's domain.
    /// </summary>
    public static IReadOnlyList<WikiNode> Pages(IEnumerable<WikiNode>? nodes = null)
    {
        var result = new List<WikiNode>();
        // Pre-order walk: a page comes before its children, and index nodes are skipped but their
        // children are still visited.
        foreach (var node in nodes ?? WikiManifest.Root)
        {
            if (!node.IsIndex)
            {
                result.Add(node);
            }

            result.AddRange(Pages(node.Children));
        }

        return result;
    }

    /// <summary>
    /// Previous/next pages around <paramref name="slug"/> in reading order.
    /// Null when the page isn't in the manifest, or at either end.
    /// </summary>
    public static (WikiNode? Previous, WikiNode? Next) Neighbours(string slug)
    {
        var pages = Pages();
        // Pages is rebuilt on every call; the slug must match exactly (ordinal), and the first
        // match wins if a slug repeats.
        var index = pages.ToList().FindIndex(p => p.Slug == slug);
        // At the first page Previous is null, at the last Next is null; a one-page list gives
        // (null, null).
        return index < 0
            ? (null, null)
            : (index > 0 ? pages[index - 1] : null, index < pages.Count - 1 ? pages[index + 1] : null);
    }

    /// <summary>
    /// Search the prebuilt text index for <paramref name="query"/>: every
    /// whitespace-separated word must appear (ordinal-ignore-case) in an
    /// entry's text, which may be a whole page or one section. Page hits rank
    /// above heading-only matches (stable), so a page whose title matches
    /// still leads its own deep links. Capped at <paramref name="max"/>.
    /// </summary>
    public static IReadOnlyList<WikiSearchEntry> Search(
        IEnumerable<WikiSearchEntry> index, string query, int max = 30)
    {
        // Splitting only on ' ' means tabs or newlines in the query stay inside a word; a blank or
        // all-space query returns nothing rather than the whole index.
        var words = query.Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        return words.Length == 0
            ? Array.Empty<WikiSearchEntry>()
            : [.. index
                .Where(e => words.All(w => e.Text.Contains(w, StringComparison.OrdinalIgnoreCase)))
                .OrderBy(e => e.Heading is null ? 0 : 1)
                .Take(max)];
    }

    /// <summary>
    /// The client-side build of the search index: one entry per manifest node
    /// plus one per in-page heading below level 1 from any provided heading
    /// outlines — keyed by page slug; nodes without one index as node entries
    /// only.
    /// </summary>
    public static IReadOnlyList<WikiSearchEntry> BuildIndex(
        IReadOnlyDictionary<string, IReadOnlyList<WikiHeading>> headingsBySlug)
    {
        var entries = new List<WikiSearchEntry>();

        // Local recursive walk so entries follow manifest reading order, with each node's headings
        // right after its own entry.
        void Walk(IEnumerable<WikiNode> nodes)
        {
            foreach (var node in nodes)
            {
                // Index nodes get an entry too, so grouping titles are searchable even though
                // Pages leaves them out.
                entries.Add(new WikiSearchEntry(node, null));
                if (headingsBySlug.TryGetValue(node.Slug, out var headings))
                {
                    // Level 1 is skipped because it repeats the page title already covered by the
                    // node entry.
                    entries.AddRange(headings
                        .Where(h => h.Level > 1)
                        .Select(h => new WikiSearchEntry(node, h)));
                }

                Walk(node.Children);
            }
        }

        Walk(WikiManifest.Root);
        return entries;
    }

    /// <summary>
    /// Needs the id attribute directly after the tag name; headings without one, or with other
    /// attributes first, are not matched. The \1 backreference requires the same closing level.
    /// </summary>
    [GeneratedRegex("<h([1-3]) id=\"([^\"]+)\"[^>]*>(.*?)</h\\1>", RegexOptions.Singleline)]
    private static partial Regex HeadingHtml();

    [GeneratedRegex("<[^>]+>")]
    private static partial Regex Tags();

    /// <summary>
    /// Case-insensitive, so a "LAST-VERIFIED" marker also counts; whitespace around the date is
    /// allowed.
    /// </summary>
    [GeneratedRegex(@"<!--\s*last-verified:\s*([0-9]{4}-[0-9]{2}-[0-9]{2})\s*-->", RegexOptions.IgnoreCase)]
    private static partial Regex LastVerifiedComment();

    /// <summary>
    /// The optional closing hashes and whitespace are trimmed by the lazy group, so "## Title ##"
    /// yields "Title".
    /// </summary>
    [GeneratedRegex(@"^(#{1,3})\s+(.+?)\s*#*\s*$", RegexOptions.Multiline)]
    private static partial Regex MarkdownHeading();
}
