using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace AtcTrainer.Web.Client.Shared;

/// <summary>
/// The shared confirmation dialog. Pages show it
/// with <c>@if (pendingDelete is not null) { &lt;ConfirmDialog ... /&gt; }</c>, so its state
/// (the typed-name box) resets every time it opens.
///
/// <para>
/// Used for both mass deletions (recordings, sessions, scenarios, one-off flights) and
/// editor-object deletions (sectors, airports, waypoints, fixes, hotspots, ...) — one pattern,
/// so destructive actions can't drift behind different affordances. The buttons are disabled
/// while <see cref="Busy"/> is set, and <see cref="RequireText"/> gates confirmation on typing a name.
/// </para>
///
/// <para>
/// Only the confirmation button is danger-styled. Closing (✕, scrim, Esc)
/// routes to <see cref="OnCancel"/>. Focus moves to Cancel on open.
/// </para>
/// </summary>
public class ConfirmDialog : ComponentBase
{
    private const string Scope = "b-t7n40gno3u";

    /// <summary>
    /// Shared counter across all instances; Interlocked keeps ids unique even if increments race.
    /// </summary>
    private static int nextId;
    private readonly int id = Interlocked.Increment(ref nextId);
    private string typed = "";

    /// <summary>Dialog heading — the action in its label form, e.g. "Delete scenario".</summary>
    [Parameter, EditorRequired] public required string Title { get; set; }

    /// <summary>The explanation, e.g. "Delete "Straight-in" and all 3 recordings? This cannot be undone."</summary>
    [Parameter, EditorRequired] public required string Message { get; set; }

    /// <summary>Cancel-button label.</summary>
    [Parameter] public string CancelLabel { get; set; } = "Cancel";

    /// <summary>Text of the confirm button, e.g. "Delete" or "Update &amp; resend".</summary>
    [Parameter, EditorRequired] public required string ConfirmLabel { get; set; }

    /// <summary>
    /// When set, the confirm button stays disabled until the user has typed this exact text — the guard for
    /// bulk deletions where a stray click must never do damage. Null for
    /// single-object deletions, where one deliberate click is the affordance.
    /// </summary>
    [Parameter] public string? RequireText { get; set; }

    /// <summary>
    /// False for low-stakes confirmations (e.g. restoring seeded sample content) — renders the
    /// non-danger variant so routine remedies don't cry wolf.
    /// </summary>
    [Parameter] public bool Destructive { get; set; } = true;

    /// <summary>True while the action call is in flight — disables both buttons and the close paths.</summary>
    [Parameter] public bool Busy { get; set; }

    /// <summary>Fires when the user confirms (confirm button, once any typed-name gate is satisfied).</summary>
    [Parameter, EditorRequired] public required EventCallback OnConfirm { get; set; }

    /// <summary>Fires when the user cancels (Cancel button, ✕, scrim click, or Esc).</summary>
    [Parameter, EditorRequired] public required EventCallback OnCancel { get; set; }

    /// <summary>
    /// Optional extra content rendered below the message — e.g. the editor's reference-count note
    /// ("Used by one-off flight WJA8101TEST."). Default null = message only.
    /// </summary>
    [Parameter] public RenderFragment? ChildContent { get; set; }

    // Per-instance ids for aria-describedby and the typed-name label, so several dialogs may coexist.
    private string messageId => $"confirm-msg-{id}";
    /// <summary>
    /// A unique id per instance keeps label "for" links and aria-describedby from colliding when
    /// dialogs are stacked.
    /// </summary>
    private string typedId => $"confirm-typed-{id}";

    /// <summary>
    /// Surrounding whitespace is trimmed, but the comparison is ordinal: case must match exactly.
    /// </summary>
    private bool TypedOk => RequireText is null
        || string.Equals(typed.Trim(), RequireText, StringComparison.Ordinal);

    private Task Cancel() => OnCancel.InvokeAsync();

