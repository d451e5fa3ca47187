/*
 * Supplies the walkthrough's ordered step list, built from three static lists of TutorialStep
 * entries that BuildSteps joins for each user. Each entry pairs an id, title and body text with
 * optional fields: a Route to open, a Selector, an IsComplete predicate checked against the
 * simulation state, and OffsetX/OffsetY values. Most selectors are data-tutorial-id attribute
 * selectors, while two steps use the __tutorial_aircraft__ token instead. Only four steps carry an
 * IsComplete predicate, all in the hands-on run of CommonSteps; they read sim.IsActive, the
 * Approach entry of sim.Seats, sim.SelectedCallsign and the first aircraft's TargetAltitude in
 * sim.LatestSnapshot. BuildSteps always starts from CommonSteps and then appends the administrator
 * and organization-administrator sections according to its two flags, so role-specific content
 * only ever follows the general tour.
 */
using System.Collections.Generic;
using System.Linq;
using AtcTrainer.Web.Client.Services;

namespace AtcTrainer.Web.Client.Tutorial;

/// <summary>
/// The walkthrough's step content: a general, role-agnostic part everyone sees, then a
/// section for just the administrators and one for just the organization administrators.
/// </summary>
public static class TutorialContent
{
    /// <summary>
    /// The display name of the scenario built for this walkthrough.
    /// </summary>
    public const string TutorialScenarioName = "Getting Started: Your First Approach";

