// Stand-in for the product's server (REST API, sign-in, billing, simulation hub). It is not the
// product's server: it keeps everything in memory, computes its answers from what it is sent, and
// serves the built web client. It binds to the address in appsettings.json ("Urls").
using AtcTrainer.Contracts.Json;
using AtcTrainer.Contracts.Simulation;
using AtcTrainer.Stubs;
using Microsoft.AspNetCore.Authentication.Cookies;

var builder = WebApplication.CreateBuilder(args);
// Serves the client straight from its build output, in any environment.
builder.WebHost.UseStaticWebAssets();
builder.Services.AddSingleton<StubStore>();
builder.Services.ConfigureHttpJsonOptions(o => WireJson.Apply(o.SerializerOptions));
builder.Services.AddAuthentication(CookieAuthenticationDefaults.AuthenticationScheme).AddCookie(o =>
{
    o.LoginPath = "/Account/Login";
    // The API answers 401/403 instead of redirecting to the sign-in form.
    o.Events.OnRedirectToLogin = ctx => { ctx.Response.StatusCode = 401; return Task.CompletedTask; };
    o.Events.OnRedirectToAccessDenied = ctx => { ctx.Response.StatusCode = 403; return Task.CompletedTask; };
});
builder.Services.AddAuthorization();
builder.Services.AddSignalR().AddMessagePackProtocol(o => o.SerializerOptions = SimulationMessagePack.Options);

var app = builder.Build();
app.UseBlazorFrameworkFiles();
app.UseStaticFiles();
app.UseRefusalLog();
app.UseAuthentication();
app.UseAuthorization();

app.MapAccount();
var api = app.MapGroup("api").RequireAuthorization();
var open = app.MapGroup("api").AllowAnonymous();
app.MapCore(api, open);
app.MapWorldEditor(api, open);
app.MapLibrary(api, open);
app.MapAdmin(api, open);
app.MapMember(api, open);
app.MapOrganization(api, open);
app.MapSimulation(api, open);
app.MapFallbackToFile("index.html");
app.Run();

/// <summary>Lets tests start this stand-in in process.</summary>
public partial class Program;
