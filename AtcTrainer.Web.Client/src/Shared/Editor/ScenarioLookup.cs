using System.Runtime.InteropServices;
using AtcTrainer.Contracts.Enums;
using AtcTrainer.Contracts.Regions;
using AtcTrainer.Contracts.Routes;

namespace AtcTrainer.Web.Client.Shared.Editor;

/// <summary>
/// The "pick from a list, don't type a UUID" rule: the small set of cross-resource
/// lookups scenario-builder pickers need, derived from the same cached loads the scenario
/// editor already does for every other picker — so there is never a separate "fetch routes
/// for this scenario's area" round trip per form.
/// </summary>
public sealed class ScenarioLookup
{
	private IReadOnlyList<RouteDto> routes;

	private IReadOnlyList<RegionDto> regions;

	private IReadOnlyList<AtcTrainer.Contracts.AircraftTypes.AircraftTypeDto> aircraftTypes;

	private IReadOnlyList<AtcTrainer.Contracts.Airlines.AirlineDto> airlines;

	/// <summary>Hands the same already-loaded collections every other picker uses — the caller owns the cache; this never refetches on its own.</summary>
	public ScenarioLookup(IReadOnlyList<RouteDto> routes, IReadOnlyList<RegionDto> regions, IReadOnlyList<AtcTrainer.Contracts.AircraftTypes.AircraftTypeDto> aircraftTypes, IReadOnlyList<AtcTrainer.Contracts.Airlines.AirlineDto> airlines)
	{
		this.routes = routes;
		this.regions = regions;
		this.aircraftTypes = aircraftTypes;
		this.airlines = airlines;
	}

	/// <summary>Every known aircraft type — the whole catalogue, not filtered to anything.</summary>
	public IReadOnlyList<AtcTrainer.Contracts.AircraftTypes.AircraftTypeDto> AircraftTypes => aircraftTypes ?? Array.Empty<AtcTrainer.Contracts.AircraftTypes.AircraftTypeDto>();

	/// <summary>Every route belonging to <paramref name="areaId"/>.</summary>
	public List<RouteDto> RoutesFor(Guid areaId) => routes?.Where((RouteDto r) => r.AreaId == areaId).ToList() ?? new List<RouteDto>();

	/// <summary>Just the APPROACH-type routes of <paramref name="areaId"/>. Ordered same as <see cref="RoutesFor"/> — nothing here re-sorts.</summary>
	public List<RouteDto> ApproachRoutesFor(Guid areaId) => RoutesFor(areaId).Where((RouteDto r) => r.RouteType == RouteType.Approach).ToList();

	/// <summary>All regions of <paramref name="areaId"/> as <c>(value, display)</c> option pairs — "(&lt;position family&gt;) &lt;region name&gt;", value = the region id. Family only, not the specific sub-type.</summary>
	public List<(string Value, string Display)> RegionOptions(Guid areaId) => (regions == null ? Array.Empty<RegionDto>() : regions.Where((RegionDto r) => r.AreaId == areaId)).Select((RegionDto r) => (Value: r.Id.ToString(), Display: "(" + FamilyAbbreviation(r.OwnerPosition) + ") " + r.Name)).ToList();

	/// <summary>
	/// Unlisted positions fall back to the enum name, so a new position type still gets a label.
	/// </summary>
	private static string FamilyAbbreviation(ControllerPositionType position) => position switch
	{
		ControllerPositionType.Ground => "GND",
		ControllerPositionType.Tower => "TWR",
		ControllerPositionType.Approach => "APP",
		ControllerPositionType.Center => "CTR",
		_ => position.ToString()
	};

	/// <summary>The <see cref="RouteType"/> of the route <paramref name="routeIdStr"/> names, or <see langword="null"/> if it isn't found / the id isn't a valid GUID.</summary>
	public RouteType? RouteTypeFor(string routeIdStr)
	{
		// The id is parsed again inside the lambda for every route; an unparsable id matches
		// nothing and yields null.
		return routes?.FirstOrDefault((RouteDto r) => Guid.TryParse(routeIdStr, out Guid routeId) && r.Id == routeId)?.RouteType;
	}