    /// <summary>
    /// Order matters here; the walkthrough runs top to bottom. The hands-on run from
    /// "host-tutorial-scenario" to "command-landed" depends on each earlier step's effect. Hosting
    /// makes the session active, taking Approach fills its seat, and FL is pressed before the
    /// value is typed. Moving one of these steps before its predecessor would leave its IsComplete
    /// condition unreachable or already met. Steps with no Route stay on whatever page the previous
    /// step left open. That is why "world-editor-routes-filter-popout" must follow a step that
    /// routed to /world-editor/routes, and why the live-session steps rely on hosting having opened
    /// the radar screen. Steps with no IsComplete appear to wait for the user to press Next.
    /// </summary>
    private static readonly List<TutorialStep> CommonSteps = new()
    {
        new TutorialStep("intro",
            "Welcome to the ATC Trainer",
            "This short walkthrough covers the main parts of the app — the Simulator page where "
            + "you host or join sessions, the World Editor where you build airports and "
            + "scenarios, and the live radar screen where you actually control traffic. "
            + "Use Next/Previous to move around, or Skip at any time. You can replay this tour "
            + "from My Account whenever you like."),
        new TutorialStep("home",
            "Home",
            "This is what you see right after logging in: your tier and resource usage, any "
            + "notices posted by an administrator, and — if you're in an organization — the "
            + "assignments handed to you.",
            Route: "/home",
            Selector: "[data-tutorial-id='home-heading']"),
        new TutorialStep("simulation-join",
            "Join a Session",
            "Got a join code from whoever's hosting? Pick this row, paste the code and look "
            + "it up to see who is running what, then jump into their live airspace and "
            + "take a controller position — Ground, Tower, Approach, or Center.",
            Route: "/simulation",
            Selector: "[data-tutorial-id='simulation-join']",
            OffsetX: 0, OffsetY: 0),
        new TutorialStep("simulation-host",
            "Host a Scenario",
            "Every scenario you've built (or that's shared with you) is listed here. Pick one to "
            + "see what's in it — traffic, airspace, aircraft — then \"Host session\" starts it "
            + "live and gives you a join code to share with anyone controlling alongside you, or "
            + "just run it solo.",
            Route: "/simulation",
            Selector: "[data-tutorial-id='simulation-scenarios']",
            OffsetX: 0, OffsetY: -8),
        new TutorialStep("simulation-history",
            "Session History",
            "Every session you've run, with its score, lives on the History page (Simulator menu → "
            + "History). \"Replay\" scrubs back through exactly what happened — every aircraft, "
            + "every command — good for reviewing after the fact, not just during a live run.",
            Route: "/simulation/history",
            Selector: "[data-tutorial-id='simulation-history']",
            OffsetX: 0, OffsetY: -10),
        new TutorialStep("host-tutorial-scenario",
            "Try It Yourself",
            $"Time to actually run something. Below is \"{TutorialScenarioName}\" — a scenario built "
            + "just for this walkthrough, with one aircraft. Select it, then press Host session "
            + "in the panel on the right to start it live.",
            Route: "/simulation",
            Selector: "[data-tutorial-id='host-tutorial-scenario']",
            IsComplete: sim => sim.IsActive,
            OffsetX: 0, OffsetY: 0),
        new TutorialStep("take-approach-seat",
            "Take the Approach Position",
            "You're in the live session now. Open Controller and take Approach — this step won't "
            + "move on until you actually do.",
            Selector: "[data-tutorial-id='sim-controller-toggle']",
            IsComplete: sim => sim.Seats.GetValueOrDefault("Approach") is not null,
            OffsetX: 0, OffsetY: -3),
        new TutorialStep("notice-aircraft",
            "Say Hello",
            "That's your aircraft, highlighted on the radar — it just checked in under your "
            + "control. Click it to select it.",
            Selector: "__tutorial_aircraft__",
            IsComplete: sim => sim.SelectedCallsign is not null,
            OffsetX: -10, OffsetY: -25),
        new TutorialStep("press-fl",
            "Press FL",
            "On the console, press FL to start an altitude instruction.",
            Selector: "[data-tutorial-id='numpad-fl-button']",
            OffsetX: -25, OffsetY: 10),
        new TutorialStep("descend-to-fl40",
            "Descend to FL40",
            "Type 40, then press EXE to send it — command the aircraft down from FL100 to FL40. "
            + "This step completes the instant it actually starts descending.",
            Selector: "[data-tutorial-id='numpad-console']",
            IsComplete: sim =>
                sim.LatestSnapshot?.Aircraft.FirstOrDefault()?.TargetAltitude is 4000,
            OffsetX: -25, OffsetY: 25),
        new TutorialStep("command-landed",
            "Command Confirmed",
            "FL40 landed — look at the aircraft's label on the radar: the second line now reads "
            + "\"FL100 → FL40\", and its altitude is actually counting down instead of holding "
            + "steady. This is how you'll confirm every command you give actually took effect, not "
            + "just that you pressed EXE.",
            Selector: "__tutorial_aircraft__",
            OffsetX: 0, OffsetY: 10),
        new TutorialStep("other-commands",
            "The Rest of the Console",
            "FL is only one of several instructions. SPD changes the aircraft's "
            + "speed; HDG gives it a heading to fly instead of following its route; EXP FL expedites "
            + "a climb or descent already in progress; for "
            + "any altitude, a number below 1000 is a flight level (80 is FL80) and 1000 or more is "
            + "feet (4000 is 4,000 ft); STP CLB, shown to a controller who can reach Tower, stops a "
            + "departure's climb at the altitude you key; DIR sends it direct to a named waypoint; "
            + "and saying \"resume own navigation\" over the radio (voice only, no button) sends it "
            + "back to the route it was "
            + "flying before any of that. The HO buttons — HO GND, HO TWR, HO APP, HO CTR — hand "
            + "the aircraft over to another controller position; you'll only ever see the ones "
            + "that make sense to hand off to next. Every command works the same way: press the "
            + "action, type a value if it needs one, then EXE.",
            Selector: "[data-tutorial-id='numpad-command-buttons']",
            OffsetX: -25, OffsetY: 20),
        new TutorialStep("world-editor-areas",
            "World Editor — Areas",
            "World Editor is where you build the world your scenarios run in. An Area is the top "
            + "of that tree — the shared airspace a scenario plays out in. It can hold multiple "
            + "airports and every waypoint, route, region, and scenario that spans them.",
            Route: "/world-editor/areas",
            Selector: "[data-tutorial-id='world-editor-areas-heading']",
            OffsetX: 50, OffsetY: 10),
        new TutorialStep("world-editor-airports",
            "World Editor — Airports",
            "Airports belong to an Area: runways, elevation, location. Everything else you build — "
            + "waypoints, routes, scenarios — references an airport indirectly through its runways, "
            + "or not at all if it's shared across the whole Area.",
            Route: "/world-editor/airports",
            Selector: "[data-tutorial-id='world-editor-airports-heading']",
            OffsetX: 50, OffsetY: 10),
        new TutorialStep("world-editor-waypoints",
            "World Editor — Waypoints",
            "The navigation fixes aircraft fly between — placed by lat/lon, referenced by routes "
            + "and by regions that use a waypoint as a circle's center point.",
            Route: "/world-editor/waypoints",
            Selector: "[data-tutorial-id='world-editor-waypoints-heading']",
            OffsetX: 50, OffsetY: 10),
        new TutorialStep("world-editor-regions",
            "World Editor — Regions",
            "Named airspace sectors — each with a controlling position, an altitude band (making "
            + "it a cylinder, not just a flat shape), and its own frequency. When an aircraft's "
            + "position and altitude fall inside a region owned by a different, currently-unstaffed "
            + "position, it hands off automatically; a staffed position always hands off manually.",
            Route: "/world-editor/regions",
            Selector: "[data-tutorial-id='world-editor-regions-heading']",
            OffsetX: 50, OffsetY: 10),
        new TutorialStep("world-editor-routes",
            "World Editor — Routes",
            "Ordered sequences of waypoints — departures, arrivals, and crossing traffic — that "
            + "spawned aircraft fly leg by leg. Each leg is tagged with a role (enroute, IAF, FAF, "
            + "hold, and so on) the simulation engine reads to decide how to fly it.",
            Route: "/world-editor/routes",
            Selector: "[data-tutorial-id='world-editor-routes-heading']",
            OffsetX: 50, OffsetY: 10),
        new TutorialStep("world-editor-routes-filter-text",
            "Filtering — Free Text",
            "Every World Editor and Admin list has a filter bar like this one. It only ever "
            + "searches fields you can actually type into yourself — here, just the route's Name.",
            Route: "/world-editor/routes",
            Selector: "[data-tutorial-id='filter-text-input']",
            OffsetX: 50, OffsetY: 10),
        new TutorialStep("world-editor-routes-filter-popout",
            "Filtering — Everything Else",
            "Fields like Area or Type aren't free text — they're picked from a fixed set, so they "
            + "live here instead. Click Filters and check off as many Areas or Types as you want — "
            + "matching entries show if they match any checked value in a group, and every checked "
            + "group narrows the list further.",
            Selector: "[data-tutorial-id='filter-popout']",
            OffsetX: 30, OffsetY: 10),
        new TutorialStep("world-editor-aircraft-types",
            "World Editor — Aircraft Types",
            "Performance profiles — cruise/approach speeds, climb and descent rates, turn rate — "
            + "used when a scenario spawns traffic. Use the shared/global ones or build your own.",
            Route: "/world-editor/aircraft-types",
            Selector: "[data-tutorial-id='world-editor-aircraft-types-heading']",
            OffsetX: 50, OffsetY: 10),
        new TutorialStep("world-editor-scenarios",
            "World Editor — Scenarios",
            "Where it all comes together: which routes spawn traffic, at what rate, with which "
            + "aircraft types, plus any scripted events — this is exactly what \"Host Session\" on "
            + "the Simulator page loads and runs.",
            Route: "/world-editor/scenarios",
            Selector: "[data-tutorial-id='world-editor-scenarios-heading']",
            OffsetX: 50, OffsetY: 10),
        new TutorialStep("upgrade",
            "Upgrade",
            "Compare tiers and see what each one unlocks — resource limits on how much you can "
            + "build, and voice readback quality.",
            Route: "/upgrade",
            Selector: "[data-tutorial-id='upgrade-heading']",
            OffsetX: 50, OffsetY: 10),
        new TutorialStep("my-account",
            "My Account",
            "Your profile, password, and login settings live here — the standard account page. "
            + "It's also where you can replay this tour any time, from the button on this page.",
            OffsetX: 0, OffsetY: 0),
    };

