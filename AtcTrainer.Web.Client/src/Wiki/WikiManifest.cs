/*
 * Defines the wiki outline as a tree of WikiNode records in reading order, plus a lookup over that
 * tree. A node with no markdown file is a grouping node; it still carries a title, a slug and
 * possibly children. Root is one static list, built once, that the WikiChrome helpers also walk.
 * Pages, Neighbours and BuildIndex read it in the same depth-first, parent-before-children order
 * that Find uses here. So the order of entries in Root is the prev/next order and the search-index
 * order.
 */
namespace AtcTrainer.Web.Client.Wiki;

/// <summary>One node of the wiki's reading-order outline.</summary>
/// <param name="Title">Full title, shown at the top of the page view.</param>
/// <param name="Slug">Page slug — the route segment; also the file name stem.</param>
/// <param name="MarkdownFile">Source markdown file under wwwroot/wiki/&lt;version&gt;/, or null for index-only grouping nodes.</param>
/// <param name="Children">Sub-pages (rendered as a sidebar group), or empty.</param>
public record WikiNode(string Title, string Slug, string? MarkdownFile, IReadOnlyList<WikiNode> Children)
{
    /// <summary>
    /// Builds a leaf with an empty Children array, so code that walks the tree can recurse into
    /// Children without a null check. Most entries in Root use this form, including "toc", which
    /// has no file and no children.
    /// </summary>
    public WikiNode(string title, string slug, string? markdownFile) : this(title, slug, markdownFile, Array.Empty<WikiNode>()) { }

    /// <summary>
    /// Derived only from MarkdownFile being null, with no separate flag. WikiChrome.Pages drops
    /// these nodes but still descends into their children, so "paths" vanishes from prev/next while
    /// its four path pages stay. BuildIndex still adds index nodes as search entries. "toc" is an
    /// index node with no children, so it adds nothing to Pages.
    /// </summary>
    public bool IsIndex => MarkdownFile is null;
}

/// <summary>
/// The wiki's page outline. The chapter files live in
/// wwwroot/wiki/&lt;version&gt;/; each node names its markdown file, or none
/// for grouping nodes.
/// </summary>
public static class WikiManifest
{
    /// <summary>Find the node with the given slug anywhere in the tree.</summary>
    public static WikiNode? Find(string slug, IReadOnlyList<WikiNode>? nodes = null)
    {
        // With no list given, the search starts at Root. The recursive calls pass node.Children,
        // so each level of the tree is searched the same way.
        foreach (var node in nodes ?? Root)
        {
            // Uses ordinal, case-sensitive string equality, so "ATIS" does not find the "atis"
            // node. Callers must pass the slug exactly as written in Root.
            if (node.Slug == slug)
            {
                // A node is tested before any of its children, so this is a pre-order search. If
                // two nodes ever shared a slug, the one that comes first in reading order would be
                // returned.
                return node;
            }

            // The whole subtree is searched before moving on to the next sibling. For example,
            // "world-editor-routes" is found by way of "main-chapters" and then "world-editor"
            // before "Admin" is ever visited.
            var inChildren = Find(slug, node.Children);
            // A null result only means the slug is not in that subtree. The loop goes on to the
            // next sibling rather than giving up.
            if (inChildren is not null)
            {
                // Returns the match from deep in the subtree unchanged, so the result comes back
                // up through every level of the recursion.
                return inChildren;
            }
        }

        // Reached when no node in this list or below it matches, and also for an empty list such
        // as a leaf's Children.
        return null;
    }

