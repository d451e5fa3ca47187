/*
 * Holds the editable state of a route, converting between the stored RouteDto and the
 * UpsertRouteRequest that is sent back. From fills the form by turning ids, runway ends and
 * constraints into strings and ordering the legs by Sequence. The user edits those strings.
 * ConstraintTextErrors reports constraint text that won't parse, and ToRequest parses everything
 * back into typed values. Runway fields hold RunwayOptionCodec-encoded values so that they match
 * the option lists built for runways.
 */
using System.ComponentModel.DataAnnotations;
using AtcTrainer.Contracts.Enums;
using AtcTrainer.Contracts.Routes;

namespace AtcTrainer.Web.Client.Shared.Editor;

public sealed class RouteFormModel : IOwnershipFlags
{
    [Required]
    public Guid AreaId { get; set; }
    [Required]
    public string Name { get; set; } = "";
    public RouteType RouteType { get; set; }
    public string RunwayId { get; set; } = "";
    public List<RouteLegFormModel> Legs { get; set; } = [];
    public bool MakeBuiltIn { get; set; }
    public bool MakeCurated { get; set; }
    public string GoAroundRouteId { get; set; } = "";
    public string AirportId { get; set; } = "";

    /// <summary>
    /// A runway is filled in only when both its id and its end are present, and otherwise left
    /// empty. A curated route shows MakeBuiltIn as false even if it is also built in, so the form
    /// never sets both flags. Legs are sorted by Sequence because the form keeps no sequence
    /// number, so a leg's position in the list carries its order.
    /// </summary>
    public static RouteFormModel From(RouteDto r) => new()
    {
        AreaId = r.AreaId,
        Name = r.Name,
        RouteType = r.RouteType,
        RunwayId = r.RunwayId is { } rwId && r.RunwayEnd is { } end ? RunwayOptionCodec.Encode(rwId, end) : "",
        MakeBuiltIn = r.IsBuiltIn && !r.IsCurated,
        MakeCurated = r.IsCurated,
        GoAroundRouteId = r.GoAroundRouteId?.ToString() ?? "",
        AirportId = r.AirportId?.ToString() ?? "",
        Legs = [.. r.Legs.OrderBy(l => l.Sequence).Select(l => new RouteLegFormModel
        {
            WaypointId = l.WaypointId?.ToString() ?? "",
            RunwayId = l.RunwayId is { } lrw && l.RunwayEnd is { } end ? RunwayOptionCodec.Encode(lrw, end) : "",
            Role = l.Role,
            AltitudeText = LevelConstraint.FromParts(
                l.AltitudeConstraintKind, l.AltitudeConstraintFt, l.AltitudeConstraintMaxFt)?.ToText() ?? "",
            SpeedText = LevelConstraint.FromParts(
                l.SpeedConstraintKind, l.SpeedConstraintKt, l.SpeedConstraintMaxKt)?.ToText() ?? "",
        })],
    };

    /// <summary>Per-leg text constraints that don't parse, keyed by leg index.</summary>
    public Dictionary<int, List<string>> ConstraintTextErrors()
    {
        // Only legs with at least one error get an entry, keyed by their index in Legs; an empty
        // dictionary means all constraint text parsed.
        var errors = new Dictionary<int, List<string>>();
        for (int i = 0; i < Legs.Count; i++)
        {
            var legErrors = new List<string>();
            if (Legs[i].AltitudeError is { } alt)
            {
                legErrors.Add($"Altitude constraint (ft): {alt}");
            }

            if (Legs[i].SpeedError is { } spd)
            {
                legErrors.Add($"Speed constraint (kt): {spd}");
            }

            if (legErrors.Count > 0)
            {
                errors[i] = legErrors;
            }
        }

        return errors;
    }

    public UpsertRouteRequest ToRequest()
    {
        var (runwayId, runwayEnd) = RunwayOptionCodec.Decode(RunwayId);
        return new UpsertRouteRequest(
            AreaId,
            Name,
            RouteType,
            runwayId,
            runwayEnd,
            MakeBuiltIn,
            Legs.Select(l =>
            {
                // The TryParse result is ignored. An empty WaypointId is sent as null, and any
                // other text sends whatever TryParse wrote to wpId.
                Guid.TryParse(l.WaypointId, out var wpId);
                var (legRunwayId, legRunwayEnd) = RunwayOptionCodec.Decode(l.RunwayId);
                return new UpsertRouteLegRequest(
                    l.Role,
                    string.IsNullOrEmpty(l.WaypointId) ? null : wpId,
                    legRunwayId,
                    legRunwayEnd,
                    l.Altitude?.Value,
                    l.Speed?.Value,
                    l.Altitude?.Kind,
                    l.Altitude?.MaxValue,
                    l.Speed?.Kind,
                    l.Speed?.MaxValue);
            }).ToList(),
            MakeCurated,
            Guid.TryParse(GoAroundRouteId, out var goAroundRouteId) ? goAroundRouteId : null,
            Guid.TryParse(AirportId, out var airportId) ? airportId : null);
    }
}

/// <summary>
/// A leg row keeps only raw text, and derives the parsed constraints and their error messages from
/// it on demand.
/// </summary>
public sealed class RouteLegFormModel
{
    public string WaypointId { get; set; } = "";
    public string RunwayId { get; set; } = "";
    public WaypointRole Role { get; set; }
    public string AltitudeText { get; set; } = "";
    public string SpeedText { get; set; } = "";

    /// <summary>
    /// These properties re-parse the text on every read rather than caching the result, so they
    /// always reflect the current text.
    /// </summary>
    public LevelConstraint? Altitude => Parse(AltitudeText, isAltitude: true);
    public LevelConstraint? Speed => Parse(SpeedText, isAltitude: false);
    public string? AltitudeError => Error(AltitudeText, isAltitude: true);
    public string? SpeedError => Error(SpeedText, isAltitude: false);

    private static LevelConstraint? Parse(string text, bool isAltitude) =>
        LevelConstraint.TryParse(text, isAltitude, out var constraint, out _) ? constraint : null;

    private static string? Error(string text, bool isAltitude)
    {
        // The boolean result is discarded; whatever error text TryParse reports is returned as is.
        LevelConstraint.TryParse(text, isAltitude, out _, out var error);
        return error;
    }
}
