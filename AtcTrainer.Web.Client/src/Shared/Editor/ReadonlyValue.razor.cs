using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace AtcTrainer.Web.Client.Shared.Editor;

/// <summary>
///     A static, read-only value display styled to sit alongside <c>form-control</c>
///     inputs within an input group — for values a form needs to show but must not let
///     the user edit.
/// </summary>
public class ReadonlyValue : ComponentBase
{
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// Any attribute the caller sets that isn't a declared parameter lands here and is copied onto
    /// the output element.
    /// </summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "output");
        builder.AddAttribute(1, "class", "field-readonly-value");
        // Applied after the class, so a caller-supplied class replaces field-readonly-value rather
        // than merging with it.
        builder.AddMultipleAttributes(2, AdditionalAttributes);
        // Scope attribute added last so callers can't remove it and scoped styles always apply.
        builder.AddAttribute(3, "b-3x9lv9bxwx");
        builder.AddContent(4, ChildContent);
        builder.CloseElement();
    }
}
