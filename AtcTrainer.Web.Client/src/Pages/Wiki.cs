/*
 * Serves the in-app help pages. Each time the route parameters change, the slug is resolved
 * against the manifest, the view state is reset, and the page either restores its chapter from
 * state persisted during prerendering or fetches the markdown and renders it to HTML. Index nodes
 * list their child pages and have no markdown. The sidebar shows either the navigation tree or
 * search results, built from a heading index that is made once and shared through a static field.
 * A persisting callback is re-registered on every navigation, so the chapter being shown is what
 * crosses the prerender hand-off.
 */
using System.Net.Http;
using AtcTrainer.Web.Client.Shared;
using AtcTrainer.Web.Client.Wiki;
using Markdig;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace AtcTrainer.Web.Client.Pages;

/// <summary>
/// The built-in help, reachable at <c>/wiki</c> and deep-linkable by topic (for example
/// <c>/wiki/controlling-traffic</c>); the root is the Introduction.
///
/// The navigation tree is generated from <see cref="WikiManifest"/>. The markdown for a chapter is fetched
/// from <c>wiki/</c> at runtime and rendered with Markdig and its advanced extensions. Searching builds an
/// index of the headings of every page the first time it is used.
/// </summary>
[Authorize]
[Route("/wiki")]
[Route("/wiki/{Slug}")]
[Wiki.WebAssemblyRenderMode]
public class Wiki : ComponentBase, IDisposable
{
    /// <summary>
    /// Static, so the Markdig pipeline is built once and shared by every instance of the page.
    /// </summary>
    private static readonly MarkdownPipeline Pipeline =
        new MarkdownPipelineBuilder().UseAdvancedExtensions().Build();

    [Parameter] public string? Slug { get; set; }

    [Inject] private HttpClient Http { get; set; } = null!;

    // Carries the rendered chapter across the prerender → WebAssembly hand-off so the markdown does not
    // have to be fetched and rendered a second time once the client runtime is ready.
    [Inject] private PersistentComponentState ApplicationState { get; set; } = null!;

