/*
 * Renders a labelled form-field wrapper around a control supplied by the caller, with an optional
 * unit suffix, hint text and error output. It hands that control a FormFieldContext holding the
 * field id, the ids of the elements that describe it, and the error and required flags.
 * OnParametersSet rebuilds the context each time parameters arrive, and BuildRenderTree reads it
 * afterwards, so the hint and error ids the child is given match the elements rendered below it.
 * Inline mode puts the control before the label and leaves out the unit and the hidden
 * "(required)" text.
 */
using Microsoft.AspNetCore.Components;

namespace AtcTrainer.Web.Client.Shared;

public class FormField : ComponentBase {
    [Parameter, EditorRequired]
    public required string Label { get; set; }

    [Parameter]
    public RenderFragment<FormFieldContext>? ChildContent { get; set; }

    [Parameter]
    public string? Hint { get; set; }

    [Parameter]
    public string? Error { get; set; }

    [Parameter]
    public RenderFragment? Validation { get; set; }

    [Parameter]
    public bool Required { get; set; }

    [Parameter]
    public string? Unit { get; set; }

    [Parameter]
    public bool Inline { get; set; }

    [Parameter]
    public string? Id { get; set; }

    [Parameter]
    public string? Class { get; set; }

    /// <summary>
    /// Shared by every instance; Interlocked.Increment keeps ids unique even if instances are
    /// constructed on different threads.
    /// </summary>
    private static int nextId;

    /// <summary>
    /// Fixed once per instance at construction, e.g. the third FormField created gets "ff-3", so
    /// the label's for attribute and the control id stay matched across re-renders.
    /// </summary>
    private readonly string generatedId = $"ff-{Interlocked.Increment(ref nextId)}";
    /// <summary>
    /// An explicit Id overrides the counter, and the hint and error ids follow it, e.g. Id "alt"
    /// gives "alt-hint" and "alt-error".
    /// </summary>
    private string FieldId => Id ?? this.generatedId;
    private string HintId => $"{this.FieldId}-hint";
    private string ErrorId => $"{this.FieldId}-error";
    /// <summary>
    /// Null, empty or whitespace-only Error text counts as no error.
    /// </summary>
    private bool HasError => !string.IsNullOrWhiteSpace(Error);

    /// <summary>
    /// Set in OnParametersSet, which Blazor runs before the first render, so ChildContent is never
    /// invoked with the null placeholder.
    /// </summary>
    private FormFieldContext ctx = null!;

    protected override void OnParametersSet() {
        var described = new List<string>();

        if (Hint is not null) {
            described.Add(this.HintId);
        }
        // The error id is listed for either a plain Error or a Validation fragment, because both
        // branches below render an element carrying that id.
        if (this.HasError || Validation is not null) {
            described.Add(this.ErrorId);
        }

        // Ids are joined with a space, e.g. "alt-hint alt-error"; when neither a hint nor an error
        // exists the value is null rather than an empty string.
        this.ctx = new FormFieldContext(
            this.FieldId,
            described.Count == 0 ? null : string.Join(' ', described),
            this.HasError,
            Required);
    }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder) {
        __builder.OpenElement(0, "div");
        // Conditions that are false leave extra spaces in the class list, which browsers ignore.
        __builder.AddAttribute(1, "class", $"form-field {(Inline ? "form-field-inline" : "")} {(this.HasError ? "form-field-invalid" : "")} {Class}");

        if (Inline) {
            __builder.OpenElement(2, "div");
            __builder.AddAttribute(3, "class", "form-field-control");
            __builder.AddContent(4, ChildContent?.Invoke(this.ctx));
            __builder.CloseElement();
            __builder.AddMarkupContent(5, "\n        ");
            __builder.OpenElement(6, "label");
            __builder.AddAttribute(7, "class", "form-field-label");
            __builder.AddAttribute(8, "for", this.FieldId);
            __builder.AddContent(9, Label);
            if (Required) {
                __builder.AddMarkupContent(10, "<span class=\"form-field-required\" aria-hidden=\"true\"> *</span>");
            }
            __builder.CloseElement();
        } else {
            __builder.OpenElement(11, "label");
            __builder.AddAttribute(12, "class", "form-field-label");
            __builder.AddAttribute(13, "for", this.FieldId);
            __builder.AddContent(14, Label);
            if (Required) {
                __builder.AddMarkupContent(15, "<span class=\"form-field-required\" aria-hidden=\"true\"> *</span>");
                __builder.AddMarkupContent(16, "<span class=\"visually-hidden\"> (required)</span>");
            }
            __builder.CloseElement();
            __builder.AddMarkupContent(17, "\n        ");
            __builder.OpenElement(18, "div");
            __builder.AddAttribute(19, "class", "form-field-control");
            __builder.AddContent(20, ChildContent?.Invoke(this.ctx));
            if (Unit is not null) {
                __builder.OpenElement(21, "span");
                __builder.AddAttribute(22, "class", "form-field-unit");
                __builder.AddContent(23, Unit);
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }

        if (Hint is not null) {
            __builder.OpenElement(24, "p");
            __builder.AddAttribute(25, "class", "field-hint form-field-hint");
            __builder.AddAttribute(26, "id", this.HintId);
            __builder.AddContent(27, Hint);
            __builder.CloseElement();
        }

        // When both are present, Error text wins and the Validation fragment is not rendered.
        if (this.HasError) {
            __builder.OpenElement(28, "p");
            __builder.AddAttribute(29, "class", "form-field-error");
            __builder.AddAttribute(30, "id", this.ErrorId);
            __builder.AddContent(31, Error);
            __builder.CloseElement();
        } else if (Validation is not null) {
            __builder.OpenElement(32, "div");
            __builder.AddAttribute(33, "class", "form-field-error");
            __builder.AddAttribute(34, "id", this.ErrorId);
            __builder.AddContent(35, Validation);
            __builder.CloseElement();
        }

        __builder.CloseElement();
    }
}
