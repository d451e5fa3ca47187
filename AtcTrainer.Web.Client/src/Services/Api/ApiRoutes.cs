namespace AtcTrainer.Web.Client.Services.Api;

/// <summary>The shared <c>/api/...</c> collection routes used by both the world editor and the
/// library surfaces — one source of truth so the two screens can't drift apart.</summary>
public static class ApiRoutes
{
    /// <summary>
    /// These are relative paths without a leading slash, so they resolve against the HttpClient
    /// base address.
    /// </summary>
    public const string Areas = "api/areas";
    public const string Airports = "api/airports";
    public const string Waypoints = "api/waypoints";
    public const string Routes = "api/routes";
    public const string Regions = "api/regions";
    public const string Scenarios = "api/scenarios";
    public const string AircraftTypes = "api/aircraft-types";
    public const string Airlines = "api/airlines";
    /// <summary>
    /// Both the world editor and library screens must use these constants, never literal copies.
    /// </summary>
    public const string GroundLayouts = "api/ground-layouts";
}
