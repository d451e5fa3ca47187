namespace AtcTrainer.Web.Client.Shared.Editor;

using System.Collections.Generic;
using AtcTrainer.Contracts.Areas;

using Microsoft.AspNetCore.Components;

/// <summary>
/// The scenario create/copy form's metadata and spawn fields, factored out of <see cref="ScenariosPage" />'s template so
/// the page markup stays small. The root element is two <c>field-row</c> groups.
/// </summary>
public partial class ScenarioFormFields : ComponentBase
{
    /// <summary>
    /// The backing scenario form, two-way bound so the parent's Save, area-change and re-roll logic sees the same
    /// values this component edits.
    /// </summary>
    [Parameter, EditorRequired]
    public ScenarioFormModel Form { get; set; } = null!;

    /// <summary>The available areas for the scenario's area dropdown.</summary>
    [Parameter]
    public IReadOnlyList<AreaDto>? Areas { get; set; }

    /// <summary>
    /// The shared <see cref="ScenarioLookup" />, for the region options that depend on the selected area.
    /// </summary>
    [Parameter, EditorRequired]
    public ScenarioLookup Lookup { get; set; } = null!;

    /// <summary>The aircraft-type multiselect's pre-built options, passed straight through.</summary>
    [Parameter, EditorRequired]
    public List<(string Value, string Label)> AircraftTypeOptions { get; set; } = [];

    /// <summary>The airline multiselect's pre-built options, passed straight through.</summary>
    [Parameter, EditorRequired]
    public List<(string Value, string Label)> AirlineOptions { get; set; } = [];
}
