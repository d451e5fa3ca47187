/*
 * Renders a Blazor card that collects one airport's apt.dat block, from an uploaded file or a
 * pasted textarea, together with an airport choice and a curated flag, and passes them to the
 * parent's submit callback. The hand-built render tree binds the select, textarea and checkbox to
 * private fields, and the file handler writes into the same text field, so whichever input changed
 * last is what gets submitted. SubmitAsync packs those fields into a GroundImportInput, and the
 * callback's returned string becomes the alert shown above the buttons. In re-import mode the
 * select and checkbox are not rendered, so their fields keep their initial values.
 */
using AtcTrainer.Contracts.Airports;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace AtcTrainer.Web.Client.Shared.Editor;

public class GroundImportCard : ComponentBase
{
    /// <summary>
    /// The editor reads the apt.dat block as a file rather than through a pasted text box, and
    /// rejects anything over this as too large rather than importing half of it.
    /// </summary>
    private const long AptDatMaxBytes = 4_000_000;

    /// <summary>
    /// Set once by OnInitialized, then by the select; Guid.Empty when Airports was empty at
    /// initialisation.
    /// </summary>
    private Guid airportId;
    /// <summary>
    /// Null means no alert is rendered; set by a failed file read or by the submit callback's
    /// result.
    /// </summary>
    private string? error;
    private string text = "";
    /// <summary>
    /// Starts true, so the checkbox renders checked, and a re-import, which hides the checkbox,
    /// always submits true.
    /// </summary>
    private bool makeCurated = true;

    /// <summary>
    /// When true the card is re-importing an existing layout's ports rather than importing new
    /// content: the airport is fixed by the layout, the result replaces the imported parts, the
    /// hand-drawn shapes, holds, exits and labels are kept, and the button says what it will do.
    /// It works on the <i>saved</i> layout, and says so: unsaved changes in the editor are discarded.
    /// </summary>
    [Parameter] public bool IsReimport { get; set; }

    [Parameter, EditorRequired] public IReadOnlyList<AirportDto> Airports { get; set; } = Array.Empty<AirportDto>();
    /// <summary>
    /// SubmitAsync calls this with the null-forgiving operator, so it must be supplied; a non-null
    /// result is shown as the error.
    /// </summary>
    [Parameter, EditorRequired] public Func<GroundImportInput, Task<string?>>? OnSubmit { get; set; }
    [Parameter] public EventCallback OnCancel { get; set; }

    /// <summary>
    /// Defaults to the first airport so the field matches the option the select shows first before
    /// any change; this runs once, not when Airports is replaced.
    /// </summary>
    protected override void OnInitialized() =>
        airportId = Airports.FirstOrDefault()?.Id ?? Guid.Empty;

    /// <summary>
    /// Sequence numbers are fixed literals, and each conditional block has its own, so the renderer
    /// can match elements across renders whichever branches are taken.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "card form-card");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "panel-title");
        builder.AddContent(4, IsReimport ? "Re-import from apt.dat" : "Prefill from apt.dat");
        builder.CloseElement();

        if (IsReimport)
        {
            builder.AddMarkupContent(5,
                "<p class=\"field-hint\">Replaces the pavement, taxiways, markings and stands this layout was imported with by a fresh parse of the file below. " +
                "Hold-short bars, runway exits, labels and every shape you drew in the editor are kept. It works on the " +
                "<strong>saved</strong> layout: unsaved changes in the editor are discarded.</p>");
        }

        builder.AddMarkupContent(6,
            "<p class=\"field-hint\">Upload (or paste) one airport's <code>apt.dat</code> block (from X-Plane's Global Airports, or the Scenery Gateway). Imports " +
            "pavement (with holes, surface and curves), the named taxiway centrelines (taxi network, with their widths) and hold lines, " +
            "painted boundary markings and parking stands (start-up locations). Auto-numbered paint segments are dropped except hold " +
            "positions, and hold-short bars and runway exits are still yours to place afterward. The file's copyright line is kept on the " +
            "layout, as the X-Plane data licence requires.</p>");

        // In re-import mode the airport comes from the layout, so no selector is offered.
        if (!IsReimport)
        {
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "field-row");
            builder.OpenComponent<FormField>(9);
            builder.AddComponentParameter(10, "Label", "Airport");
            builder.AddAttribute(11, "ChildContent", (RenderFragment<FormFieldContext>)AirportSelect);
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.OpenComponent<FormField>(12);
        builder.AddComponentParameter(13, "Label", "apt.dat file");
        builder.AddComponentParameter(14, "Hint",
            "Read directly, so there is no copy-and-paste size limit to hit. A large airport's block can be a few hundred KB, " +
            "and pasting that much by hand is exactly what silently truncates partway through (a clipboard limit, not this form) " +
            "and produces an incomplete import.");
        builder.AddAttribute(15, "ChildContent", (RenderFragment<FormFieldContext>)FilePicker);
        builder.CloseComponent();

        // Literal whitespace between the two fields, as it would appear between elements in
        // markup.
        builder.AddMarkupContent(16, "\n");

        builder.OpenComponent<FormField>(17);
        builder.AddComponentParameter(18, "Label", "Or paste the block here");
        builder.AddAttribute(19, "ChildContent", (RenderFragment<FormFieldContext>)PasteArea);
        builder.CloseComponent();

        if (!IsReimport)
        {
            builder.OpenComponent<FormField>(20);
            builder.AddComponentParameter(21, "Label", "Curated (ATC-Trainer team content, visible to everyone, curator-managed)");
            builder.AddComponentParameter(22, "Inline", true);
            builder.AddAttribute(23, "ChildContent", (RenderFragment<FormFieldContext>)CuratedCheckbox);
            builder.CloseComponent();
        }

