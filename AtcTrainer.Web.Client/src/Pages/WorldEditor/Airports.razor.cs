/*
 * Lists, filters, creates and edits airports in the world editor. It builds on a generic editor
 * base that supplies form opening, submission, text matching and filter state. Loading fetches
 * airports, areas and the user's profile concurrently, then builds three filter groups (area,
 * ownership, library) that the filtered list reads back by position. Persisted component state
 * carries both lists: PersistEntities writes them, and TryRestoreEntities needs both keys to
 * restore them. Editing copies an AirportDto and its runways into mutable form models, and saving
 * maps those models back into an upsert request.
 */
using AtcTrainer.Contracts;
using AtcTrainer.Contracts.Airports;
using AtcTrainer.Contracts.Areas;
using AtcTrainer.Contracts.Enums;
using AtcTrainer.Contracts.Me;
using AtcTrainer.Web.Client.Shared;
using static AtcTrainer.Web.Client.Shared.FilterPopout;
using AtcTrainer.Web.Client.Shared.Editor;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using System.ComponentModel.DataAnnotations;

namespace AtcTrainer.Web.Client.Pages.WorldEditor;

[Authorize]
[Route("/world-editor/airports")]
public partial class Airports : WorldEditorPageBase<AirportDto>
{
    private static string RowSubtitle(AirportDto a)
    {
        // Only non-blank parts are joined, so a city "Amsterdam" with no country gives
        // "Amsterdam", and two blanks give an empty string.
        string loc = string.Join(", ", new[] { a.City, a.Country }.Where(x => !string.IsNullOrWhiteSpace(x)));
        string runways = a.Runways.Count == 1 ? "1 runway" : $"{a.Runways.Count} runways";
        // With no location only the count shows, e.g. "2 runways"; otherwise it reads like
        // "Amsterdam, Netherlands · 2 runways".
        return loc.Length > 0 ? $"{loc} · {runways}" : runways;
    }

    /// <summary>
    /// StartCreate and StartEdit replace this whole object, so each opened form starts from fresh
    /// values.
    /// </summary>
    private AirportFormModel form = new();
    /// <summary>
    /// Null until loaded or restored; the readers below fall back to an empty list.
    /// </summary>
    private List<AirportDto>? airports;
    private List<AreaDto>? areas;

    /// <summary>Filtered by the "built-in" toggle.</summary>
    private IEnumerable<AirportDto> VisibleAirports =>
        (airports ?? new List<AirportDto>())
            .Where(a => showBuiltIns || !a.IsBuiltIn);

    protected override string ApiPath => "api/airports";
    protected override string Noun => "airport";
    protected override Guid IdOf(AirportDto item) => item.Id;

    protected override void BuildFilterGroups()
    {
        // Order matters because FilteredAirports addresses these groups by index 0, 1 and 2.
        // Reordering or inserting a group here must be matched there.
        var groups = new List<Group>
        {
            new Group
            {
                // Option values are area ids as strings, compared against AreaId.ToString() in the
                // filter.
                Label = "Area",
                Options = (areas ?? new List<AreaDto>()).Select(a => (a.Id.ToString(), a.Name)).ToList()
            },
            new Group
            {
                Label = "Ownership",
                Options = Enum.GetValues<OwnershipType>().Select(o => (o.ToString(), o.ToString())).ToList()
            },
            new Group
            {
                Label = "Library",
                Options =
                [
                    ("Published", "Published"),
                    ("NotPublished", "Not published")
                ]
            }
        };
        // Runs before the assignment below, so the previous filterGroups are still available to
        // it.
        FilterPopout.PreserveSelections(groups, filterGroups);
        filterGroups = groups;
    }

    /// <summary>
    /// Built on VisibleAirports, so built-ins hidden by the toggle never appear whatever the
    /// filters. Null city or country are searched as empty strings.
    /// </summary>
    private List<AirportDto> FilteredAirports =>
        VisibleAirports
            .Where(a => TextMatches(new[] { a.Icao, a.Name, a.City ?? "", a.Country ?? "" }))
            .Where(a => GroupAllows(0, a.AreaId.ToString()))
            .Where(a => GroupAllows(1, a.OwnershipType.ToString()))
            .Where(a => GroupAllows(2, a.IsPublished ? "Published" : "NotPublished"))
            .ToList();

    protected override bool TryRestoreEntities()
    {
        // Both keys must be present. If either is missing, false is returned and neither field is
        // assigned.
        if (!TryTake("airports", out List<AirportDto>? a) ||
            !TryTake("areas", out List<AreaDto>? ar))
            return false;

        airports = a;
        areas = ar;
        return true;
    }

    protected override void PersistEntities()
    {
        // The null-forgiving operators assume both lists were loaded or restored before
        // persisting.
        ApplicationState.PersistAsJson("airports", airports!);
        ApplicationState.PersistAsJson("areas", areas!);
    }

    /// <summary>
    /// Loads the airports, the areas and the user's saved showBuiltIns flag in parallel.
    /// </summary>
    protected override async Task LoadAsync()
    {
        try
        {
            // All three requests start before any await, so they run concurrently. Awaiting them
            // in order only decides when each result is read.
            var airportsTask = FetchPrimaryListAsync();
            var areasTask = WorldClient.GetAreasAsync();
            var meTask = AccountClient.GetMeAsync();

            airports = await airportsTask;
            // Renders the airport list as soon as it arrives, before areas and the profile are
            // awaited.
            StateHasChanged();

            areas = await areasTask;

            MeDto? me = await meTask;
            // A null profile defaults to showing built-ins.
            showBuiltIns = me?.ShowBuiltIns ?? true;
            // Built only after areas arrive, since the Area group's options come from them.
            BuildFilterGroups();
        }
        catch (Exception ex)
        {
            // A failure in any of the three requests lands here; airports may already be set if a
            // later await threw.
            loadError = "Could not load airports: " + ApiProblem.Describe(ex);
        }
    }

