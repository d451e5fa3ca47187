/*
 * Wraps a page's own fields in a titled card holding a Blazor EditForm bound to Model, and adds
 * validation, optional ownership-flag fields, a save-error alert and Save/Cancel buttons.
 * BuildRenderTree draws the card and title, then hands the form body to BuildFormBody through the
 * EditForm's ChildContent. A valid submit passes through HandleValidSubmit to the parent's
 * OnValidSubmit. Cancel and Reload latest raise their callbacks directly, so the parent owns all
 * state, such as SaveError.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace AtcTrainer.Web.Client.Shared.Editor;

/// <summary>
///     The create/edit form card shared by every world editor page — a <c>EditForm</c> wrapper with a
///     title, submit/cancel buttons, save-error alert and the ownership-flag fields, so each
///     page only supplies its own fields.
/// </summary>
public class EditorFormCard : ComponentBase
{
    [Parameter] [EditorRequired] public string Noun { get; set; } = "";

    [Parameter] public bool IsEditing { get; set; }

    [Parameter] [EditorRequired] public object Model { get; set; } = null!;

    [Parameter] public EventCallback OnValidSubmit { get; set; }

    [Parameter] public EventCallback OnCancel { get; set; }

    [Parameter] public string? SaveError { get; set; }

    [Parameter] public bool ShowReloadLatest { get; set; }

    [Parameter] public EventCallback OnReloadLatest { get; set; }

    [Parameter] public bool ShowValidationSummary { get; set; } = true;

    [Parameter] public IOwnershipFlags? Flags { get; set; }

    [Parameter] public bool IsAdmin { get; set; }

    [Parameter] public bool IsCurator { get; set; }

    [Parameter] public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// Lower-cases the noun so it reads correctly mid-sentence, both in titles here and in the
    /// toolbar's New button. Invariant casing gives the same result in every user locale.
    /// </summary>
    internal static string Sentence(string noun) => noun.ToLowerInvariant();

    /// <summary>
    /// The EditContext is dropped because the parent callback takes no argument. This only runs
    /// once the EditForm has found the model valid.
    /// </summary>
    private Task HandleValidSubmit(EditContext _) => this.OnValidSubmit.InvokeAsync();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // For example, Noun "Airport" with IsEditing false gives "New airport".
        var title = (this.IsEditing ? "Edit" : "New") + " " + Sentence(this.Noun);

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "card form-card");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "panel-title");
        builder.AddContent(4, title);
        builder.CloseElement();
        builder.AddMarkupContent(5, "\n    ");

        builder.OpenComponent<EditForm>(6);
        builder.AddComponentParameter(7, "Model", this.Model);
        builder.AddComponentParameter(8, "OnValidSubmit",
            EventCallback.Factory.Create<EditContext>(this, this.HandleValidSubmit));
        // The body ignores the EditContext the form passes in and reads everything from this
        // component's parameters.
        builder.AddComponentParameter(9, "ChildContent",
            (RenderFragment<EditContext>)(_ => this.BuildFormBody));
        builder.CloseComponent();

        builder.CloseElement();
    }

    private void BuildFormBody(RenderTreeBuilder body)
    {
        // Without this validator, the data-annotation attributes on Model are never checked, and
        // OnValidSubmit would fire for invalid input.
        body.OpenComponent<DataAnnotationsValidator>(10);
        body.CloseComponent();
        body.AddMarkupContent(11, "\n\n        ");
        body.AddContent(12, this.ChildContent);

        if (this.ShowValidationSummary)
        {
            body.OpenComponent<ValidationSummary>(13);
            body.CloseComponent();
        }

        if (this.Flags != null)
        {
            body.OpenComponent<OwnershipFlagsFields>(14);
            body.AddComponentParameter(15, "Flags", this.Flags);
            body.AddComponentParameter(16, "IsAdmin", this.IsAdmin);
            body.AddComponentParameter(17, "IsCurator", this.IsCurator);
            body.CloseComponent();
        }

        // Any non-null SaveError shows the alert, even an empty one. The Reload latest button sits
        // inside the alert, so ShowReloadLatest has no effect while SaveError is null.
        if (this.SaveError != null)
        {
            body.OpenElement(18, "div");
            body.AddAttribute(19, "class", "alert alert-error form-alert");
            body.AddAttribute(20, "role", "alert");
            body.AddContent(21, this.SaveError);
            if (this.ShowReloadLatest)
            {
                body.OpenElement(22, "button");
                body.AddAttribute(23, "type", "button");
                body.AddAttribute(24, "class", "btn reload-latest");
                body.AddAttribute(25, "onclick",
                    EventCallback.Factory.Create<MouseEventArgs>(this, this.OnReloadLatest));
                body.AddContent(26, "Reload latest");
                body.CloseElement();
            }

            body.CloseElement();
        }

        body.OpenElement(27, "div");
        body.AddAttribute(28, "class", "form-actions");
        // Save is the form's only submit button, so it is what triggers EditForm validation.
        // Cancel below is type button, so clicking it never submits the form.
        body.AddMarkupContent(29,
            "<button type=\"submit\" class=\"btn btn-primary\">Save</button>\n            ");
        body.OpenElement(30, "button");
        body.AddAttribute(31, "type", "button");
        body.AddAttribute(32, "class", "btn");
        body.AddAttribute(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, this.OnCancel));
        body.AddContent(34, "Cancel");
        body.CloseElement();
        body.CloseElement();
    }
}
