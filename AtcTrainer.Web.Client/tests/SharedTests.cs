/*
 * Tests the client's shared pieces. The first test renders the whole App, signed out, against the
 * in-process stub server. The rest call static helpers or the toast service directly, with no
 * server: nav matching, breadcrumbs, toast expiry, validation message wording, and coordinate
 * parsing and formatting.
 */
using AtcTrainer.Web.Client.Services;
using AtcTrainer.Web.Client.Shared;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Time.Testing;

namespace AtcTrainer.Web.Client.Tests;

/// <summary>
/// xUnit builds one StubServer for the whole class and passes it to each test instance, so every
/// test here shares the same server.
/// </summary>
public class SharedTests(StubServer server) : IClassFixture<StubServer>
{
    [Fact]
    public async Task A_signed_out_user_opening_an_authorized_page_is_sent_to_sign_in()
    {
        // With no user, ContextAsync sets no authorized state, so App sees an anonymous visitor.
        // `await using` disposes the bUnit context when the test ends.
        await using var ctx = await server.ContextAsync();
        var nav = ctx.Services.GetRequiredService<NavigationManager>();
        // The navigation happens before the render so that App's router starts on the protected
        // path. The expected returnUrl is the full absolute URI, escaped, e.g.
        // "http%3A%2F%2Flocalhost%2Fwiki%2Fglossary".
        nav.NavigateTo("/wiki/glossary");
        ctx.Render<App>();
        Assert.Equal("http://localhost/Account/Login?returnUrl=" + Uri.EscapeDataString("http://localhost/wiki/glossary"), nav.Uri);
    }

    /// <summary>
    /// The expected labels say several things. Matching ignores case. "/simulation/history/3" picks
    /// History over the shorter Play href. "/simulation/historyx" stays on Play, so a prefix must
    /// end at a segment boundary. "/world-editor" matches a group but none of its items.
    /// </summary>
    [Theory]
    [InlineData("/simulation", "Play")]
    [InlineData("/simulation/history", "History")]
    [InlineData("/simulation/history/3", "History")]
    [InlineData("/simulation/historyx", "Play")]
    [InlineData("/SIMULATION/BLOCKED-USERS", "Blocked users")]
    [InlineData("/world-editor", null)]
    public void The_nav_item_for_a_path_is_the_longest_matching_href(string path, string? label)
    {
        // First throws when no group matches, so every path in the data must belong to some
        // section.
        var group = NavSections.All.First(g => g.Matches(path));
        // ?. turns "no current item" into a null label, which the "/world-editor" case expects.
        Assert.Equal(label, group.CurrentItem(path)?.Label);
    }

    /// <summary>
    /// Only the world-editor and admin groups give a section nav. Simulation and wiki paths give
    /// null, whatever their depth.
    /// </summary>
    [Theory]
    [InlineData("/world-editor/airports/12", "world-editor")]
    [InlineData("/admin/logs", "admin")]
    [InlineData("/simulation/history", null)]
    [InlineData("/wiki", null)]
    public void Section_nav_shows_only_in_groups_that_ask_for_it(string path, string? key) =>
        Assert.Equal(key, NavSections.SectionNavFor(path)?.Key);

    [Fact]
    public void Crumbs_link_the_page_only_when_a_trail_follows()
    {
        var group = NavSections.Admin;
        // With no trail, the page crumb is last and carries no link. With a trail, the page crumb
        // gains the "/admin/users" link, and the trail's own last crumb is the one without a link.
        // Record equality compares the crumbs.
        Assert.Equal([new Crumb("Admin", "/admin/users"), new Crumb("Users")], group.Crumbs("Users"));
        Assert.Equal([new Crumb("Admin", "/admin/users"), new Crumb("Users", "/admin/users"), new Crumb("Ann")],
            group.Crumbs("Users", new Crumb("Ann")));
    }

    [Fact]
    public void Toasts_expire_by_kind_and_only_four_stay()
    {
        // FakeTimeProvider makes toast lifetimes run only on Advance, so expiry is tested without
        // real waiting.
        var time = new FakeTimeProvider();
        IToastService toasts = new ToastService(time);
        var changes = 0;
        toasts.Changed += () => changes++;
        toasts.Success("saved");
        toasts.Error("failed");
        // A zero lifetime gives a toast that never expires on its own; "sticky" survives both
        // advances.
        toasts.Show("sticky", ToastKind.Info, TimeSpan.Zero);
        // After 6 s the success toast is gone but the error is not. After 13 s in total the error
        // is gone too. So a success toast lasts at most 6 s, and an error lasts more than 6 s and
        // at most 13 s.
        time.Advance(TimeSpan.FromSeconds(6));
        Assert.Equal(["failed", "sticky"], toasts.Toasts.Select(t => t.Message));
        time.Advance(TimeSpan.FromSeconds(7));
        Assert.Equal(["sticky"], toasts.Toasts.Select(t => t.Message));
        // These four infos join "sticky", making five. With a cap of four, the oldest, "sticky",
        // is dropped.
        for (var i = 0; i < 4; i++) toasts.Info("n" + i);
        Assert.Equal(["n0", "n1", "n2", "n3"], toasts.Toasts.Select(t => t.Message));
        // 9 = 3 shows + 2 expiries + 4 infos. Dropping "sticky" for the cap raises no Changed of
        // its own beyond the add that caused it.
        Assert.Equal(9, changes);
    }

