using Microsoft.AspNetCore.Components.Routing;

namespace AtcTrainer.Web.Client.Shared;

// Top-nav entry. Match defaults to Prefix so section links stay highlighted
// inside their group.
public sealed record NavItem(string Label, string Href, NavLinkMatch Match = NavLinkMatch.Prefix);

// A top-nav dropdown, active when one of its ActivePrefixes starts the
// current path.
public sealed record NavGroup(
    string Key,
    string Label,
    string Href,
    string[] ActivePrefixes,
    IReadOnlyList<NavItem> Items,
    bool ShowSectionNav = false)
{
    /// <summary>
    /// The match is a plain prefix test, so "/admin" also matches "/administrator"; end a prefix
    /// with a slash where that matters.
    /// </summary>
    public bool Matches(string path) =>
        ActivePrefixes.Any(p => path.StartsWith(p, StringComparison.OrdinalIgnoreCase));

    // The item that highlights for the given current path: among items whose
    // href equals or prefixes the path, the longest href wins.
    public NavItem? CurrentItem(string path) =>
        Items
            .Where(i =>
                path.Equals(i.Href, StringComparison.OrdinalIgnoreCase) ||
                path.StartsWith(i.Href.TrimEnd('/') + "/", StringComparison.OrdinalIgnoreCase))
            .OrderByDescending(i => i.Href.Length)
            .FirstOrDefault();

    // Breadcrumb trail: the group, then the page, then any further trail. The
    // page links to its nav entry (by label) only when a trail follows it.
    public IReadOnlyList<Crumb> Crumbs(string pageLabel, params Crumb[] trail)
    {
        // The lookup goes by label, not path, so a page title that differs from its nav label gets
        // no link.
        var item = Items.FirstOrDefault(i => string.Equals(i.Label, pageLabel, StringComparison.OrdinalIgnoreCase));
        var crumbs = new List<Crumb> { new(Label, Href) };
        // With no trail the page is the last crumb and stays unlinked, as the current page.
        crumbs.Add(trail.Length == 0
            ? new(pageLabel, null)
            : new(pageLabel, item?.Href));
        crumbs.AddRange(trail);
        return crumbs;
    }
}
