/*
 * Declares the world editor calls in three groups: typed list reads per entity kind, ground-layout
 * reads and writes, and generic collection calls keyed by a route string. The generic calls return
 * the raw HttpResponseMessage, so callers check and deserialize it themselves. Only the updates
 * take the optional version argument.
 */
using AtcTrainer.Contracts.AircraftTypes;
using AtcTrainer.Contracts.Airlines;
using AtcTrainer.Contracts.Airports;
using AtcTrainer.Contracts.Areas;
using AtcTrainer.Contracts.Ground;
using AtcTrainer.Contracts.Regions;
using AtcTrainer.Contracts.Routes;
using AtcTrainer.Contracts.Scenarios;
using AtcTrainer.Contracts.Waypoints;

namespace AtcTrainer.Web.Client.Services.Api;

/// <summary>The World Editor surface — the REST lists, generic collection CRUD, and ground-layout
/// import/save.</summary>
public interface IWorldEditorApi
{
    /// <summary>
    /// Each typed list read returns a nullable list, so callers handle null.
    /// </summary>
    Task<List<AreaDto>?> GetAreasAsync(CancellationToken ct = default);
    Task<List<AirportDto>?> GetAirportsAsync(CancellationToken ct = default);
    Task<List<WaypointDto>?> GetWaypointsAsync(CancellationToken ct = default);
    Task<List<RouteDto>?> GetRoutesAsync(CancellationToken ct = default);
    Task<List<RegionDto>?> GetRegionsAsync(CancellationToken ct = default);
    Task<List<ScenarioDto>?> GetScenariosAsync(CancellationToken ct = default);
    Task<List<AircraftTypeDto>?> GetAircraftTypesAsync(CancellationToken ct = default);
    Task<List<AirlineDto>?> GetAirlinesAsync(CancellationToken ct = default);
    /// <summary>
    /// Takes only the scenario id and returns the raw response.
    /// </summary>
    Task<HttpResponseMessage> PreviewScenarioAsync(Guid scenarioId, CancellationToken ct = default);

    // Ground layouts.
    Task<GroundLayoutDto?> GetGroundLayoutAsync(Guid id, CancellationToken ct = default);
    /// <summary>
    /// Import builds a layout from a request body; reimport also takes the existing layout's id.
    /// </summary>
    Task<HttpResponseMessage> ImportGroundLayoutAsync<TRequest>(TRequest request, CancellationToken ct = default);
    /// <summary>
    /// Keyed by the existing layout's id, with a generic body.
    /// </summary>
    Task<HttpResponseMessage> ReimportGroundLayoutAsync<TRequest>(Guid id, TRequest request, CancellationToken ct = default);
    /// <summary>
    /// Generic create with no version argument.
    /// </summary>
    Task<HttpResponseMessage> CreateGroundLayoutAsync<TRequest>(TRequest request, CancellationToken ct = default);
    /// <summary>
    /// The only ground-layout call with a version, which follows the token.
    /// </summary>
    Task<HttpResponseMessage> UpdateGroundLayoutAsync<TRequest>(Guid id, TRequest request, CancellationToken ct = default,
        string? version = null);

    // Generic collection operations on an <see cref="ApiRoutes"/> route.
    Task<HttpResponseMessage> ListAsync(string route, string? search, CancellationToken ct = default);
    /// <summary>
    /// Nothing ties TRequest to the route, so the body type must suit whichever collection the
    /// route names.
    /// </summary>
    Task<HttpResponseMessage> CreateAsync<TRequest>(string route, TRequest request, CancellationToken ct = default);
    /// <summary>
    /// version is optional and follows the token, so callers pass it by name.
    /// </summary>
    Task<HttpResponseMessage> UpdateAsync<TRequest>(string route, Guid id, TRequest request, CancellationToken ct = default,
        string? version = null);
    /// <summary>
    /// publish carries the target state, so this one call both publishes and unpublishes.
    /// </summary>
    Task<HttpResponseMessage> SetPublishedAsync(string route, Guid id, bool publish, CancellationToken ct = default);
    /// <summary>
    /// version follows the token here too, as in UpdateAsync.
    /// </summary>
    Task<HttpResponseMessage> DeleteAsync(string route, Guid id, CancellationToken ct = default, string? version = null);
}
