/*
 * Tests the wiki's page view and the WikiChrome helpers behind it. One test renders a page and
 * searches it through the stub server, signed in. The rest call the helpers directly: heading
 * extraction from markdown, checked against Markdig's own HTML ids; search over a hand-built
 * index; and previous/next neighbours from the manifest.
 */
using AtcTrainer.Web.Client.Wiki;
using Bunit;
using Markdig;

namespace AtcTrainer.Web.Client.Tests;

public class WikiTests(StubServer server) : IClassFixture<StubServer>
{
    [Fact]
    public async Task Wiki_shows_a_page_from_its_markdown_and_search_finds_it_by_a_heading()
    {
        // The test signs in because a signed-out visit to a wiki path is sent to sign-in, as a
        // SharedTests test expects.
        await using var ctx = await server.ContextAsync("trainee");
        var page = ctx.Render<Pages.Wiki>(p => p.Add(x => x.Slug, "glossary"));
        // The markdown arrives after the first render, so the checks retry for up to 10 s: the
        // title, the outline link to the squawk anchor, and the next-page link.
        page.WaitForAssertion(() =>
        {
            Assert.Equal("Glossary", page.Find(".wiki-markdown h1").TextContent);
            Assert.Contains("/wiki/glossary#squawk", page.Find(".wiki-toc").InnerHtml);
            Assert.Equal("/wiki/path-student", page.Find(".wiki-pager-next").GetAttribute("href"));
        }, TimeSpan.FromSeconds(10));

        // Ui.Act retries until the search box exists. Search results are expected to link straight
        // to the heading's anchor.
        await Ui.Act(() => page.Find("#wiki-search-input").InputAsync(new() { Value = "squawk" }));
        page.WaitForAssertion(() =>
            Assert.Equal("/wiki/glossary#squawk", page.Find(".wiki-results a").GetAttribute("href")), TimeSpan.FromSeconds(10));
    }

    /// <summary>
    /// Each expected entry reads "level:id:text". The fenced "# not a heading" is skipped, emphasis
    /// and closing hashes are stripped from the text, and "&amp;" and parentheses drop out of the
    /// id. Level 4 headings are left out, and CRLF input works.
    /// </summary>
    [Theory]
    [InlineData("# Title\n## A *bold* part ##\n```\n# not a heading\n```\n### Tower & Ground (info)", "2:a-bold-part:A bold part|3:tower-ground-info:Tower & Ground (info)")]
    [InlineData("## Wind\r\n#### Too deep\r\n", "2:wind:Wind")]
    public void Headings_from_markdown_skip_fences_and_match_markdig_ids(string markdown, string expected)
    {
        // Level 1 is filtered out because it is the page title, not an outline entry.
        var fromMarkdown = WikiChrome.HeadingsFromMarkdown(markdown).Where(h => h.Level > 1);
        Assert.Equal(expected, string.Join("|", fromMarkdown.Select(h => $"{h.Level}:{h.Id}:{h.Text}")));
        // Markdig's own ids for the same markdown must be the ones the outline and search link to.
        var html = Markdown.ToHtml(markdown, new MarkdownPipelineBuilder().UseAdvancedExtensions().Build());
        // The same expected string is required from Markdig's HTML, so ids worked out from raw
        // markdown must agree with the ids Markdig renders.
        Assert.Equal(expected, string.Join("|", WikiChrome.HeadingsFromHtml(html).Where(h => h.Level > 1).Select(h => $"{h.Level}:{h.Id}:{h.Text}")));
    }

    /// <summary>
    /// The cases cover case-insensitive prefixes ("GLOSS"), every word being needed ("first
    /// session"), and blank or unmatched queries giving no result. A page title ranks above the
    /// introduction's "Glossary words" heading.
    /// </summary>
    [Theory]
    [InlineData("glossary", "Glossary")]
    [InlineData("GLOSS", "Glossary")]
    [InlineData("squawk", "Squawk")]
    [InlineData("first session", "Your First Session")]
    [InlineData("   ", null)]
    [InlineData("nothing-like-this", null)]
    public void Search_needs_every_word_and_ranks_pages_before_headings(string query, string? first)
    {
        var glossary = WikiManifest.Find("glossary")!;
        // The index is built from headings keyed by slug, so the test controls exactly what can
        // match.
        var index = WikiChrome.BuildIndex(new Dictionary<string, IReadOnlyList<WikiHeading>>
        {
            ["introduction"] = [new(2, "glossary-words", "Glossary words")],
            ["glossary"] = [new(1, "glossary", "Glossary"), new(2, "squawk", "Squawk")],
        });
        var results = WikiChrome.Search(index, query);
        Assert.Equal(first, results.FirstOrDefault()?.Text);
        // A page's level-1 heading must never be a result of its own, since the page entry already
        // stands for it.
        Assert.DoesNotContain(results, r => r.Page == glossary && r.Heading?.Level == 1);
    }

    [Theory]
    [InlineData("start-here", null, "introduction")]
    [InlineData("glossary", "quick-start", "path-student")]
    [InlineData("troubleshooting", "accessibility", null)]
    [InlineData("paths", null, null)]
    public void Previous_and_next_skip_index_nodes(string slug, string? previous, string? next)
    {
        // Index nodes such as "paths" are skipped as neighbours: glossary goes from quick-start to
        // path-student. An index node itself gets neither neighbour.
        var (p, n) = WikiChrome.Neighbours(slug);
        Assert.Equal(previous, p?.Slug);
        Assert.Equal(next, n?.Slug);
    }
}