    /// <summary>
    /// Null after parameters are set means the slug matched no manifest entry; the content area
    /// then shows the not-found state.
    /// </summary>
    private WikiNode? currentNode;
    private IReadOnlyList<WikiHeading> outline = Array.Empty<WikiHeading>();
    /// <summary>
    /// Null while a chapter is loading or failed to load; with no error set, a null value shows the
    /// skeleton.
    /// </summary>
    private string? renderedHtml;
    private string? loadError;
    private string? lastVerified;
    private WikiNode? previous;
    private WikiNode? next;
    private bool menuOpen;
    private string searchText = "";
    private IReadOnlyList<WikiSearchEntry> results = Array.Empty<WikiSearchEntry>();
    private bool indexLoading;
    /// <summary>
    /// Static, so the index is built by the first search on any instance and then reused by all
    /// later instances without refetching.
    /// </summary>
    private static IReadOnlyList<WikiSearchEntry>? searchIndex;
    private PersistingComponentStateSubscription persistingSubscription;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The sequence numbers passed to the builder are fixed literals that Blazor's diffing
        // relies on, so keep each one constant and unique within its method when editing.
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
        {
            title.AddMarkupContent(2, "Wiki — ");
            title.AddContent(3, currentNode?.Title ?? "ATC Trainer");
        }));
        builder.CloseComponent();

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "wiki-layout");
        RenderSidebar(builder);
        RenderContent(builder);
        builder.CloseElement();
    }

    private void RenderSidebar(RenderTreeBuilder builder)
    {
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "wiki-sidebar");

        builder.OpenElement(12, "button");
        builder.AddAttribute(13, "type", "button");
        builder.AddAttribute(14, "class", "btn wiki-menu-toggle");
        builder.AddAttribute(15, "aria-expanded", menuOpen.ToString().ToLowerInvariant());
        builder.AddAttribute(16, "aria-controls", "wiki-nav");
        // The callback is created with this component as receiver, so Blazor re-renders after the
        // flag flips.
        builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { menuOpen = !menuOpen; }));
        builder.AddContent(18, menuOpen ? "Hide help pages" : "Browse help pages");
        builder.CloseElement();

        builder.OpenElement(20, "nav");
        builder.AddAttribute(21, "id", "wiki-nav");
        // When the menu is closed the class string keeps a trailing space, which is harmless.
        builder.AddAttribute(22, "class", "wiki-tree " + (menuOpen ? "wiki-tree-open" : ""));
        builder.AddAttribute(23, "aria-label", "Help pages");

        builder.OpenElement(24, "div");
        builder.AddAttribute(25, "class", "wiki-search");
        builder.AddMarkupContent(26, "<label class=\"visually-hidden\" for=\"wiki-search-input\">Search help pages</label>");
        builder.OpenElement(27, "input");
        builder.AddAttribute(28, "id", "wiki-search-input");
        builder.AddAttribute(29, "type", "search");
        builder.AddAttribute(30, "class", "input");
        builder.AddAttribute(31, "placeholder", "Search help…");
        builder.AddAttribute(32, "autocomplete", "off");
        builder.AddAttribute(33, "value", searchText);
        builder.AddAttribute(34, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnSearchInputAsync));
        builder.CloseElement();
        builder.CloseElement();

        // A non-blank query replaces the whole navigation tree with the result list; clearing the
        // box brings the tree back.
        if (!string.IsNullOrWhiteSpace(searchText))
        {
            builder.OpenElement(40, "div");
            builder.AddAttribute(41, "class", "wiki-search-status");
            builder.AddAttribute(42, "role", "status");
            builder.AddAttribute(43, "aria-live", "polite");
            // indexLoading is only true while the first index build is awaited, so later searches
            // go straight to a count.
            if (indexLoading)
            {
                builder.AddMarkupContent(44, "<span>Searching…</span>");
            }
            else
            {
                builder.OpenElement(45, "span");
                // For example, 0 results gives "No matches", 1 gives "1 match" and 7 gives "7
                // matches".
                builder.AddContent(46, results.Count == 0 ? "No matches" : results.Count == 1 ? "1 match" : $"{results.Count} matches");
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(50, "ul");
            builder.AddAttribute(51, "class", "wiki-results");
            foreach (var entry in results)
            {
                builder.OpenElement(52, "li");
                builder.OpenElement(53, "a");
                builder.AddAttribute(54, "href", entry.Href);
                // The href still performs the navigation; this handler only clears the query and
                // closes the mobile menu so the tree shows again.
                builder.AddAttribute(55, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseSearch));
                builder.OpenElement(56, "span");
                builder.AddAttribute(57, "class", "wiki-result-text");
                builder.AddContent(58, entry.Text);
                builder.CloseElement();
                // Heading matches also show the owning page title; entries without a heading are
                // whole pages, whose text already names the page.
                if (entry.Heading is not null)
                {
                    builder.OpenElement(59, "span");
                    builder.AddAttribute(60, "class", "wiki-result-page");
                    builder.AddContent(61, entry.Page.Title);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(70, "ul");
            builder.AddAttribute(71, "class", "wiki-tree-root");
            foreach (var node in WikiManifest.Root)
            {
                builder.OpenComponent<WikiTreeItem>(72);
                builder.AddComponentParameter(73, "Node", node);
                builder.CloseComponent();
            }
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(80, "div");
        builder.AddAttribute(81, "class", "wiki-content");

        // The branches are checked in priority order: an error wins even if HTML was partly
        // produced, then not-found, then index pages, then loaded content, else the loading
        // skeleton.
        if (loadError is not null)
        {
            builder.OpenElement(82, "div");
            builder.AddAttribute(83, "class", "alert alert-error");
            builder.AddAttribute(84, "role", "alert");
            builder.AddContent(85, loadError);
            builder.CloseElement();
        }
        else if (currentNode is null)
        {
            builder.OpenComponent<EmptyState>(86);
            builder.AddComponentParameter(87, "Title", "Page not found.");
            builder.AddComponentParameter(88, "Body", "This help page does not exist. Browse the pages on the left or search for a topic.");
            builder.AddComponentParameter(89, "ActionText", "Open the table of contents");
            builder.AddComponentParameter(90, "ActionHref", "/wiki/toc");
            builder.CloseComponent();
        }
        else if (currentNode.IsIndex)
        {
            builder.OpenElement(91, "h1");
            builder.AddContent(92, currentNode.Title);
            builder.CloseElement();
            builder.OpenComponent<WikiIndexList>(93);
            // Index pages have no markdown; they render a heading and a list of target nodes from
            // IndexTargets.
            builder.AddComponentParameter(94, "Nodes", IndexTargets());
            builder.CloseComponent();
        }
        else if (renderedHtml is not null)
        {
            // Level-1 headings are left out of the on-page outline, so a page whose only heading
            // is an H1 gets no outline box.
            if (outline.Any(x => x.Level > 1))
            {
                builder.OpenElement(100, "nav");
                builder.AddAttribute(101, "class", "wiki-toc");
                builder.AddAttribute(102, "aria-label", "On this page");
                builder.OpenElement(103, "details");
                builder.AddMarkupContent(104, "<summary>On this page</summary>");
                builder.OpenElement(105, "ul");
                foreach (var heading in outline.Where(x => x.Level > 1))
                {
                    builder.OpenElement(106, "li");
                    builder.AddAttribute(107, "class", "wiki-toc-l" + heading.Level);
                    builder.OpenElement(108, "a");
                    // Links keep the page slug and add the heading id as a fragment, so they jump
                    // within the current chapter.
                    builder.AddAttribute(109, "href", "/wiki/" + currentNode.Slug + "#" + heading.Id);
                    builder.AddContent(110, heading.Text);
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(111, "div");
            builder.AddAttribute(112, "class", "wiki-markdown");
            // MarkupString inserts the Markdig output as raw, unescaped HTML.
            builder.AddContent(113, (MarkupString)renderedHtml);
            builder.CloseElement();

            builder.OpenElement(114, "footer");
            builder.AddAttribute(115, "class", "wiki-page-footer");
            builder.OpenElement(116, "p");
            builder.AddAttribute(117, "class", "wiki-verified");
            // An empty string, which is what PersistLoadedState stores for a missing date, is
            // treated the same as null here.
            builder.AddContent(118, !string.IsNullOrEmpty(lastVerified)
                ? "Last verified " + lastVerified
                : "Not yet verified against the current release");
            builder.CloseElement();

            builder.OpenElement(119, "nav");
            builder.AddAttribute(120, "class", "wiki-pager");
            builder.AddAttribute(121, "aria-label", "Previous and next page");
            if (previous is not null)
            {
                builder.OpenElement(122, "a");
                builder.AddAttribute(123, "class", "wiki-pager-link wiki-pager-prev");
                builder.AddAttribute(124, "rel", "prev");
                builder.AddAttribute(125, "href", "/wiki/" + previous.Slug);
                builder.AddMarkupContent(126, "<span class=\"wiki-pager-dir\">Previous</span> ");
                builder.AddContent(127, previous.Title);
                builder.CloseElement();
            }
            if (next is not null)
            {
                builder.OpenElement(128, "a");
                builder.AddAttribute(129, "class", "wiki-pager-link wiki-pager-next");
                builder.AddAttribute(130, "rel", "next");
                builder.AddAttribute(131, "href", "/wiki/" + next.Slug);
                builder.AddMarkupContent(132, "<span class=\"wiki-pager-dir\">Next</span> ");
                builder.AddContent(133, next.Title);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            builder.OpenComponent<ListSkeleton>(134);
            builder.AddComponentParameter(135, "Rows", 6);
            builder.AddComponentParameter(136, "Label", "Loading page…");
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    protected override async Task OnParametersSetAsync()
    {
        // A missing or blank slug, as on the bare /wiki route, falls back to the introduction
        // page.
        var slug = string.IsNullOrWhiteSpace(Slug) ? "introduction" : Slug;
        currentNode = WikiManifest.Find(slug);
        // Clearing these before any await means the previous chapter is never shown under the new
        // title; the skeleton appears until the fetch finishes.
        renderedHtml = null;
        loadError = null;
        lastVerified = null;
        outline = Array.Empty<WikiHeading>();
        if (currentNode is not null)
        {
            (previous, next) = WikiChrome.Neighbours(currentNode.Slug);
        }
        else
        {
            previous = null;
            next = null;
        }

        // Navigating always collapses the mobile menu.
        menuOpen = false;

        // Re-register on every parameter change so the chapter now shown is the one that gets persisted.
        persistingSubscription.Dispose();
        // The callback reads the fields when the framework persists state, so it captures whatever
        // chapter is loaded at that moment.
        persistingSubscription = ApplicationState.RegisterOnPersisting(PersistLoadedState);

        // A true result also covers pages with no markdown file, which ends the method without
        // fetching.
        if (TryRestoreFromPersistedState())
        {
            // Only the HTML and date are persisted, so the outline is derived again from the
            // restored HTML.
            outline = WikiChrome.HeadingsFromHtml(renderedHtml!);
            return;
        }

        var markdownFile = currentNode?.MarkdownFile;
        if (markdownFile is null)
        {
            return;
        }

        string markdown;
        try
        {
            // The relative path is resolved against the HttpClient's base address.
            markdown = await Http.GetStringAsync("wiki/" + markdownFile);

            // A quick navigation to another topic can leave this fetch in flight while Blazor reuses the
            // same page instance; bail out if the user has already moved elsewhere so the late result
            // cannot clobber the newer page.
            if (currentNode?.MarkdownFile != markdownFile)
            {
                return;
            }
        }
        catch (Exception ex)
        {
            // ApiProblem.Describe turns the exception into the message shown in the alert.
            loadError = "Could not load this chapter: " + ApiProblem.Describe(ex);
            return;
        }

        try
        {
            // A failure in any of these three steps reports a render error; because loadError is
            // checked first when rendering, the error shows even if renderedHtml was already
            // assigned.
            renderedHtml = Markdown.ToHtml(markdown, Pipeline);
            outline = WikiChrome.HeadingsFromHtml(renderedHtml);
            // The date is formatted as day without a leading zero, abbreviated month name and
            // four-digit year; a null result leaves lastVerified null.
            lastVerified = WikiChrome.LastVerified(markdown)?.ToString("d MMM yyyy");
        }
        catch (Exception ex)
        {
            loadError = "Could not render this chapter: " + ApiProblem.Describe(ex);
        }
    }

    private bool TryRestoreFromPersistedState()
    {
        if (currentNode?.MarkdownFile is null)
        {
            // Returning true here stops OnParametersSetAsync before it tries to fetch.
            return true; // not a chapter to restore
        }

        // Keys use the raw Slug parameter, not the introduction fallback, matching the keys
        // written by PersistLoadedState. TryTakeFromJson removes an entry when it takes it, so
        // each persisted chapter is restored at most once.
        if (!ApplicationState.TryTakeFromJson<string?>("renderedHtml:" + Slug, out var restored) ||
            restored is null)
        {
            return false;
        }

        renderedHtml = restored;
        // A missing date entry leaves lastVerified null, which the footer shows as not yet
        // verified.
        lastVerified = ApplicationState.TryTakeFromJson<string?>("lastVerified:" + Slug, out var verified)
            ? verified
            : null;
        return true;
    }

    private Task PersistLoadedState()
    {
        // Nothing is persisted for index pages, failed loads or chapters still loading, so the
        // client fetches those itself.
        if (currentNode?.MarkdownFile is not null && renderedHtml is not null)
        {
            ApplicationState.PersistAsJson("renderedHtml:" + Slug, renderedHtml);
            ApplicationState.PersistAsJson("lastVerified:" + Slug, lastVerified ?? "");
        }

        return Task.CompletedTask;
    }

    public void Dispose()
    {
        // Removes the persisting callback so it no longer runs for a page that is gone.
        persistingSubscription.Dispose();
    }

    private async Task OnSearchInputAsync(ChangeEventArgs e)
    {
        // A null input value is treated as an empty query.
        searchText = e.Value?.ToString() ?? "";
        if (string.IsNullOrWhiteSpace(searchText))
        {
            results = Array.Empty<WikiSearchEntry>();
            return;
        }

        if (searchIndex is null)
        {
            indexLoading = true;
            // Forces a render so "Searching…" appears before the page fetches start.
            StateHasChanged();
            searchIndex = await BuildSearchIndexAsync();
            indexLoading = false;
        }

        // Results are capped at 30 entries.
        results = WikiChrome.Search(searchIndex, searchText, 30);
    }

    private void CloseSearch()
    {
        searchText = "";
        results = Array.Empty<WikiSearchEntry>();
        menuOpen = false;
    }

    private async Task<IReadOnlyList<WikiSearchEntry>> BuildSearchIndexAsync()
    {
        // Every page listed by WikiChrome.Pages is fetched in parallel; a page whose fetch or
        // parsing throws contributes an empty heading list instead of failing the whole search.
        var pages = WikiChrome.Pages()
            .Select(async p =>
            {
                try
                {
                    string markdown = await Http.GetStringAsync("wiki/" + p.MarkdownFile);
                    return (p.Slug, WikiChrome.HeadingsFromMarkdown(markdown));
                }
                catch (Exception)
                {
                    return (p.Slug, (IReadOnlyList<WikiHeading>)Array.Empty<WikiHeading>());
                }
            });
        var fetched = await Task.WhenAll(pages);
        // ToDictionary throws on a repeated key, so every page slug must be unique.
        return WikiChrome.BuildIndex(fetched.ToDictionary(p => p.Item1, p => p.Item2));
    }

    private IReadOnlyList<WikiNode> IndexTargets()
    {
        // Only called from the IsIndex branch of RenderContent, where currentNode is non-null. The
        // "toc" page lists every top-level node except itself; other index pages list their own
        // children.
        if (currentNode!.Slug == "toc")
        {
            return WikiManifest.Root.Where(n => n.Slug != "toc").ToList();
        }

        return currentNode.Children;
    }

    /// <summary>
    /// Applied as the attribute on the enclosing class, this pins the page to interactive
    /// WebAssembly rendering.
    /// </summary>
    private sealed class WebAssemblyRenderModeAttribute : RenderModeAttribute
    {
        public override IComponentRenderMode Mode => RenderMode.InteractiveWebAssembly;
    }
}
