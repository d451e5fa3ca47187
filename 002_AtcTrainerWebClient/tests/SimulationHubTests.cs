using System.Net;
using AtcTrainer.Contracts.Enums;
using AtcTrainer.Contracts.Simulation;
using System.Net.Http.Json;
using AtcTrainer.Contracts.Scenarios;
using AtcTrainer.Web.Client.Services;
using AtcTrainer.Web.Client.Services.Api;
using AtcTrainer.Web.Client.Shared.Simulator;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;

namespace AtcTrainer.Web.Client.Tests;

/// <summary>The client's own simulation service against the stand-in hub, as the simulator page drives it.</summary>
public class SimulationHubTests(StubServer server) : IClassFixture<StubServer>
{
    [Fact]
    public async Task A_hosted_session_flies_its_traffic_and_a_climb_shows_in_the_next_snapshots()
    {
        var sim = await ConnectAsync(SimulationProtocol.Version);
        var first = await UntilAsync(() => sim.LatestSnapshot?.Aircraft.FirstOrDefault());
        Assert.Equal(10000, first.Altitude);

        await sim.Hub!.InvokeAsync<byte[]?>(HubMethods.SetTargetAltitude, first.Callsign, 12000.0, true);

        var climbing = await UntilAsync(() => sim.LatestSnapshot!.Aircraft.SingleOrDefault(a => a.Callsign == first.Callsign && a.Altitude > 10000));
        Assert.Equal(12000, climbing.TargetAltitude);
        Assert.Equal("CLB", climbing.VerticalMode);
        Assert.NotEqual((first.Lat, first.Lon), (climbing.Lat, climbing.Lon));
        await sim.LeaveAsync();
    }

    [Fact]
    public async Task A_command_for_an_unknown_callsign_is_refused_with_the_hub_error()
    {
        var sim = await ConnectAsync(SimulationProtocol.Version);

        var ex = await Assert.ThrowsAnyAsync<Exception>(() => sim.Hub!.InvokeAsync<byte[]?>(HubMethods.SetTargetHeading, "NOPE1", 90.0));

        Assert.Equal(HubErrorCode.NotFound, HubError.Parse(ex.Message).Code);
        Assert.Equal("No aircraft NOPE1 in this session.", SimulatorUiState.ExtractServerErrorMessage(ex));
        await sim.LeaveAsync();
    }

    [Fact]
    public async Task A_client_on_another_protocol_is_told_the_servers_version()
    {
        var sim = await ConnectAsync(SimulationProtocol.Version - 1);

        await UntilAsync(() => sim.ProtocolMismatch ? "" : null);
        Assert.Equal(SimulationProtocol.Version, sim.ServerProtocolVersion);
        await sim.LeaveAsync();
    }

    /// <summary>Signs the organization admin in (no scenario quota), makes a one-flow scenario on the seeded arrival route and hosts it through ActiveSimulationService.</summary>
    private async Task<ActiveSimulationService> ConnectAsync(int protocol)
    {
        var http = server.CreateClient(new WebApplicationFactoryClientOptions { HandleCookies = false, AllowAutoRedirect = false });
        var login = await http.PostAsync("/Account/Login", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["email"] = "orgadmin@example.test", ["password"] = "orgadmin", ["returnUrl"] = "/home",
        }));
        Assert.Equal(HttpStatusCode.Redirect, login.StatusCode);
        var cookie = string.Join("; ", login.Headers.GetValues("Set-Cookie").Select(c => c.Split(';')[0]));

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

    private static async Task<T> UntilAsync<T>(Func<T?> probe)
    {
        for (var i = 0; i < 200; i++)
        {
            if (probe() is { } value) return value;
            await Task.Delay(100);
        }
        throw new TimeoutException("The hub never pushed the expected state.");
    }

    private sealed class TestHubFactory(StubServer server, string cookie, int protocol) : ISimulationHubFactory
    {
        public ISimulationHub Create() => new SignalRSimulationHub(new HubConnectionBuilder()
            .WithUrl(new Uri(server.Server.BaseAddress, $"{SimulationProtocol.HubPath}?{SimulationProtocol.QueryParameter}={protocol}"), o =>
            {
                o.Transports = HttpTransportType.LongPolling;
                o.HttpMessageHandlerFactory = _ => server.Server.CreateHandler();
                o.Headers["Cookie"] = cookie;
            })
            .AddMessagePackProtocol(o => o.SerializerOptions = SimulationMessagePack.Options)
            .Build());
    }
}
