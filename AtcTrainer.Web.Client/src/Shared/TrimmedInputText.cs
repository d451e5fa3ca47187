using System.Diagnostics.CodeAnalysis;
using Microsoft.AspNetCore.Components.Forms;

namespace AtcTrainer.Web.Client.Shared;

/// <summary>
/// A text input that trims surrounding whitespace when its value is parsed, so
/// the model receives a clean value. A stray leading or trailing space in a
/// credential field produces a baffling failure, so those fields use this.
/// </summary>
public class TrimmedInputText : InputText
{
    /// <summary>
    /// Parsing never fails, so this input adds no conversion error of its own. Whitespace-only text
    /// becomes an empty string, not null; only a null value stays null.
    /// </summary>
    protected override bool TryParseValueFromString(string? value, [MaybeNullWhen(false)] out string result, [NotNullWhen(false)] out string? validationErrorMessage)
    {
        result = value?.Trim();
        validationErrorMessage = null;
        return true;
    }
}
