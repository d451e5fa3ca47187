using System.Net;
using AtcTrainer.Web.Client.Services;
using AtcTrainer.Web.Client.Services.Api;
using Bunit;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;

namespace AtcTrainer.Web.Client.Tests;

/// <summary>The stand-in server, started in process; clients reach it over its test handler.</summary>
public sealed class StubServer : WebApplicationFactory<Program>
{
    /// <summary>An HttpClient that keeps its sign-in cookie, signed in as the given seeded user (or anonymous).</summary>
    public async Task<HttpClient> ClientAsync(string? user = null)
    {
        var http = CreateClient(new WebApplicationFactoryClientOptions { HandleCookies = true, AllowAutoRedirect = false });
        if (user is not null)
        {
            var login = await http.PostAsync("/Account/Login", new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["email"] = user + "@example.test", ["password"] = user, ["returnUrl"] = "/home",
            }));
            Assert.Equal(HttpStatusCode.Redirect, login.StatusCode);
            Assert.Equal("/home", login.Headers.Location?.OriginalString);
        }
        return http;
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
        }
        return ctx;
    }
}