	/// <summary>The <see cref="FlowType"/> values that make sense for the route <paramref name="routeIdStr"/> names — <see cref="RouteType.Departure"/> → just <see cref="FlowType.Departure"/>, <see cref="RouteType.Arrival"/> → just <see cref="FlowType.Arrival"/>, <see cref="RouteType.Crossing"/> → <see cref="FlowType.CivilCrossing"/>/<see cref="FlowType.MilitaryCrossing"/>. Any other route type, or no recognised route (blank/stale) → every flow type is on offer.</summary>
	public List<FlowType> FlowTypesFor(string routeIdStr)
	{
		switch (RouteTypeFor(routeIdStr))
		{
		case RouteType.Departure:
			return new List<FlowType> { FlowType.Departure };
		case RouteType.Arrival:
			return new List<FlowType> { FlowType.Arrival };
		case RouteType.Crossing:
			return new List<FlowType> { FlowType.CivilCrossing, FlowType.MilitaryCrossing };
		default:
			// Every value of the enum, in declaration order, so newly added flow types appear here
			// automatically.
			return Enum.GetValues<FlowType>().ToList();
		}
	}

	/// <summary>Keeps <c>flow.FlowType</c> valid for whatever route <paramref name="flow"/> now names (an unrecognised route leaves it as-is), and clears <c>flow.ContinuationRouteId</c> when the route isn't an ARRIVAL one.</summary>
	public void OnSpawnFlowRouteChanged(SpawnFlowFormModel flow)
	{
		Guid routeId;
		// A non-GUID route id short-circuits to null before the list is scanned, so it is handled
		// the same as an unknown route.
		RouteDto rt = ((!Guid.TryParse(flow.RouteId, out routeId)) ? null : routes?.FirstOrDefault((RouteDto r) => r.Id == routeId));
		FlowType flowType;
		switch (rt?.RouteType)
		{
		case RouteType.Departure:
			flowType = FlowType.Departure;
			break;
		case RouteType.Arrival:
		// APPROACH routes map to ARRIVAL here, although FlowTypesFor offers every flow type for
		// them.
		case RouteType.Approach:
			flowType = FlowType.Arrival;
			break;
		case RouteType.Crossing:
			// Both crossing types suit a crossing route, so a military choice is kept.
			flowType = flow.FlowType == FlowType.MilitaryCrossing ? FlowType.MilitaryCrossing : FlowType.CivilCrossing;
			break;
		default:
			// An unrecognised or blank route keeps the user's current choice instead of resetting
			// it.
			flowType = flow.FlowType;
			break;
		}
		flow.FlowType = flowType;
		// A null route also differs from ARRIVAL, so an unknown route clears the continuation as
		// well.
		if (rt?.RouteType != RouteType.Arrival)
		{
			flow.ContinuationRouteId = "";
		}
	}

	/// <summary>Same clearing rule as <see cref="OnSpawnFlowRouteChanged"/>, for ScheduledEvent's own <c>ContinuationRouteId</c> — a ScheduledEvent has no FlowType of its own to deal with.</summary>
	public void OnScheduledEventRouteChanged(ScheduledEventFormModel evt)
	{
		Guid routeId;
		RouteDto rt = ((!Guid.TryParse(evt.RouteId, out routeId)) ? null : routes?.FirstOrDefault((RouteDto r) => r.Id == routeId));
		if (rt == null || rt.RouteType != RouteType.Arrival)
		{
			evt.ContinuationRouteId = "";
		}
	}

	/// <summary>Re-runs <see cref="OnSpawnFlowRouteChanged"/>/<see cref="OnScheduledEventRouteChanged"/> over *every* entry — for when the route list itself has just been refreshed and a cached choice may now be stale.</summary>
	public void Resync(ScenarioFormModel form)
	{
		// Spawn flows run first, then scheduled events; each entry is handled on its own, so the
		// order does not change the result.
		foreach (SpawnFlowFormModel f in form.SpawnFlows)
		{
			OnSpawnFlowRouteChanged(f);
		}
		foreach (ScheduledEventFormModel e in form.ScheduledEvents)
		{
			OnScheduledEventRouteChanged(e);
		}
	}