    /// <summary>
    /// The administrator-only section: eight steps appended after the general tour when
    /// isAdministrator is true. Every entry here sets both a Route and a Selector and leaves
    /// IsComplete unset, so none of them tests the simulation state and none depends on the page
    /// the previous step left open. That independence matters because my-account, the step just
    /// before this section, sets no Route, so the move to /admin/users comes only from admin-users
    /// itself. A new step added here should carry its own Route too, or it would show on whichever
    /// page the preceding admin step opened.
    /// </summary>
    private static readonly List<TutorialStep> AdministratorSteps = new()
    {
        new TutorialStep("admin-users",
            "Admin — Users",
            "Every registered user: roles, tier assignments, and organization membership.",
            Route: "/admin/users",
            Selector: "[data-tutorial-id='admin-users-heading']"),
        new TutorialStep("admin-organizations",
            "Admin — Organizations",
            "The organizations using this app, and who administers each one.",
            Route: "/admin/organizations",
            Selector: "[data-tutorial-id='admin-organizations-heading']"),
        new TutorialStep("admin-notices",
            "Admin — Notices",
            "Announcements shown to users on their Home page — maintenance windows, new "
            + "features, that kind of thing.",
            Route: "/admin/notices",
            Selector: "[data-tutorial-id='admin-notices-heading']"),
        new TutorialStep("admin-tiers",
            "Admin — Tiers",
            "The resource-limit catalog (airports, scenarios, and the rest) each tier grants — "
            + "edit limits or add a new tier here.",
            Route: "/admin/tiers",
            Selector: "[data-tutorial-id='admin-tiers-heading']"),
        new TutorialStep("admin-rulesets",
            "Admin — Scoring Rulesets",
            "The rules a scenario is scored against — separation minimums, procedure "
            + "compliance, and similar, as JSON.",
            Route: "/admin/rulesets",
            Selector: "[data-tutorial-id='admin-rulesets-heading']"),
        new TutorialStep("admin-phraseology",
            "Admin — Phraseology Config",
            "The vocabulary the voice pipeline understands and speaks back — trigger phrases, "
            + "callsign aliases, digit words, the phonetic alphabet, and readback templates.",
            Route: "/admin/phraseology",
            Selector: "[data-tutorial-id='admin-phraseology-heading']"),
        new TutorialStep("admin-site-settings",
            "Admin — Site Settings",
            "App-wide switches — like whether new signups are currently open.",
            Route: "/admin/site-settings",
            Selector: "[data-tutorial-id='admin-site-settings-heading']"),
        new TutorialStep("admin-logs",
            "Admin — Application Logs",
            "A live tail of what the app's been logging — useful when diagnosing a scenario or "
            + "a user's report.",
            Route: "/admin/logs",
            Selector: "[data-tutorial-id='admin-logs-heading']"),
    };

