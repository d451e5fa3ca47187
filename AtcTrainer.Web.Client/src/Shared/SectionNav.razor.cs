using Microsoft.AspNetCore.Components;

namespace AtcTrainer.Web.Client.Shared;

/// <summary>
/// The shared sub-section rail/tab strip for a grouped area. Renders one link per
/// <see cref="NavItem"/> of the passed <see cref="NavGroup"/>, and marks the current page active
/// (and <c>aria-current</c> for assistive tech) as picked by <see cref="NavGroup"/>'s current-item match.
/// </summary>
public partial class SectionNav : ComponentBase
{
    /// <summary>
    /// CurrentItem is given only the URL path, never the query or fragment.
    /// </summary>
    [Parameter, EditorRequired] public required NavGroup Group { get; set; }
    [Inject] private NavigationManager Nav { get; set; } = default!;

    private NavItem? currentItem;

    /// <summary>
    /// Recomputed on every parameter set; a navigation with no new parameters does not refresh the
    /// active item.
    /// </summary>
    protected override void OnParametersSet()
    {
        currentItem = Group.CurrentItem(new Uri(Nav.Uri).AbsolutePath);
    }
}
