using Microsoft.AspNetCore.Components;

namespace AtcTrainer.Web.Client.Shared;

/// <summary>
/// One titled content block on a page whose sections scroll past in one window — see
/// the "Form-page layout conventions" convention in <c>README.md</c>. <see cref="Danger"/>
/// takes the destructive (red) treatment.
/// </summary>
public partial class SettingsSection : ComponentBase
{
    /// <summary>
    /// Shared by all instances; Interlocked keeps ids unique if instances are created at the same
    /// time, e.g. settings-section-1, then settings-section-2.
    /// </summary>
    private static int nextId;
    /// <summary>
    /// Assigned once per instance, so the id stays stable across re-renders.
    /// </summary>
    private readonly string generatedId = $"settings-section-{Interlocked.Increment(ref nextId)}";

    [Parameter, EditorRequired] public required string Title { get; set; }
    [Parameter] public string? Description { get; set; }
    [Parameter] public bool Danger { get; set; }

    /// <summary>Heading element id; defaults to a stable generated id.</summary>
    [Parameter] public string? Id { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// An explicit Id wins. The caller must keep it unique on the page because aria-labelledby
    /// points at it.
    /// </summary>
    private string headingId => Id ?? generatedId;
}
