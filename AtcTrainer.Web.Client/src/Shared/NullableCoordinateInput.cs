using System.Diagnostics.CodeAnalysis;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;

namespace AtcTrainer.Web.Client.Shared;

/// <summary>
/// An optional <see cref="double"/> coordinate input that accepts either decimal degrees (`-52.308613`) or
/// DMS (`52.500 S`, `52° 30' 00" S`) and normalizes to a signed decimal degree on change via
/// <see cref="CoordinateFormat"/>. An empty value clears the field.
/// </summary>
public class NullableCoordinateInput : InputBase<double?>
{
    /// <summary>The axis (latitude or longitude) this input parses and formats.</summary>
    [Parameter, EditorRequired]
    public CoordinateAxis Axis { get; set; }

    /// <summary>
    /// Sequence numbers must stay constant per attribute so the renderer can diff; extra attributes
    /// go first so the explicit type, class and value override any caller-supplied ones.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "input");
        builder.AddMultipleAttributes(1, AdditionalAttributes);
        builder.AddAttribute(2, "type", "text");
        builder.AddAttribute(3, "class", CssClass);
        builder.AddAttribute(4, "value", CurrentValueAsString);
        // Binds on change rather than on input, so parsing and normalizing happen only once the
        // user leaves the field.
        builder.AddAttribute(5, "onchange", EventCallback.Factory.CreateBinder<string?>(this, __value => CurrentValueAsString = __value, CurrentValueAsString));
        // Lets the binder keep the rendered value in sync when the parsed, normalized value
        // differs from what was typed.
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
    }

    /// <summary>
    /// Returning false keeps the previous value and shows the message; whitespace-only input counts
    /// as empty.
    /// </summary>
    protected override bool TryParseValueFromString(string? value, [MaybeNullWhen(false)] out double? result, [NotNullWhen(false)] out string? validationErrorMessage)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            result = null; // optional field — explicit clear
            validationErrorMessage = null;
            return true;
        }

        if (CoordinateFormat.TryParse(value, Axis, out var parsed))
        {
            result = parsed;
            validationErrorMessage = null;
            return true;
        }

        result = null;
        var example = Axis == CoordinateAxis.Latitude ? "52.308613, 52.500 S, or 52° 30' 00\" S" : "4.764444, 4.764 E, or 4° 45' 52\" E";
        validationErrorMessage = $"Enter a valid coordinate (e.g. {example}).";
        return false;
    }

    /// <summary>
    /// A null value renders as an empty box, so a cleared field stays blank instead of showing
    /// zero.
    /// </summary>
    protected override string? FormatValueAsString(double? value)
        => value is { } v ? CoordinateFormat.Format(v, Axis) : "";
}