    /// <summary>The reading-order outline.</summary>
    public static readonly IReadOnlyList<WikiNode> Root =
    [
        // -- Start here (the quick-learning curve up front) --
        new("Start Here", "start-here", "start-here.md"),
        new("Introduction", "introduction", "introduction.md"),
        new("Quick Start Guide", "quick-start", "quick-start.md"),
        new("Glossary", "glossary", "glossary.md"),
        // -- the four learning paths --
        new("Learning Paths", "paths", null,
        [
            new("Student path", "path-student", "path-student.md"),
            new("Instructor path", "path-instructor", "path-instructor.md"),
            new("Organization admin path", "path-org-admin", "path-org-admin.md"),
            new("Site administrator path", "path-site-admin", "path-site-admin.md"),
        ]),
        new("Table of Contents", "toc", null),
        // -- the deliberate reading order for the main chapters both audiences use --
        new("Main Chapters", "main-chapters", null,
        [
            new("Your First Scenario", "first-scenario", "first-scenario.md"),
            new("Your First Session", "first-session", "first-session.md"),
            new("Home, Play & History", "simulation", "simulation.md"),
            new("The Radar Screen", "simulator", "simulator.md"),
            new("Controlling Traffic", "controlling-traffic", "controlling-traffic.md"),
            new("Voice & Push-to-Talk", "voice-commands", "voice-commands.md"),
            new("Keyboard Shortcuts", "keyboard-shortcuts", "keyboard-shortcuts.md"),
            new("ATIS", "atis", "atis.md"),
            new("Busy Servers & Button-Only Mode", "busy-servers", "busy-servers.md"),
            new("Tower & Ground Operations", "tower-ground-ops", "tower-ground-ops.md"),
            new("Multiplayer & Comms", "multiplayer-comms", "multiplayer-comms.md"),
            new("Regions, Handoff & Frequencies", "regions-handoff-frequencies", "regions-handoff-frequencies.md"),
            new("Sim Settings Reference", "sim-settings", "sim-settings.md"),
            new("Session Limits & Timeouts", "session-limits", "session-limits.md"),
            new("Replay & Scoring", "replay-scoring", "replay-scoring.md"),
            new("Assignments (for students)", "assignments", "assignments.md"),
            new("World Editor", "world-editor", null,
            [
                new("Overview", "world-editor-overview", "world-editor-overview.md"),
                new("Areas", "world-editor-areas", "world-editor-areas.md"),
                new("Airports", "world-editor-airports", "world-editor-airports.md"),
                new("Ground Layouts", "world-editor-ground-layouts", "world-editor-ground-layouts.md"),
                new("Waypoints", "world-editor-waypoints", "world-editor-waypoints.md"),
                new("Regions", "world-editor-regions", "world-editor-regions.md"),
                new("Routes", "world-editor-routes", "world-editor-routes.md"),
                new("Aircraft Types", "world-editor-aircraft-types", "world-editor-aircraft-types.md"),
                new("Airlines", "world-editor-airlines", "world-editor-airlines.md"),
                new("Scenarios", "world-editor-scenarios", "world-editor-scenarios.md"),
                new("Scripted Scenarios", "scripted-scenarios", "scripted-scenarios.md"),
                new("Library", "world-editor-library", "world-editor-library.md"),
            ]),
            new("Teaching with an Organization", "organization-guide", null,
            [
                new("My Organization", "organization", "organization.md"),
                new("Assignments (for instructors)", "organization-assignments", "organization-assignments.md"),
                new("Curricula", "organization-curricula", "organization-curricula.md"),
                new("Classes", "organization-classes", "organization-classes.md"),
                new("Class Results & Reports", "class-results-reports", "class-results-reports.md"),
            ]),
            new("Admin", "admin", null,
            [
                new("Users", "admin-users", "admin-users.md"),
                new("Roles", "admin-roles", "admin-roles.md"),
                new("Organizations", "admin-organizations", "admin-organizations.md"),
                new("Notices", "admin-notices", "admin-notices.md"),
                new("Feedback", "admin-feedback", "admin-feedback.md"),
                new("Tiers", "admin-tiers", "admin-tiers.md"),
                new("Rulesets", "admin-rulesets", "admin-rulesets.md"),
                new("Phraseology", "admin-phraseology", "admin-phraseology.md"),
                new("Voices", "admin-voices", "admin-voices.md"),
                new("Site Settings", "admin-site-settings", "admin-site-settings.md"),
                new("Logs", "admin-logs", "admin-logs.md"),
            ]),
            new("Upgrade & Tiers", "upgrade", "upgrade.md"),
            new("Tiers & Quotas", "tiers-and-quotas", "tiers-and-quotas.md"),
            new("My Account", "my-account", "my-account.md"),
            new("Getting Signed In", "getting-signed-in", "getting-signed-in.md"),
            new("Controls: Mouse, Touch & Display", "controls", "controls.md"),
            new("Messages, Errors & Confirmations", "messages-and-errors", "messages-and-errors.md"),
            new("Accessibility", "accessibility", "accessibility.md"),
            new("Troubleshooting & FAQ", "troubleshooting", "troubleshooting.md"),
        ]),
    ];
}
