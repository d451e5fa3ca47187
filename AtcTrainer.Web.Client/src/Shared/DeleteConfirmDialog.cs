using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace AtcTrainer.Web.Client.Shared;

/// <summary>
/// The standard destructive-delete confirmation: a <see cref="ConfirmDialog"/>
/// titled and labelled for deleting the named object.
///
/// Give <see cref="Message"/> the consequence ("This cannot be undone.") or the
/// concrete impact of the action. <see cref="RequireText"/> is passed on to the
/// confirm dialog as the word the user must type.
/// </summary>
public class DeleteConfirmDialog : ComponentBase
{
    /// <summary>Names the object, so the button reads "Delete <c>name</c>".</summary>
    [Parameter] public string? ObjectName { get; set; }
    /// <summary>The consequence, or the concrete impact of the action.</summary>
    [Parameter, EditorRequired] public required string Message { get; set; }
    [Parameter, EditorRequired] public required EventCallback OnConfirm { get; set; }
    [Parameter, EditorRequired] public required EventCallback OnCancel { get; set; }
    /// <summary>Confirmation word the user must type.</summary>
    [Parameter] public string? RequireText { get; set; }
    [Parameter] public bool Busy { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<ConfirmDialog>(0);
        // A null ObjectName uses a generic title; an empty string is not null and would give
        // "Delete ?".
        __builder.AddComponentParameter(1, "Title", ObjectName is null ? "Delete this item?" : $"Delete {ObjectName}?");
        __builder.AddComponentParameter(2, "Message", Message);
        __builder.AddComponentParameter(3, "ConfirmLabel", ObjectName is null ? "Delete" : $"Delete {ObjectName}");
        // Null leaves typed confirmation off; a value makes the user type it before confirming.
        __builder.AddComponentParameter(4, "RequireText", RequireText);
        __builder.AddComponentParameter(5, "Busy", Busy);
        // The callbacks are re-wrapped with this component as receiver, so confirming or
        // cancelling re-renders the delete dialog as well as its owner.
        __builder.AddComponentParameter(6, "OnConfirm", EventCallback.Factory.Create(this, OnConfirm));
        __builder.AddComponentParameter(7, "OnCancel", EventCallback.Factory.Create(this, OnCancel));
        __builder.CloseComponent();
    }
}
