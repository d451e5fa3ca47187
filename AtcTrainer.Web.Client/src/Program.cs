/*
 * Starts the WebAssembly client: it mounts App and HeadOutlet, registers an HttpClient aimed at
 * the host's base address, adds the app's services, then runs.
 */
using AtcTrainer.Web.Client;
using AtcTrainer.Web.Client.Services;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;

var builder = WebAssemblyHostBuilder.CreateDefault(args);
builder.RootComponents.Add<App>("#app");
builder.RootComponents.Add<HeadOutlet>("head::after");

// Relative API paths resolve against the origin that served the page.
builder.Services.AddScoped(_ => new HttpClient { BaseAddress = new Uri(builder.HostEnvironment.BaseAddress) });
builder.Services.AddAtcClientServices();

await builder.Build().RunAsync();
