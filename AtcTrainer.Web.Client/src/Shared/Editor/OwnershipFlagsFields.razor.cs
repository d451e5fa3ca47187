using System;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;

namespace AtcTrainer.Web.Client.Shared.Editor;

/// <summary>
/// Renders the two ownership-flag toggles (Built-in / Curated) used in the editor.
/// Flipping one explicitly turns the other off. Each toggle is shown only to the role
/// that may set it.
/// </summary>
public class OwnershipFlagsFields : ComponentBase
{
    /// <summary>
    /// The flags record whose Built-in and Curated properties back the toggles. The
    /// component writes back through the bound setter.
    /// </summary>
    [Parameter, EditorRequired] public required IOwnershipFlags Flags { get; set; }

    /// <summary>
    /// Hides the Built-in toggle when false — non-admins can't influence the bucket so
    /// the control would be dead weight.
    /// </summary>
    [Parameter] public bool IsAdmin { get; set; }

    /// <summary>Hides the Curated toggle when false — non-curators can't influence it.</summary>
    [Parameter] public bool IsCurator { get; set; }

    /// <summary>
    /// Sequence numbers are fixed literals, so each toggle keeps the same numbers whether or not
    /// the other is rendered, and the diff can match them across renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (IsAdmin)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "field checkbox-field");
            builder.OpenElement(2, "label");
            builder.OpenComponent<InputCheckbox>(3);
            builder.AddComponentParameter(4, "class", "toggle-switch");
            builder.AddComponentParameter(5, nameof(InputCheckbox.Value), Flags.MakeBuiltIn);
            // Creating the callback with this as receiver re-renders this component after the
            // handler runs, so the other toggle shows the value it just cleared.
            builder.AddComponentParameter(6, nameof(InputCheckbox.ValueChanged),
                EventCallback.Factory.Create<bool>(this, value =>
                {
                    // The flag is written before the handler runs because the handler reads the
                    // new value.
                    Flags.MakeBuiltIn = value;
                    OnMakeBuiltInChanged();
                }));
            // InputCheckbox requires ValueExpression and throws without it; it identifies the
            // field for EditContext validation.
            builder.AddComponentParameter(7, nameof(InputCheckbox.ValueExpression),
                (Expression<Func<bool>>)(() => Flags.MakeBuiltIn));
            builder.CloseComponent();
            builder.AddContent(8, " Built-in (visible to everyone, admin-managed)");
            builder.CloseElement();
            builder.CloseElement();
        }

        // Both blocks can render for a user who is admin and curator; the exclusivity handlers
        // keep at most one flag true.
        if (IsCurator)
        {
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "field checkbox-field");
            builder.OpenElement(11, "label");
            builder.OpenComponent<InputCheckbox>(12);
            builder.AddComponentParameter(13, "class", "toggle-switch");
            builder.AddComponentParameter(14, nameof(InputCheckbox.Value), Flags.MakeCurated);
            builder.AddComponentParameter(15, nameof(InputCheckbox.ValueChanged),
                EventCallback.Factory.Create<bool>(this, value =>
                {
                    Flags.MakeCurated = value;
                    OnMakeCuratedChanged();
                }));
            builder.AddComponentParameter(16, nameof(InputCheckbox.ValueExpression),
                (Expression<Func<bool>>)(() => Flags.MakeCurated));
            builder.CloseComponent();
            builder.AddMarkupContent(17, " Curated (ATC-Trainer team content — visible to everyone, curator-managed)");
            builder.CloseElement();
            builder.CloseElement();
        }
    }

    private void OnMakeBuiltInChanged()
    {
        // Mutually exclusive — turning Built-in on clears any stale Curated=true the
        // curator may have set earlier in the session.
        if (Flags.MakeBuiltIn) Flags.MakeCurated = false;
    }

    /// <summary>
    /// Turning Curated off leaves Built-in alone, so both flags may end up false.
    /// </summary>
    private void OnMakeCuratedChanged()
    {
        if (Flags.MakeCurated) Flags.MakeBuiltIn = false;
    }
}
