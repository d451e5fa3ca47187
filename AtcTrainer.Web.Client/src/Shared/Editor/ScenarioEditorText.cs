namespace AtcTrainer.Web.Client.Shared.Editor;

/// <summary>
/// Plain text helpers for the scenario builder's field labels and time
/// formatting, kept free of UI dependencies so they can be unit-tested directly.
/// </summary>
public static class ScenarioEditorText
{
	/// <summary>A human-readable label for a SpawnFlow top-level field
	/// (a <c>PascalCase</c> property name).
	/// Unknown names fall back to <see cref="ValidationErrorFormatter.Humanize"/>.</summary>
	public static string SpawnFlowFieldLabel(string field)
	{
		return field switch
		{
			"Name" => "Name",
			"SpawnIntervalSeconds" => "Interval (s)",
			"MaxAircraft" => "Max aircraft",
			"Priority" => "Priority",
			"RouteId" => "Route",
			_ => ValidationErrorFormatter.Humanize(field),
		};
	}

	/// <summary>
	/// A human-readable label for a ScheduledEvent field; unknown names fall back to
	/// ValidationErrorFormatter.Humanize.
	/// </summary>
	public static string ScheduledEventFieldLabel(string field)
	{
		return field switch
		{
			"TriggerTimeSeconds" => "Time",
			"CallsignOverride" => "Callsign",
			"RouteId" => "Route",
			"AircraftTypeId" => "Aircraft type",
			_ => ValidationErrorFormatter.Humanize(field),
		};
	}

	/// <summary>"M:SS" format — truncates rather than
	/// rounding (38.9 → 38).</summary>
	public static string FormatMmSs(double totalSeconds)
	{
		// The cast truncates toward zero, so negative input gives odd text such as "-1:-05" for
		// -65.
		int total = (int)totalSeconds;
		// Minutes are not capped at 59: 3725 seconds gives "62:05".
		return $"{total / 60}:{total % 60:D2}";
	}
}