    protected override void StartCreate()
    {
        // A null id opens a create. The form defaults to the first area, or Guid.Empty when there
        // are no areas.
        OpenForm(null);
        form = new AirportFormModel
        {
            AreaId = areas?.FirstOrDefault()?.Id ?? Guid.Empty
        };
    }

    private void StartEdit(AirportDto a)
    {
        // The item's Version travels with its id into OpenForm for this edit.
        OpenForm(a.Id, a.Version);
        // A curated airport loads with MakeBuiltIn false and MakeCurated true, so an existing item
        // never sets both flags here.
        form = new AirportFormModel
        {
            AreaId = a.AreaId,
            Icao = a.Icao,
            Iata = a.Iata,
            Name = a.Name,
            City = a.City,
            Country = a.Country,
            Latitude = a.Latitude,
            Longitude = a.Longitude,
            ElevationFt = a.ElevationFt,
            MakeBuiltIn = a.IsBuiltIn && !a.IsCurated,
            MakeCurated = a.IsCurated,
            Runways = a.Runways.Select(r => new RunwayFormModel
            {
                Id = r.Id,
                End1Designator = r.End1Designator,
                End1ThresholdLat = r.End1ThresholdLat,
                End1ThresholdLon = r.End1ThresholdLon,
                End1IlsFrequencyMhz = r.End1IlsFrequencyMhz,
                End2Designator = r.End2Designator,
                End2ThresholdLat = r.End2ThresholdLat,
                End2ThresholdLon = r.End2ThresholdLon,
                End2IlsFrequencyMhz = r.End2IlsFrequencyMhz,
                WidthM = r.WidthM,
                Surface = r.Surface,
                EdgeLighting = r.EdgeLighting,
                HasCenterlineLighting = r.HasCenterlineLighting
            }).ToList()
        };
    }

    /// <summary>
    /// The new runway's Id stays null, unlike runways copied in StartEdit.
    /// </summary>
    private void AddRunway() => form.Runways.Add(new RunwayFormModel());

    private async Task SaveAsync()
    {
        saveError = null;
        // Arguments are positional, with MakeCurated after the runway list, so their order must
        // match the request's constructor.
        var req = new UpsertAirportRequest(
            form.AreaId,
            form.Icao,
            form.Iata,
            form.Name,
            form.City,
            form.Country,
            form.Latitude,
            form.Longitude,
            form.ElevationFt,
            form.MakeBuiltIn,
            form.Runways.Select(r => new UpsertRunwayRequest(
                r.Id,
                r.End1Designator,
                r.End1ThresholdLat,
                r.End1ThresholdLon,
                r.End1IlsFrequencyMhz,
                r.End2Designator,
                r.End2ThresholdLat,
                r.End2ThresholdLon,
                r.End2IlsFrequencyMhz,
                r.WidthM,
                r.Surface,
                r.EdgeLighting,
                r.HasCenterlineLighting)).ToList(),
                form.MakeCurated);

        // Request building happens before this call; saveError was cleared first so a previous
        // error does not linger.
        await SubmitAsync(req);
    }

    /// <summary>
    /// Suggestions appear only when the country matches a key in WorldPlaces.CitiesByCountry;
    /// otherwise the list is empty.
    /// </summary>
    private List<string> CityOptions =>
        !string.IsNullOrWhiteSpace(form.Country) &&
        WorldPlaces.CitiesByCountry.TryGetValue(form.Country, out string[]? cities)
            ? cities.ToList()
            : new List<string>();

    /// <summary>Form mirror of a runway.</summary>
    private class RunwayFormModel
    {
        /// <summary>
        /// Null for runways added in this form.
        /// </summary>
        public Guid? Id { get; set; }

        /// <summary>
        /// Only end 1 is required; every end 2 field is nullable.
        /// </summary>
        [Required]
        public string End1Designator { get; set; } = "";
        public double End1ThresholdLat { get; set; }
        public double End1ThresholdLon { get; set; }
        public double? End1IlsFrequencyMhz { get; set; }

        public string? End2Designator { get; set; }
        public double? End2ThresholdLat { get; set; }
        public double? End2ThresholdLon { get; set; }
        public double? End2IlsFrequencyMhz { get; set; }

        public double? WidthM { get; set; }
        public RunwaySurface Surface { get; set; }
        public RunwayEdgeLighting EdgeLighting { get; set; }
        public bool HasCenterlineLighting { get; set; }
    }

    private class AirportFormModel : IOwnershipFlags
    {
        [Required]
        public Guid AreaId { get; set; }

        /// <summary>
        /// Minimum and maximum of 4 accept exactly four characters; whether they are letters is not
        /// checked here.
        /// </summary>
        [Required(ErrorMessage = "ICAO code is required.")]
        [StringLength(4, MinimumLength = 4, ErrorMessage = "ICAO code must be exactly 4 letters (e.g. EHAM).")]
        public string Icao { get; set; } = "";

        [StringLength(3)]
        public string? Iata { get; set; }

        [Required]
        public string Name { get; set; } = "";

        public string? City { get; set; }
        public string? Country { get; set; }

        /// <summary>
        /// Latitude is limited to −90..90 and longitude below to −180..180, both inclusive.
        /// </summary>
        [Range(-90, 90)]
        public double Latitude { get; set; }

        [Range(-180, 180)]
        public double Longitude { get; set; }

        public double? ElevationFt { get; set; }
        public bool MakeBuiltIn { get; set; }
        public bool MakeCurated { get; set; }
        public List<RunwayFormModel> Runways { get; set; } = new();
    }
}
