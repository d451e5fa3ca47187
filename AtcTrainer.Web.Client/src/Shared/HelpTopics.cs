/*
 * Maps each help topic to the URL slug of its wiki page, grouped by site section. The constants
 * feed two hand-kept lists: All repeats every topic in declaration order, and SimulatorMenu pairs
 * four of them with menu labels. Url turns any slug into its site-relative wiki path.
 */
namespace AtcTrainer.Web.Client.Shared;

// Slugs of the in-app wiki topics.
public static class HelpTopics
{
    // Home page
    public const string Home = "introduction";
    /// <summary>
    /// A new topic constant must also be added to All by hand, because that list is written out
    /// rather than gathered from these fields.
    /// </summary>
    public const string QuickStart = "quick-start";
    public const string Glossary = "glossary";
    public const string Troubleshooting = "troubleshooting";
    public const string Account = "my-account";
    public const string Upgrade = "upgrade";

    // Simulation
    public const string Simulator = "simulation";
    public const string Replay = "replay-scoring";
    /// <summary>
    /// Names and slugs cross here: LiveSession resolves to the "simulator" page, while Simulator
    /// resolves to "simulation".
    /// </summary>
    public const string LiveSession = "simulator";
    public const string Controls = "controls";
    public const string ControllingTraffic = "controlling-traffic";
    public const string Voice = "voice-commands";
    public const string Comms = "multiplayer-comms";
    public const string SimSettings = "sim-settings";
    public const string TowerGround = "tower-ground-ops";
    public const string BusyServers = "busy-servers";

    // Organization
    public const string Organization = "organization";
    public const string Assignments = "assignments";

    // World editor
    public const string WorldEditor = "world-editor-overview";
    /// <summary>
    /// Every world editor slug, including the overview's, carries the "world-editor-" prefix.
    /// </summary>
    public const string Areas = "world-editor-areas";
    public const string Airports = "world-editor-airports";
    public const string GroundLayouts = "world-editor-ground-layouts";
    public const string Waypoints = "world-editor-waypoints";
    public const string Regions = "world-editor-regions";
    public const string Routes = "world-editor-routes";
    public const string AircraftTypes = "world-editor-aircraft-types";
    public const string Airlines = "world-editor-airlines";
    public const string Scenarios = "world-editor-scenarios";
    public const string Library = "world-editor-library";

    // Administration
    public const string AdminUsers = "admin-users";
    /// <summary>
    /// Each administration slug starts with "admin-".
    /// </summary>
    public const string AdminRoles = "admin-roles";
    public const string AdminOrganizations = "admin-organizations";
    public const string AdminNotices = "admin-notices";
    public const string AdminFeedback = "admin-feedback";
    public const string AdminTiers = "admin-tiers";
    public const string AdminVoices = "admin-voices";
    /// <summary>
    /// Written as one word, "admin-rulesets", unlike the constant's two-word name.
    /// </summary>
    public const string AdminRuleSets = "admin-rulesets";
    public const string AdminPhraseology = "admin-phraseology";
    public const string AdminSiteSettings = "admin-site-settings";
    public const string AdminLogs = "admin-logs";

    // Every topic, in the order above.
    public static IReadOnlyList<string> All { get; } =
    [
        Home, QuickStart, Glossary, Troubleshooting, Account, Upgrade,
        Simulator, Replay, LiveSession, Controls, ControllingTraffic, Voice, Comms,
        SimSettings, TowerGround, BusyServers,
        Organization, Assignments,
        WorldEditor, Areas, Airports, GroundLayouts, Waypoints, Regions, Routes,
        AircraftTypes, Airlines, Scenarios, Library,
        AdminUsers, AdminRoles, AdminOrganizations, AdminNotices, AdminFeedback,
        AdminTiers, AdminVoices, AdminRuleSets, AdminPhraseology, AdminSiteSettings, AdminLogs
    ];

    /// <summary>
    /// Plain concatenation with the slug used exactly as passed, so Url(Glossary) gives
    /// "/wiki/glossary".
    /// </summary>
    public static string Url(string slug) => "/wiki/" + slug;

    // The simulator help menu.
    public static IReadOnlyList<SimulatorTopic> SimulatorMenu { get; } =
    [
        new("Controls and radar", Controls),
        new("Voice commands", Voice),
        new("Comms and handoff", Comms),
        new("Quick start", QuickStart)
    ];

    /// <summary>
    /// Label is the menu's display text, and in SimulatorMenu each Slug is one of the topic
    /// constants above.
    /// </summary>
    public sealed record SimulatorTopic(string Label, string Slug);
}
