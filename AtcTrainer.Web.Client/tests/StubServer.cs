using System.Net;
using System.Security.Claims;
using AtcTrainer.Contracts.Simulation;
using AtcTrainer.Stubs;
using AtcTrainer.Web.Client.Services;
using Bunit;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;

namespace AtcTrainer.Web.Client.Tests;

/// <summary>The stand-in server, started in process; clients reach it over its test handler.</summary>
public sealed class StubServer : WebApplicationFactory<Program>
{
    /// <summary>An HttpClient that keeps its sign-in cookie, signed in as the given seeded user (or anonymous).</summary>
    public async Task<HttpClient> ClientAsync(string? user = null)
    {
        var http = CreateClient(new WebApplicationFactoryClientOptions { HandleCookies = true, AllowAutoRedirect = false });
        if (user is not null) await SignInAsync(http, user);
        return http;
    }

    /// <summary>The sign-in cookie the sign-in form gives the user, for a client that does not keep cookies.</summary>
    public async Task<string> CookieAsync(string user)
    {
        var login = await SignInAsync(CreateClient(new WebApplicationFactoryClientOptions { HandleCookies = false, AllowAutoRedirect = false }), user);
        return string.Join("; ", login.Headers.GetValues("Set-Cookie").Select(c => c.Split(';')[0]));
    }

    /// <summary>Posts the sign-in form as the user (password = name).</summary>
    private static async Task<HttpResponseMessage> SignInAsync(HttpClient http, string user)
    {
        var login = await http.PostAsync("/Account/Login", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["email"] = user + "@example.test", ["password"] = user, ["returnUrl"] = "/home",
        }));
        Assert.Equal(HttpStatusCode.Redirect, login.StatusCode);
        Assert.Equal("/home", login.Headers.Location?.OriginalString);
        return login;
    }

    /// <summary>A user of its own (password = name, Free tier unless given), so a test sees only its own data.</summary>
    public StubUser NewUser(string name, Guid? organizationId = null, Guid? tierId = null)
    {
        var store = Services.GetRequiredService<StubStore>();
        name += Guid.NewGuid().ToString("N")[..6];
        var user = new StubUser { Email = name + "@example.test", DisplayName = name, Password = name, OrganizationId = organizationId, TierId = tierId ?? store.Tiers[0].Id };
        lock (store.Gate) store.Users.Add(user);
        return user;
    }

    /// <summary>Waits up to 20 s for the probe to give a value.</summary>
    public static async Task<T> UntilAsync<T>(Func<T?> probe)
    {
        for (var i = 0; i < 200; i++)
        {
            if (probe() is { } value) return value;
            await Task.Delay(100);
        }
        throw new TimeoutException("The expected state never arrived.");
    }

    /// <summary>A bUnit context whose API clients are the program's own, talking to this server.</summary>
    public async Task<BunitContext> ContextAsync(string? user = null)
    {
        var ctx = new BunitContext();
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        // The pages keep their prerender hand-off in the state the host provides.
        ctx.AddBunitPersistentComponentState();
        var http = await ClientAsync(user);
        ctx.Services.AddSingleton(http);
        ctx.Services.AddAtcClientServices();
        var auth = ctx.AddAuthorization();
        if (user is not null)
        {
            auth.SetAuthorized(user);
            auth.SetClaims(new Claim(ClaimTypes.NameIdentifier, Services.GetRequiredService<StubStore>().Users.First(u => u.Email == user + "@example.test").Id.ToString()));
        }
        return ctx;
    }
}

/// <summary>The program's own hub client, reaching this server's hub as the signed-in user of the cookie.</summary>
public sealed class TestHubFactory(StubServer server, string cookie, int protocol = SimulationProtocol.Version) : ISimulationHubFactory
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
