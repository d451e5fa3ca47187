using System.Net;
using AtcTrainer.Contracts.Enums;
using AtcTrainer.Contracts.Simulation;
using System.Net.Http.Json;
using AtcTrainer.Contracts.Scenarios;
using AtcTrainer.Web.Client.Services;
using AtcTrainer.Web.Client.Services.Api;
using Microsoft.AspNetCore.Mvc.Testing;

namespace AtcTrainer.Web.Client.Tests;

/// <summary>The client's own simulation service against the stand-in hub, as the simulator page drives it.</summary>
public class SimulationHubTests(StubServer server) : IClassFixture<StubServer>
{
    [Fact]
    public async Task A_client_on_another_protocol_is_told_the_servers_version()
    {
        var sim = await ConnectAsync(SimulationProtocol.Version - 1);

        await StubServer.UntilAsync(() => sim.ProtocolMismatch ? "" : null);
        Assert.Equal(SimulationProtocol.Version, sim.ServerProtocolVersion);
        await sim.LeaveAsync();
    }

    /// <summary>Signs the organization admin in (no scenario quota), makes a one-flow scenario on the seeded arrival route and hosts it through ActiveSimulationService.</summary>
    private async Task<ActiveSimulationService> ConnectAsync(int protocol)
    {
        var cookie = await server.CookieAsync("orgadmin");
        var http = server.CreateClient(new WebApplicationFactoryClientOptions { HandleCookies = false, AllowAutoRedirect = false });
        http.DefaultRequestHeaders.Add("Cookie", cookie);
        var world = new WorldEditorApi(http);
        var route = (await world.GetRoutesAsync())!.Single(r => r.Name == "ARTIP 1A");
        using var created = await world.CreateAsync("api/scenarios", new UpsertScenarioRequest(route.AreaId, "Hub test", 30, null, false, [], [], [],
            [new(route.Id, "Arrivals", FlowType.Arrival, 120, 1, 0)], []));
        Assert.Equal(HttpStatusCode.Created, created.StatusCode);
        var scenario = (await created.Content.ReadFromJsonAsync<ScenarioDto>(ApiClientBase.Json))!;

        var sim = new ActiveSimulationService(null!, new TestHubFactory(server, cookie, protocol));
        await sim.EnsureConnectedAsync(scenario.Id, null);
        return sim;
    }
}
