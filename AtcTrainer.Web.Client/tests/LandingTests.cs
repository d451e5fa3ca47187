/*
 * Renders the landing page against the StubServer fixture and waits up to ten seconds for the plan
 * name and the call-to-action texts the server provides.
 */
using AtcTrainer.Web.Client.Pages;
using Bunit;

namespace AtcTrainer.Web.Client.Tests;

public class LandingTests(StubServer server) : IClassFixture<StubServer>
{
    [Fact]
    public async Task Landing_shows_the_plans_the_server_returns()
    {
        await using var ctx = await server.ContextAsync();
        var page = ctx.Render<Landing>();
        page.WaitForAssertion(() =>
        {
            Assert.Contains("Free", page.Markup);
            Assert.Contains("Try the simulator", page.Markup);
            Assert.Contains("For training organizations", page.Markup);
        }, TimeSpan.FromSeconds(10));
    }
}
