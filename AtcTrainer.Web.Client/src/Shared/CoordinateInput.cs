using AtcTrainer.Web.Client.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using System.Diagnostics.CodeAnalysis;

namespace AtcTrainer.Web.Client.Shared;

// A text input for a single coordinate axis (latitude or longitude): the model
// keeps decimal degrees, but the input shows the value with a hemisphere
// (45.510 N). Anything CoordinateFormat.TryParse accepts also parses. Drop it
// inside an InputWrapper, like the other inputs:
//
//   <InputWrapper Label="Position" For="() => Model.Value.Position.Latitude">
//     <CoordinateInput @bind-Value="Model.Value.Position.Latitude" Axis="CoordinateAxis.Latitude" />
//   </InputWrapper>
public class CoordinateInput : InputBase<double>
{
    [Parameter, EditorRequired]
    public CoordinateAxis Axis { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "input");
        // Splatted first so the type, class and value set below win over any caller attribute of
        // the same name.
        builder.AddMultipleAttributes(1, AdditionalAttributes);
        builder.AddAttribute(2, "type", "text");
        builder.AddAttribute(3, "class", CssClass);
        // Bound to onchange, not oninput, so parsing and validation run only when the field loses
        // focus or Enter is pressed.
        builder.AddAttribute(4, "value", CurrentValueAsString);
        builder.AddAttribute(5, "onchange", EventCallback.Factory.CreateBinder<string?>(
            this, __value => CurrentValueAsString = __value, CurrentValueAsString));
        // Lets the renderer keep the DOM value in step after the binder rewrites it, so an
        // accepted entry is redrawn in canonical form (45.510 N).
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
    }

    protected override bool TryParseValueFromString(
        string? value,
        [MaybeNullWhen(false)] out double result,
        [NotNullWhen(false)] out string? validationErrorMessage)
    {
        if (CoordinateFormat.TryParse(value, Axis, out result))
        {
            validationErrorMessage = null;
            return true;
        }

        // Reset because a failed parse still leaves the out value defined; the bound model keeps
        // its previous value.
        result = 0;
        // Examples follow the axis so the hint never suggests a hemisphere letter the field would
        // reject.
        string example = Axis == CoordinateAxis.Latitude
            ? "52.308613, 52.500 S, or 52° 30' 00\" S"
            : "4.764444, 4.764 E, or 4° 45' 52\" E";
        validationErrorMessage = $"Enter a valid coordinate (e.g. {example}).";
        return false;
    }

    protected override string FormatValueAsString(double value) =>
        CoordinateFormat.Format(value, Axis);
}
