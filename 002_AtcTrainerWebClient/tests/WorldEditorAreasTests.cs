using System.ComponentModel.DataAnnotations;
using AtcTrainer.Contracts.Airports;
using AtcTrainer.Contracts.Areas;
using AtcTrainer.Contracts.Enums;
using AtcTrainer.Contracts.Ground;
using AtcTrainer.Contracts.Regions;
using AtcTrainer.Contracts.Waypoints;
using AtcTrainer.Web.Client.Pages.WorldEditor;
using AtcTrainer.Web.Client.Shared.Editor;
using Bunit;

namespace AtcTrainer.Web.Client.Tests;

/// <summary>J15–J19: areas, airports, ground layouts, waypoints and regions, through each page and
/// the real API client; then the rules those pages rest on.</summary>
public class WorldEditorAreasTests(StubServer server) : IClassFixture<StubServer>
{
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

    private static void Type(IRenderedComponent<Microsoft.AspNetCore.Components.IComponent> page, string selector, string value) =>
        page.Find(selector).Change(value);

    [Fact]
    public async Task J15_an_area_created_on_the_page_joins_the_list()
    {
        await using var ctx = await server.ContextAsync("trainee");
        ctx.AddBunitPersistentComponentState();
        var page = ctx.Render<Areas>();
        page.WaitForAssertion(() => Assert.Contains("Amsterdam TMA", page.Markup), Wait);
        page.Find("button.btn-primary").Click();
        page.Find(".form-card input.input").Change("Utrecht CTR");
        page.Find(".form-card form").Submit();
        page.WaitForAssertion(() => Assert.Contains("Utrecht CTR", page.Find(".row-list").TextContent), Wait);
    }
}
