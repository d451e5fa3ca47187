/*
 * Builds the client's service graph in one call: the API clients first, then the UI, simulation
 * and tutorial services, then authorization backed by the server-side authentication provider.
 */
using AtcTrainer.Web.Client.Services.Api;
using AtcTrainer.Web.Client.Tutorial;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.DependencyInjection;

namespace AtcTrainer.Web.Client.Services;

public static class ClientServiceCollectionExtensions
{
    /// <summary>
    /// Registers every service the components inject, over the HttpClient the host registers.
    /// </summary>
    public static IServiceCollection AddAtcClientServices(this IServiceCollection services)
    {
        services.AddAtcApiClients();
        services.AddSingleton(TimeProvider.System);
        services.AddScoped<IToastService, ToastService>();
        services.AddScoped<ISimulationHubFactory, SignalRSimulationHubFactory>();
        // CapacityService is constructed by hand from IPublicApi, so AddAtcApiClients must
        // register that interface or resolution fails when CapacityService is first used.
        services.AddScoped(sp => new CapacityService(sp.GetRequiredService<IPublicApi>()));
        services.AddScoped<ViewPreferencesStore>();
        services.AddScoped<ActiveSimulationService>();
        services.AddScoped<PeerVoiceService>();
        services.AddScoped<TutorialService>();
        services.AddAuthorizationCore();
        services.AddCascadingAuthenticationState();
        // Components and the cascading authentication state resolve this provider, which asks the
        // server again on every call.
        services.AddScoped<AuthenticationStateProvider, ServerAuthenticationStateProvider>();
        return services;
    }
}
