using Microsoft.AspNetCore.Components;

namespace AtcTrainer.Web.Client.Pages.Admin;

/// <summary>
/// The create / edit form card the administration pages share: a heading, the form fields the
/// caller supplies as <see cref="ChildContent"/>, and save / cancel buttons. The reason the save
/// button is disabled is shown below the buttons and linked to the save button.
/// </summary>
public partial class AdminFormCard
{
    /// <summary>
    /// Shared by every card instance; each new card takes the next number, so ids differ between
    /// cards on the page.
    /// </summary>
    private static int nextId;

    // Distinguishes the elements of one card from another, so the two relationships below point at
    // real elements while more than one card is on the page.
    private readonly int id = Interlocked.Increment(ref nextId);

    /// <summary>
    /// Lets the section's aria-labelledby point at this card's own heading.
    /// </summary>
    private string headingId => $"admin-form-{id}";

    /// <summary>
    /// The save button links to this id only while the reason paragraph is rendered, which needs
    /// both SaveDisabled and a non-null DisabledReason.
    /// </summary>
    private string reasonId => $"admin-form-reason-{id}";

    /// <summary>The card's heading.</summary>
    [Parameter, EditorRequired] public string Title { get; set; } = "";

    /// <summary>What the save button says when it is idle.</summary>
    [Parameter] public string SaveLabel { get; set; } = "Save";

    /// <summary>Whether the save button is disabled.</summary>
    [Parameter] public bool SaveDisabled { get; set; }

    /// <summary>What explains why the save button is disabled. Has no effect while it is enabled.</summary>
    [Parameter] public string? DisabledReason { get; set; }

    /// <summary>Whether the server is working on the save, which disables the button outright.</summary>
    [Parameter] public bool Saving { get; set; }

    /// <summary>The error from a failed save, shown above the buttons.</summary>
    [Parameter] public string? Error { get; set; }

    /// <summary>Raised when the save button is used.</summary>
    [Parameter] public EventCallback OnSave { get; set; }

    /// <summary>Raised when the cancel button is used.</summary>
    [Parameter] public EventCallback OnCancel { get; set; }

    /// <summary>The form's fields.</summary>
    [Parameter] public RenderFragment? ChildContent { get; set; }
}