        // Cleared at the start of each file selection and replaced by each submit result.
        if (error != null)
        {
            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "alert alert-error form-alert");
            builder.AddAttribute(26, "role", "alert");
            builder.AddContent(27, error);
            builder.CloseElement();
        }

        builder.OpenElement(28, "div");
        builder.AddAttribute(29, "class", "form-actions");

        builder.OpenElement(30, "button");
        builder.AddAttribute(31, "type", "button");
        builder.AddAttribute(32, "class", "btn btn-primary");
        builder.AddAttribute(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SubmitAsync));
        // Disabled while the text is empty or only whitespace, e.g. only newlines; because the
        // textarea binds on change, pasting enables it only once the textarea loses focus.
        builder.AddAttribute(34, "disabled", string.IsNullOrWhiteSpace(text));
        builder.AddContent(35, IsReimport ? "Re-import" : "Import");
        builder.CloseElement();

        // Keeps a space between the two buttons.
        builder.AddMarkupContent(36, "\n");

        builder.OpenElement(37, "button");
        builder.AddAttribute(38, "type", "button");
        builder.AddAttribute(39, "class", "btn");
        builder.AddAttribute(40, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancel));
        builder.AddContent(41, "Cancel");
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    private RenderFragment AirportSelect(FormFieldContext context) => builder =>
    {
        builder.OpenElement(0, "select");
        builder.AddAttribute(1, "class", "input");
        builder.AddMultipleAttributes(2, context.Attributes);
        // FormatValue turns the Guid into the string the options carry as their value attributes.
        builder.AddAttribute(3, "value", BindConverter.FormatValue(airportId));
        // The binder parses the chosen option's string value back into a Guid before storing it.
        builder.AddAttribute(4, "onchange", EventCallback.Factory.CreateBinder<Guid>(this, value => airportId = value, airportId));
        // Tells the renderer that this change event updates the select's value, so a re-render
        // doesn't reset what the browser already shows.
        builder.SetUpdatesAttributeName("value");
        foreach (var airport in Airports)
        {
            builder.OpenElement(5, "option");
            builder.AddAttribute(6, "value", airport.Id);
            builder.AddContent(7, airport.Icao);
            builder.AddMarkupContent(8, " — ");
            builder.AddContent(9, airport.Name);
            builder.CloseElement();
        }
        builder.CloseElement();
    };

    private RenderFragment FilePicker(FormFieldContext context) => builder =>
    {
        builder.OpenComponent<InputFile>(0);
        builder.AddComponentParameter(1, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, OnFileSelectedAsync));
        // Only a hint to the browser's file dialog; the content is not checked against these
        // extensions.
        builder.AddComponentParameter(2, "accept", ".dat,.txt");
        builder.AddMultipleAttributes(3, context.Attributes);
        builder.CloseComponent();
    };

    private RenderFragment PasteArea(FormFieldContext context) => builder =>
    {
        builder.OpenElement(0, "textarea");
        builder.AddAttribute(1, "class", "input is-code gl-aptdat");
        builder.AddAttribute(2, "rows", "8");
        builder.AddAttribute(3, "placeholder", "1 -3 1 0 EHAM Amsterdam Schiphol\n110 1 0.25 0 apron\n111 52.31 4.76\n...");
        builder.AddMultipleAttributes(4, context.Attributes);
        builder.AddAttribute(5, "value", BindConverter.FormatValue(text));
        // Bound on change rather than input, so the field updates when the textarea loses focus,
        // not per keystroke.
        builder.AddAttribute(6, "onchange", EventCallback.Factory.CreateBinder(this, value => text = value, text));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
    };

    private RenderFragment CuratedCheckbox(FormFieldContext context) => builder =>
    {
        builder.OpenElement(0, "input");
        builder.AddAttribute(1, "type", "checkbox");
        builder.AddMultipleAttributes(2, context.Attributes);
        builder.AddAttribute(3, "checked", BindConverter.FormatValue(makeCurated));
        builder.AddAttribute(4, "onchange", EventCallback.Factory.CreateBinder(this, value => makeCurated = value, makeCurated));
        builder.SetUpdatesAttributeName("checked");
        builder.CloseElement();
    };

    /// <summary>
    /// Replaces the text field wholesale with the file's content, discarding anything pasted
    /// earlier; on failure the previous text is left as it was.
    /// </summary>
    private async Task OnFileSelectedAsync(InputFileChangeEventArgs e)
    {
        error = null;
        try
        {
            // Opening with a maximum size makes the read throw IOException when the file is
            // larger, instead of reading part of it.
            using var stream = e.File.OpenReadStream(AptDatMaxBytes);
            using var reader = new StreamReader(stream);
            text = await reader.ReadToEndAsync();
        }
        catch (IOException)
        {
            // A 5,000,000-byte file reads "That file is too large (4882 KB). The limit is 3906
            // KB."
            error = $"That file is too large ({e.File.Size / 1024} KB). The limit is {AptDatMaxBytes / 1024} KB.";
        }
    }

    /// <summary>
    /// The awaited result overwrites the error, so a null return clears any earlier message; an
    /// exception from the callback is not caught here.
    /// </summary>
    private async Task SubmitAsync() =>
        error = await OnSubmit!(new GroundImportInput(airportId, text, makeCurated));

    /// <summary>
    /// What the importer needs.
    /// </summary>
    public sealed record GroundImportInput(Guid AirportId, string Text, bool MakeCurated);
}
