using Microsoft.AspNetCore.Components;

namespace AtcTrainer.Web.Client.Shared.Editor;

/// <summary>
/// A repeating aliases sub-editor used by the `atc edit …` forms. Each alias is edited as its own minimal object
/// (<see cref="AliasFormModel"/>) rather than a raw string, so the form binds a real element - which is what lets
/// invalid input show per-alias - and yields a clean string list on save. <see cref="ToValues"/> converts back.
/// </summary>
public partial class AliasListEditor
{
    /// <summary>
    /// Shared across every editor instance and only ever incremented through Interlocked, so each
    /// instance gets a distinct number for its label id.
    /// </summary>
    private static int nextId;

    // Distinct per-instance label id, so several editors on one page never share a DOM id.
    private readonly string labelId = $"alias-editor-{Interlocked.Increment(ref nextId)}";

    [Parameter]
    public string Label { get; set; } = "Additional recognized aliases";

    /// <summary>
    /// Edited in place: the row buttons add and remove entries in this very list, so the caller
    /// sees the changes without a callback.
    /// </summary>
    [Parameter]
    [EditorRequired]
    public List<AliasFormModel> Aliases { get; set; } = [];

    /// <summary>
    /// Rendered as a paragraph under the label only when not null; an empty string still renders an
    /// empty paragraph.
    /// </summary>
    [Parameter]
    public string? Hint { get; set; }

    /// <summary>
    /// Shown in every alias row's input.
    /// </summary>
    [Parameter]
    public string? Placeholder { get; set; }

    /// <summary>Canonical string values from the alias forms, trimmed and without blanks (for the API request).</summary>
    public static List<string> ToValues(IEnumerable<AliasFormModel> aliases) =>
        aliases.Select(a => a.Value.Trim()).Where(v => v.Length > 0).ToList();

    /// <summary>Form objects for existing alias strings (used when loading a record for editing).</summary>
    public static List<AliasFormModel> FromValues(IEnumerable<string> values) => values.Select(v => new AliasFormModel { Value = v }).ToList();
}
