using AtcTrainer.Contracts.Areas;
using Microsoft.AspNetCore.Components;

namespace AtcTrainer.Web.Client.Shared.Editor;

public partial class RegionFormFields
{
    /// <summary>
    /// Set by every parent; the markup dereferences it without null checks, so leaving it unset
    /// throws on first render.
    /// </summary>
    [Parameter, EditorRequired]
    public RegionFormModel Form { get; set; } = default!;

    /// <summary>
    /// May be null; the area dropdown then renders with no options.
    /// </summary>
    [Parameter]
    public IReadOnlyList<AreaDto>? Areas { get; set; }

    [Parameter, EditorRequired]
    public RegionPoints Points { get; set; } = default!;

    // Fired whenever a field that affects the region's shape or styling on the map changes.
    private Task PreviewChangedAsync() => OnPreviewChanged.InvokeAsync();

    [Parameter] public EventCallback OnPreviewChanged { get; set; }

    // Fired with the index at which a new point should be inserted, or the index being deleted.
    [Parameter] public EventCallback<int> OnInsertPoint { get; set; }
    /// <summary>
    /// Receives the zero-based index of the point row being deleted.
    /// </summary>
    [Parameter] public EventCallback<int> OnRemovePoint { get; set; }
}