	/// <summary>Detects a SpawnFlow whose FlowType is MILITARY_CROSSING while no selected airline is Category=MILITARY, letting the caller decide what to do rather than hard-blocking at the field level. Runs entirely off already-cached data.</summary>
	public bool HasMilitaryCrossingWithoutMilitaryAirline(ScenarioFormModel form)
	{
		// With no MILITARY_CROSSING flow there is nothing to warn about, whatever airlines are
		// selected.
		if (!form.SpawnFlows.Any((SpawnFlowFormModel f) => f.FlowType == FlowType.MilitaryCrossing))
		{
			return false;
		}
		// Matches on the airline id's string form, so AirlineIds entries must be in
		// Guid.ToString() form to count.
		return !(airlines ?? Array.Empty<AtcTrainer.Contracts.Airlines.AirlineDto>()).Any((AtcTrainer.Contracts.Airlines.AirlineDto a) => form.AirlineIds.Contains(a.Id.ToString()) && a.Category == AirlineCategory.Military);
	}

	/// <summary>Editor-local soft warnings over a ScenarioFormModel's ScheduledEvents — derived off the same already-cached loads every other picker here uses, and deliberately *not* hard validation.</summary>
	public List<string> ScheduledEventWarnings(ScenarioFormModel form)
	{
		List<string> warnings = new List<string>();
		// Example: a 45-minute scenario gives 2700 s; an event at exactly 2700 s is not flagged,
		// only later ones.
		int durationSeconds = form.DurationMinutes * 60;
		foreach (ScheduledEventFormModel evt in form.ScheduledEvents.Where((ScheduledEventFormModel e) => e.TriggerTimeSeconds > durationSeconds))
		{
			warnings.Add($"A scripted spawn at {evt.TimeText} fires after the scenario's own {form.DurationMinutes}-minute duration ends.");
		}
		// Grouping trims and ignores case, so "abc1" and " ABC1 " count as the same callsign;
		// blank overrides are skipped.
		foreach (IGrouping<string, ScheduledEventFormModel> group in form.ScheduledEvents
			.Where((ScheduledEventFormModel e) => !string.IsNullOrWhiteSpace(e.CallsignOverride))
			.GroupBy((ScheduledEventFormModel e) => e.CallsignOverride.Trim(), StringComparer.OrdinalIgnoreCase)
			.Where((IGrouping<string, ScheduledEventFormModel> g) => g.Count() > 1))
		{
			// The key shown is the trimmed spelling of the first entry in the group.
			warnings.Add($"Callsign \"{group.Key}\" is used by {group.Count()} scripted spawns — only one will actually get it; the rest fall back to an auto-generated callsign.");
		}
		// Events with no aircraft type are skipped; the comparison is by exact string against the
		// scenario's selected ids.
		foreach (ScheduledEventFormModel evt in form.ScheduledEvents.Where((ScheduledEventFormModel e) => !string.IsNullOrEmpty(e.AircraftTypeId) && !form.AircraftTypeIds.Contains(e.AircraftTypeId)))
		{
			AtcTrainer.Contracts.AircraftTypes.AircraftTypeDto aircraftTypeDto = aircraftTypes?.FirstOrDefault((AtcTrainer.Contracts.AircraftTypes.AircraftTypeDto t) => t.Id.ToString() == evt.AircraftTypeId);
			// A type id missing from the cached catalogue still raises the warning, shown with "?"
			// as its code.
			string aircraftTypeCode = aircraftTypeDto?.Code ?? "?";
			warnings.Add($"A scripted spawn at {evt.TimeText} uses aircraft type {aircraftTypeCode}, which isn't in this scenario's own Aircraft types selection above — probably not intended.");
		}
		return warnings;
	}
}
