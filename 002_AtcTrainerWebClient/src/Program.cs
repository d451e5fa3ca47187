using AtcTrainer.Web.Client;
using AtcTrainer.Web.Client.Services;
using AtcTrainer.Web.Client.Services.Api;
using AtcTrainer.Web.Client.Tutorial;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;

var builder = WebAssemblyHostBuilder.CreateDefault(args);
builder.RootComponents.Add<App>("#app");
builder.RootComponents.Add<HeadOutlet>("head::after");

builder.Services.AddScoped(_ => new HttpClient { BaseAddress = new Uri(builder.HostEnvironment.BaseAddress) });
builder.Services.AddAtcApiClients();
builder.Services.AddSingleton(TimeProvider.System);
builder.Services.AddScoped<IToastService, ToastService>();
builder.Services.AddScoped<ISimulationHubFactory, SignalRSimulationHubFactory>();
builder.Services.AddScoped(sp => new CapacityService(sp.GetRequiredService<IPublicApi>()));
builder.Services.AddScoped<ViewPreferencesStore>();
builder.Services.AddScoped<ActiveSimulationService>();
builder.Services.AddScoped<PeerVoiceService>();

builder.Services.AddScoped<TutorialService>();
builder.Services.AddAuthorizationCore();
builder.Services.AddCascadingAuthenticationState();
builder.Services.AddScoped<AuthenticationStateProvider, ServerAuthenticationStateProvider>();

await builder.Build().RunAsync();
