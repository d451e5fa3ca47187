namespace AtcTrainer.Web.Client.Shared.Editor;

using System.Collections.Generic;
using AtcTrainer.Contracts.AircraftTypes;
using AtcTrainer.Contracts.Areas;
using AtcTrainer.Contracts.Enums;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

/// <summary>
/// A scenario's "Scripted timeline" editor, factored out of <see cref="ScenariosPage" />'s template so the
/// page stays under <c>SonarWay</c>'s cognitive-complexity limit. Adding a
/// <see cref="ScheduledEventFormModel" />'s row fields here (exactly like
/// <see cref="RunwayConfigEditor" /> holds a runway-config row's own fields) is what lets <see cref="ScenariosPage" />
/// stay free of nested-form growth: <c>Add scripted spawn</c> appends a model; it never grows any branch count in the
/// parent page's render logic.
/// </summary>
public partial class ScenarioTimelineEditor : ComponentBase
{
    /// <summary>
    /// The backing scenario form, two-way bound so the parent's Save and area-change logic sees the same values this
    /// component edits in place.
    /// </summary>
    [Parameter, EditorRequired]
    public ScenarioFormModel Form { get; set; } = null!;

    /// <summary>
    /// The shared <see cref="ScenarioLookup" />, for the area-scoped route/approach dropdown options and aircraft-type
    /// resolution that any two editor rows share.
    /// </summary>
    [Parameter, EditorRequired]
    public ScenarioLookup Lookup { get; set; } = null!;

    /// <summary>
    /// The page's validation errors keyed by scripted-spawn row model, exactly as the outer Save path produced them,
    /// so this component can render each row's error banner independently of every other editor.
    /// </summary>
    [Parameter]
    public Dictionary<ScheduledEventFormModel, List<string>>? RowErrors { get; set; }
}