    /// <summary>
    /// With no label, the field name is split into words: "EmailAddress" becomes "Email address",
    /// and "ICAOCode" becomes "ICAO code", keeping the acronym. A given label is capitalised, so
    /// "interval (s)" becomes "Interval (s)". Both message wordings, "The X field is required." and
    /// "The field X must…", are rewritten to lead with that name.
    /// </summary>
    [Theory]
    [InlineData("Password", "The Password field is required.", null, "Password is required.")]
    [InlineData("EmailAddress", "The field EmailAddress must be a valid e-mail address.", null, "Email address must be a valid e-mail address.")]
    [InlineData("ICAOCode", "The ICAOCode field is required.", null, "ICAO code is required.")]
    [InlineData("SpawnIntervalSeconds", "SpawnIntervalSeconds must be positive.", "interval (s)", "Interval (s) must be positive.")]
    public void Validation_messages_name_the_field_by_its_label(string field, string message, string? label, string expected) =>
        Assert.Equal(expected, ValidationErrorFormatter.Summarize(new() { [field] = [message] }, _ => label));

    /// <summary>
    /// Only keys of the form "Legs[i].Field" move into rows[i], reworded as Summarize would reword
    /// them ("AltitudeFt" becomes "Altitude ft"). A different array, "Other[0].X", stays in rest
    /// with the plain keys.
    /// </summary>
    [Fact]
    public void Row_errors_are_split_out_by_index()
    {
        var (rows, rest) = ValidationErrorFormatter.ExtractArray(new()
        {
            ["Legs[1].WaypointId"] = ["The WaypointId field is required."],
            ["Legs[1].AltitudeFt"] = ["AltitudeFt is too high."],
            ["Name"] = ["The Name field is required."],
            ["Other[0].X"] = ["bad"],
        }, "Legs", f => f == "WaypointId" ? "Waypoint" : null);
        Assert.Equal(["Waypoint is required.", "Altitude ft is too high."], rows[1]);
        // Order() is applied because the test does not rely on the dictionary's key order.
        Assert.Equal(["Name", "Other[0].X"], rest.Keys.Order());
    }

    /// <summary>
    /// A hemisphere letter, in either case, sets the sign even against a minus: "-73.5 E" gives
    /// 73.5. DMS adds up as 45 + 30/60 + 36/3600 = 45.51. "-0°30'" keeps its sign even with zero
    /// degrees. An E on a latitude, a word, and an empty string all fail.
    /// </summary>
    [Theory]
    [InlineData("45.51", CoordinateAxis.Latitude, 45.51)]
    [InlineData("-45.51", CoordinateAxis.Latitude, -45.51)]
    [InlineData("45.51 s", CoordinateAxis.Latitude, -45.51)]
    [InlineData("-73.5 E", CoordinateAxis.Longitude, 73.5)]
    [InlineData("45°30'36\" N", CoordinateAxis.Latitude, 45.51)]
    [InlineData("73d 30m W", CoordinateAxis.Longitude, -73.5)]
    [InlineData("45d 30m 36s", CoordinateAxis.Latitude, 45.51)]
    [InlineData("-0°30'", CoordinateAxis.Longitude, -0.5)]
    [InlineData("12.34567891", CoordinateAxis.Longitude, 12.345679)]
    [InlineData("45.5 E", CoordinateAxis.Latitude, null)]
    [InlineData("north", CoordinateAxis.Latitude, null)]
    [InlineData("", CoordinateAxis.Latitude, null)]
    public void Coordinates_parse_decimal_and_dms_with_hemisphere(string input, CoordinateAxis axis, double? expected)
    {
        // The returned flag alone is checked for the failing cases; value is compared only when a
        // result is expected.
        Assert.Equal(expected is not null, CoordinateFormat.TryParse(input, axis, out var value));
        // Precision 6 rounds both sides to six decimals, which is why 12.34567891 matches
        // 12.345679.
        if (expected is { } e) Assert.Equal(e, value, 6);
    }

    /// <summary>
    /// Output has three decimals and a hemisphere letter. The sign picks the letter before
    /// rounding, so -0.0004 prints as "0.000 W".
    /// </summary>
    [Theory]
    [InlineData(45.5104, CoordinateAxis.Latitude, "45.510 N")]
    [InlineData(-0.0004, CoordinateAxis.Longitude, "0.000 W")]
    [InlineData(-122.25, CoordinateAxis.Longitude, "122.250 W")]
    public void Coordinates_format_with_hemisphere(double value, CoordinateAxis axis, string expected) =>
        Assert.Equal(expected, CoordinateFormat.Format(value, axis));
}
