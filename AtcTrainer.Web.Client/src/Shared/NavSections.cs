/*
 * Defines the app's four top-level navigation groups and picks which one, if any, gets a section
 * nav for a given path. Each group carries its own landing Href, the path prefixes listed as
 * making it active, and its menu items. SectionNavFor walks All in declaration order and returns
 * the first group that has ShowSectionNav set and whose Matches(path) is true. Only World Editor
 * and Admin set that flag.
 */
using AtcTrainer.Web.Client.Services;
using Microsoft.AspNetCore.Components.Routing;

namespace AtcTrainer.Web.Client.Shared;

public static class NavSections
{
    /// <summary>
    /// Builds an item matched by prefix, so the link stays highlighted on nested pages, e.g.
    /// "/admin/users" on "/admin/users/42".
    /// </summary>
    private static NavItem Item(string label, string href)
        => new(label, href, NavLinkMatch.Prefix);

    /// <summary>
    /// Returns null when no group qualifies, e.g. for any Simulator or Organization path, because
    /// those groups have ShowSectionNav false. The first match in All wins.
    /// </summary>
    public static NavGroup? SectionNavFor(string path)
        => All.FirstOrDefault(g => g.ShowSectionNav && g.Matches(path));

    /// <summary>
    /// "Play" uses NavLinkMatch.All because its href is the section root; a prefix match would also
    /// highlight it on History and the other sub-pages.
    /// </summary>
    public static readonly NavGroup Simulator = new(
        Key: "simulator",
        Label: "Simulator",
        Href: "/simulation",
        ActivePrefixes: ["/simulation", "/simulator", "/replay"],
        Items:
        [
            new("Play", "/simulation", NavLinkMatch.All),
            Item("History", "/simulation/history"),
            Item("People I play with", "/simulation/collaborators"),
            Item("Blocked users", "/simulation/blocked-users"),
        ],
        ShowSectionNav: false);

    /// <summary>
    /// The landing Href is Airports, not the first listed item, Areas.
    /// </summary>
    public static readonly NavGroup WorldEditor = new(
        Key: "world-editor",
        Label: "World Editor",
        Href: "/world-editor/airports",
        ActivePrefixes: ["/world-editor"],
        Items:
        [
            Item("Areas", "/world-editor/areas"),
            Item("Airports", "/world-editor/airports"),
            Item("Ground Layouts", "/world-editor/ground-layouts"),
            Item("Waypoints", "/world-editor/waypoints"),
            Item("Regions", "/world-editor/regions"),
            Item("Routes", "/world-editor/routes"),
            Item("Aircraft Types", "/world-editor/aircraft-types"),
            Item("Airlines", "/world-editor/airlines"),
            Item("Scenarios", "/world-editor/scenarios"),
            Item("Library", "/world-editor/library"),
        ],
        ShowSectionNav: true);

    public static readonly NavGroup Organization = new(
        Key: "organization",
        Label: "My Organization",
        Href: "/organization/classes",
        ActivePrefixes: ["/organization"],
        Items:
        [
            Item("Classes", "/organization/classes"),
            Item("Curricula", "/organization/curricula"),
            Item("Assignments", "/organization/assignments"),
        ],
        ShowSectionNav: false);

    public static readonly NavGroup Admin = new(
        Key: "admin",
        Label: "Admin",
        Href: "/admin/users",
        ActivePrefixes: ["/admin"],
        Items:
        [
            Item("Users", "/admin/users"),
            Item("Roles", "/admin/roles"),
            Item("Organizations", "/admin/organizations"),
            Item("Notices", "/admin/notices"),
            Item("Feedback", "/admin/feedback"),
            Item("Tiers", "/admin/tiers"),
            Item("Voices", "/admin/voices"),
            Item("Rulesets", "/admin/rulesets"),
            Item("Phraseology", "/admin/phraseology"),
            Item("Site Settings", "/admin/site-settings"),
            Item("Logs", "/admin/logs"),
        ],
        ShowSectionNav: true);

    /// <summary>
    /// Static initializers run in textual order, so this list must stay below the four group
    /// fields; declared above them, it would capture nulls.
    /// </summary>
    public static IReadOnlyList<NavGroup> All { get; } = [Simulator, WorldEditor, Organization, Admin];
}
