/*
 * Maps each client interface to its concrete class so consumers resolve the interface and never
 * construct a client themselves. An HttpClient must be registered in the container, or
 * GetRequiredService throws when a client is first resolved.
 */
using System.Net.Http;
using Microsoft.Extensions.DependencyInjection;

namespace AtcTrainer.Web.Client.Services.Api;

public static class ApiClientServiceCollectionExtensions
{
    /// <summary>
    /// Registers every typed API client as a Scoped service. Each constructor takes the same single
    /// <see cref="System.Net.Http.HttpClient"/> resolved from the container.
    /// </summary>
    public static IServiceCollection AddAtcApiClients(this IServiceCollection services)
    {
        // The factory runs once per scope, so each scope gets its own client instance around
        // whichever HttpClient the container returns there.
        services.AddScoped<IAccountApi>(sp => new AccountApi(sp.GetRequiredService<HttpClient>()));
        services.AddScoped<ICollaboratorsApi>(sp => new CollaboratorsApi(sp.GetRequiredService<HttpClient>()));
        services.AddScoped<IPublicApi>(sp => new PublicApi(sp.GetRequiredService<HttpClient>()));
        services.AddScoped<ISessionsApi>(sp => new SessionsApi(sp.GetRequiredService<HttpClient>()));
        services.AddScoped<IOrganizationApi>(sp => new OrganizationApi(sp.GetRequiredService<HttpClient>()));
        services.AddScoped<IAdminApi>(sp => new AdminApi(sp.GetRequiredService<HttpClient>()));
        services.AddScoped<IWorldEditorApi>(sp => new WorldEditorApi(sp.GetRequiredService<HttpClient>()));
        services.AddScoped<ILibraryApi>(sp => new LibraryApi(sp.GetRequiredService<HttpClient>()));
        return services;
    }
}
