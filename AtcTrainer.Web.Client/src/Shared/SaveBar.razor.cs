using Microsoft.AspNetCore.Components;

namespace AtcTrainer.Web.Client.Shared;

/// <summary>
/// The standard sticky save bar. The CALLER owns dirty-state tracking and the dirty-snapshot on
/// reload. Usage:
/// <code>
/// &lt;SaveBar Dirty=@dirty Saving=@saving SavedAt=@saved ErrorMessage=@error OnSave=@Save OnDiscard=@Discard&gt;
///     &lt;!-- extra action buttons --&gt;
/// &lt;/SaveBar&gt;
/// </code>
/// Renders <see cref="DirtyGuard"/> via <see cref="Guard"/> — see the
/// "Unsaved changes" convention in README.md.
/// </summary>
public partial class SaveBar : ComponentBase
{
    /// <summary>
    /// Dirty and Saving are pushed in by the caller; the bar never changes them itself.
    /// </summary>
    [Parameter] public bool Dirty { get; set; }
    [Parameter] public bool Saving { get; set; }
    [Parameter] public DateTimeOffset? SavedAt { get; set; }
    [Parameter] public string? ErrorMessage { get; set; }
    [Parameter] public string? Hint { get; set; }
    [Parameter] public string SaveLabel { get; set; } = "Save changes";
    [Parameter] public string DiscardLabel { get; set; } = "Discard changes";

    /// <summary>Extra <c>disabled</c> condition for the Save button itself (e.g. page-specific validation).</summary>
    [Parameter] public bool SaveDisabled { get; set; }

    /// <summary>
    /// Save is only clickable while Dirty, not Saving and not SaveDisabled, so this fires only
    /// under those conditions.
    /// </summary>
    [Parameter, EditorRequired] public EventCallback OnSave { get; set; }
    /// <summary>
    /// With no delegate bound, the Discard button is not rendered at all.
    /// </summary>
    [Parameter] public EventCallback OnDiscard { get; set; }

    /// <summary>Whether the unsaved-changes guard is rendered; defaults to on.</summary>
    [Parameter] public bool Guard { get; set; } = true;
    /// <summary>
    /// Rendered before the Discard and Save buttons, so extra actions sit to their left in document
    /// order.
    /// </summary>
    [Parameter] public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// Clearing Dirty and setting SavedAt after a save is the caller's job through its own
    /// parameters.
    /// </summary>
    private Task Save() => OnSave.InvokeAsync();
    private Task Discard() => OnDiscard.InvokeAsync();
}
