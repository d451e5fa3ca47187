using AtcTrainer.Contracts.Enums;
using Microsoft.AspNetCore.Components;

namespace AtcTrainer.Web.Client.Shared.Editor;

public partial class ScenarioFlowsEditor : ComponentBase {
	/// <summary>
	/// EditorRequired only makes the compiler warn when the parameter is omitted; an unset form
	/// still fails at render.
	/// </summary>
	[Parameter, EditorRequired]
	public ScenarioFormModel Form { get; set; } = null!;

	/// <summary>
	/// Supplies route types, options and the military warning.
	/// </summary>
	[Parameter, EditorRequired]
	public ScenarioLookup Lookup { get; set; } = null!;

	// Optional per-row validation messages keyed by row position; a row without an entry shows no error.
	[Parameter]
	public Dictionary<int, List<string>>? RowErrors { get; set; }
}
