using System.Net;
using AtcTrainer.Contracts.Enums;
using AtcTrainer.Contracts.Simulation;
using AtcTrainer.Stubs;
using AtcTrainer.Web.Client.Services;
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
        Assert.Equal(8000, first.Altitude);

        await sim.Hub!.InvokeAsync<byte[]?>(HubMethods.SetTargetAltitude, first.Callsign, 12000.0, true);

        var climbing = await UntilAsync(() => sim.LatestSnapshot!.Aircraft.SingleOrDefault(a => a.Callsign == first.Callsign && a.Altitude > 8000));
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

        Assert.Equal((HubErrorCode.NotFound, "No aircraft NOPE1 in this session."), HubError.Parse(ex.Message));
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

    /// <summary>Signs the trainee in, stores a one-flow scenario and hosts it through ActiveSimulationService.</summary>
    private async Task<ActiveSimulationService> ConnectAsync(int protocol)
    {
        var http = server.CreateClient(new WebApplicationFactoryClientOptions { HandleCookies = false, AllowAutoRedirect = false });
        var login = await http.PostAsync("/Account/Login", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["email"] = "trainee@example.test", ["password"] = "trainee", ["returnUrl"] = "/home",
        }));
        Assert.Equal(HttpStatusCode.Redirect, login.StatusCode);
        var cookie = string.Join("; ", login.Headers.GetValues("Set-Cookie").Select(c => c.Split(';')[0]));

        var store = server.Services.GetRequiredService<StubStore>();
        var route = new SimRoute(Guid.NewGuid(), "ARR1", RouteType.Arrival,
            [new("ALPHA", 52.0, 4.0, "Nav", 8000, 250), new("BRAVO", 52.3, 4.4, "Nav"), new("CHARLIE", 52.5, 4.8, "Nav")]);
        var scenario = new SimScenario(Guid.NewGuid(), "Hub test", "Test area",
            [new("Arrivals", FlowType.Arrival, route, 120, 1)], [route], ["A320"], ["TST"], [], []);
        lock (store.Gate) store.ExtraScenarios[scenario.Id] = scenario;

        var sim = new ActiveSimulationService(null!, new TestHubFactory(server, cookie, protocol));
        await sim.EnsureConnectedAsync(scenario.Id, null);
        return sim;
    }

    private static async Task<T> UntilAsync<T>(Func<T?> probe)
    {
        for (var i = 0; i < 100; i++)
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
