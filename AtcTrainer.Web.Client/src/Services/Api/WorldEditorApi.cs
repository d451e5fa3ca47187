using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

using AtcTrainer.Contracts.Airlines;
using AtcTrainer.Contracts.Areas;
using AtcTrainer.Contracts.AircraftTypes;
using AtcTrainer.Contracts.Airports;
using AtcTrainer.Contracts.Ground;
using AtcTrainer.Contracts.Regions;
using AtcTrainer.Contracts.Routes;
using AtcTrainer.Contracts.Waypoints;
using AtcTrainer.Contracts.Scenarios;

namespace AtcTrainer.Web.Client.Services.Api;

/// <summary>
/// World-editor reads/writes: areas, airports, waypoints, routes, regions, scenarios, aircraft
/// types, airlines, and the generic internal dataset CRUD/publish/delete.
/// </summary>
public sealed class WorldEditorApi : ApiClientBase, IWorldEditorApi
{

  /// <summary>Creates the world-editor API client.</summary>
  public WorldEditorApi(HttpClient http) : base(http) { }

  /// <summary>All areas.</summary>
  public Task<List<AreaDto>?> GetAreasAsync(CancellationToken ct = default)
    => GetAsync<List<AreaDto>>("api/areas", ct);

  /// <summary>All airports.</summary>
  public Task<List<AirportDto>?> GetAirportsAsync(CancellationToken ct = default)
    => GetAsync<List<AirportDto>>("api/airports", ct);

  /// <summary>All waypoints.</summary>
  public Task<List<WaypointDto>?> GetWaypointsAsync(CancellationToken ct = default)
    => GetAsync<List<WaypointDto>>("api/waypoints", ct);

  /// <summary>All routes.</summary>
  public Task<List<RouteDto>?> GetRoutesAsync(CancellationToken ct = default)
    => GetAsync<List<RouteDto>>("api/routes", ct);

  /// <summary>All regions.</summary>
  public Task<List<RegionDto>?> GetRegionsAsync(CancellationToken ct = default)
    => GetAsync<List<RegionDto>>("api/regions", ct);

  /// <summary>All scenarios.</summary>
  public Task<List<ScenarioDto>?> GetScenariosAsync(CancellationToken ct = default)
    => GetAsync<List<ScenarioDto>>("api/scenarios", ct);

  /// <summary>All aircraft types.</summary>
  public Task<List<AircraftTypeDto>?> GetAircraftTypesAsync(CancellationToken ct = default)
    => GetAsync<List<AircraftTypeDto>>("api/aircraft-types", ct);

  /// <summary>All airlines.</summary>
  public Task<List<AirlineDto>?> GetAirlinesAsync(CancellationToken ct = default)
    => GetAsync<List<AirlineDto>>("api/airlines", ct);

  /// <summary>Validate a scenario, returning the failures and resolved sources.</summary>
  public Task<HttpResponseMessage> PreviewScenarioAsync(Guid scenarioId, CancellationToken ct = default)
    => PostEmptyAsync($"api/scenarios/{scenarioId}/preview", ct);

  /// <summary>Fetch a ground layout with its zones and points.</summary>
  public Task<GroundLayoutDto?> GetGroundLayoutAsync(Guid id, CancellationToken ct = default)
    => GetAsync<GroundLayoutDto>($"api/ground-layouts/{id}", ct);

  /// <summary>Parse pasted apt.dat text into a draft ground layout.</summary>
  public Task<HttpResponseMessage> ImportGroundLayoutAsync<TRequest>(TRequest request, CancellationToken ct = default)
    => PostAsync("api/ground-layouts/import", request, ct);

  /// <summary>Re-parse a saved layout's source into a fresh unsaved draft.</summary>
  public Task<HttpResponseMessage> ReimportGroundLayoutAsync<TRequest>(Guid id, TRequest request, CancellationToken ct = default)
    => PostAsync($"api/ground-layouts/{id}/reimport", request, ct);

  /// <summary>Create a ground layout from the client's staged zones (render/coordinates + overrides).</summary>
  public Task<HttpResponseMessage> CreateGroundLayoutAsync<TRequest>(TRequest request, CancellationToken ct = default)
    => PostAsync("api/ground-layouts", request, ct);

  /// <summary>Save an edited ground layout; optional <paramref name="version"/> opts into concurrency control.</summary>
  public Task<HttpResponseMessage> UpdateGroundLayoutAsync<TRequest>(Guid id, TRequest request, CancellationToken ct = default, string? version = null)
    => PutAsync($"api/ground-layouts/{id}", request, ct, version);

  /// <summary>GET any editor dataset list as the raw response (page callers read + decode).</summary>
  public Task<HttpResponseMessage> ListAsync(string route, string? search, CancellationToken ct = default)
    => GetRawAsync(string.IsNullOrEmpty(search) ? route : route + "?q=" + Uri.EscapeDataString(search.Substring(0, Math.Min(search.Length, 80))), ct);

  /// <summary>Create a dataset record (result decode is the caller's).</summary>
  public Task<HttpResponseMessage> CreateAsync<TRequest>(string route, TRequest request, CancellationToken ct = default)
    => PostAsync(route, request, ct);

  /// <summary>Update a dataset record.</summary>
  public Task<HttpResponseMessage> UpdateAsync<TRequest>(string route, Guid id, TRequest request, CancellationToken ct = default, string? version = null)
    => PutAsync($"{route}/{id}", request, ct, version);

  /// <summary>Publish or unpublish a dataset record.</summary>
  public Task<HttpResponseMessage> SetPublishedAsync(string route, Guid id, bool publish, CancellationToken ct = default)
    => PostEmptyAsync($"{route}/{id}/{(publish ? "publish" : "unpublish")}", ct);

  /// <summary>Delete a dataset record; optional <paramref name="version"/> guards against lost updates.</summary>
  public Task<HttpResponseMessage> DeleteAsync(string route, Guid id, CancellationToken ct = default, string? version = null)
    => DeleteAsync($"{route}/{id}", ct, version);
}