    /// <summary>
    /// The organization-administrator section: three steps appended when isOrgAdmin is true, after
    /// the administrator section if that was added as well. The order follows how the step texts
    /// build on each other: assignments group scenarios, curricula sequence assignments, and
    /// classes are given a curriculum. Reordering would have a step refer to something the user
    /// hasn't been shown yet. As with the administrator steps, each entry sets its own Route and
    /// Selector and no IsComplete, so it works whatever page the step before it left open.
    /// </summary>
    private static readonly List<TutorialStep> OrgAdminSteps = new()
    {
        new TutorialStep("organization-assignments",
            "My Organization — Assignments",
            "Build assignments: reusable, ordered sets of your organization's scenarios.",
            Route: "/organization/assignments",
            Selector: "[data-tutorial-id='organization-assignments-heading']"),
        new TutorialStep("organization-curricula",
            "My Organization — Curricula",
            "Sequence assignments into a curriculum — a whole learning path.",
            Route: "/organization/curricula",
            Selector: "[data-tutorial-id='organization-curricula-heading']"),
        new TutorialStep("organization-classes",
            "My Organization — Classes",
            "Put students on a class and give it a curriculum. While the class is Active its "
            + "students see the assignments; open a class for its results and reports.",
            Route: "/organization/classes",
            Selector: "[data-tutorial-id='organization-classes-heading']"),
    };

    /// <summary>
    /// Builds one user's step list from two independent role flags: either, both or neither may be
    /// true. No step id occurs in more than one list, so combining sections never yields
    /// duplicates. With the current lists the result has 23 steps for (false, false), 31 for (true,
    /// false), 26 for (false, true) and 34 for (true, true). For example, an organization
    /// administrator who is not an administrator gets the 23 common steps followed by the 3
    /// organization steps. The general tour always comes first and is never filtered, so every user
    /// reaches the hands-on simulator steps.
    /// </summary>
    public static List<TutorialStep> BuildSteps(bool isAdministrator, bool isOrgAdmin)
    {
        // Copies CommonSteps into a new list instead of adding to it, so each call starts from the
        // same 23 entries. A caller that appends, removes or reorders steps in the returned list
        // therefore can't change what later calls return. The copy is shallow: the list is new,
        // but its elements are the ones held in the static lists.
        var steps = new List<TutorialStep>(CommonSteps);
        // Administrator steps go directly after my-account, the last common step, and before any
        // organization steps, so a user with both roles sees the site-wide admin pages first.
        // Because my-account sets no Route, the move to the admin pages comes entirely from
        // admin-users' own Route.
        if (isAdministrator)
            steps.AddRange(AdministratorSteps);
        // This is a separate check, not an else branch, so a user holding both roles gets both
        // sections, in administrator-then-organization order.
        if (isOrgAdmin)
            steps.AddRange(OrgAdminSteps);
        // Nothing is cached: each call allocates and returns a fresh list, so results from
        // separate calls never share list state. Passing false for both flags is valid and returns
        // only the common steps, so the result is empty only if CommonSteps itself is.
        return steps;
    }
}