    /// <summary>
    /// Checked again here as well as in the disabled attribute, so a click that bypasses the
    /// disabled button still cannot confirm early.
    /// </summary>
    private Task Confirm() => TypedOk ? OnConfirm.InvokeAsync() : Task.CompletedTask;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Dialog>(0);
        builder.AddComponentParameter(1, "Title", Title);
        // Every close path of the inner Dialog ends in OnCancel; there is no separate close event.
        builder.AddComponentParameter(2, "OnClose", EventCallback.Factory.Create(this, new Func<Task>(Cancel)));
        // The alertdialog role makes assistive tech announce destructive prompts more urgently.
        builder.AddComponentParameter(3, "Role", Destructive ? "alertdialog" : "dialog");
        builder.AddComponentParameter(4, "DescribedById", messageId);
        builder.AddComponentParameter(5, "CardClass", "delete-confirm-card");
        // While Busy the ✕, scrim and Esc close paths are turned off, so an in-flight action
        // cannot be abandoned mid-call.
        builder.AddComponentParameter(6, "Dismissible", !Busy);
        builder.AddComponentParameter(7, "ChildContent", (RenderFragment)RenderBody);
        builder.AddComponentParameter(8, "Footer", (RenderFragment)RenderFooter);
        builder.CloseComponent();
    }

    private void RenderBody(RenderTreeBuilder body)
    {
        body.OpenElement(0, "p");
        // Matches the DescribedById passed to Dialog, so the message is read out with the title.
        body.AddAttribute(1, "id", messageId);
        body.AddAttribute(2, "class", "confirm-dialog-message");
        body.AddAttribute(3, Scope);
        body.AddContent(4, Message);
        body.CloseElement();

        if (ChildContent is not null)
        {
            body.AddContent(5, ChildContent);
        }

        if (RequireText is not null)
        {
            body.OpenElement(6, "div");
            body.AddAttribute(7, "class", "confirm-dialog-typed");
            body.AddAttribute(8, Scope);

            body.OpenElement(9, "label");
            body.AddAttribute(10, "for", typedId);
            body.AddAttribute(11, Scope);
            body.AddContent(12, "Type ");
            body.OpenElement(13, "strong");
            body.AddAttribute(14, Scope);
            body.AddContent(15, RequireText);
            body.CloseElement();
            body.AddContent(16, " to confirm");
            body.CloseElement();
            body.AddContent(17, " ");

            body.OpenElement(18, "input");
            body.AddAttribute(19, "id", typedId);
            body.AddAttribute(20, "class", "input");
            body.AddAttribute(21, "type", "text");
            body.AddAttribute(22, "autocomplete", "off");
            // Manual two-way binding: value out, oninput back in; typed is never null, so Trim
            // above is always valid.
            body.AddAttribute(23, "value", BindConverter.FormatValue(typed));
            body.AddAttribute(24, "oninput",
                EventCallback.Factory.CreateBinder(this, value => typed = value ?? "", typed));
            // Tells the renderer the browser changes "value" itself, so the attribute is not
            // reapplied while the user types.
            body.SetUpdatesAttributeName("value");
            body.AddAttribute(25, Scope);
            body.CloseElement();

            body.CloseElement();
        }
    }

    private void RenderFooter(RenderTreeBuilder footer)
    {
        footer.OpenElement(0, "button");
        footer.AddAttribute(1, "type", "button");
        footer.AddAttribute(2, "class", "btn");
        // Marks Cancel as the button to focus on open, so a reflexive Enter cancels instead of
        // confirming.
        footer.AddAttribute(3, "data-autofocus");
        footer.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
        footer.AddAttribute(5, "disabled", Busy);
        footer.AddAttribute(6, Scope);
        footer.AddContent(7, CancelLabel);
        footer.CloseElement();
        footer.AddContent(8, " ");

        footer.OpenElement(9, "button");
        footer.AddAttribute(10, "type", "button");
        footer.AddAttribute(11, "class", "btn " + (Destructive ? "btn-danger btn-danger-solid" : "btn-primary"));
        footer.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Confirm));
        // Disabled while Busy or until the required text matches.
        footer.AddAttribute(13, "disabled", Busy || !TypedOk);
        footer.AddAttribute(14, Scope);
        footer.AddContent(15, ConfirmLabel);
        footer.CloseElement();
    }
}
