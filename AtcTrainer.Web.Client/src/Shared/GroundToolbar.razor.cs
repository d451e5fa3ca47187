/*
 * Draws the ground-layout toolbar as one button per entry of a static tool table, followed by
 * action buttons whose presence depends only on ActiveKind and CanUndo. Clicking a tool passes its
 * kind string to OnSelectKind; a button is highlighted only once the host sends a matching value
 * back through ActiveKind. The finish, done and undo buttons hand their EventCallbacks straight to
 * the click handler. Any ChildContent is placed inside the toolbar container after every button.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace AtcTrainer.Web.Client.Shared;

/// Icon toolbar for the ground-layout editors.
/// Offers the drawing tools (apron, taxiway, hold-short, runway exits, stands) plus
/// finish, done and undo actions; the "finish shape" control only appears while an apron
/// or taxiway is being drawn. Purely toolbar UI: it does not own the editor state (the
/// active kind, whether there is anything to undo) nor the actual commands, so the host
/// supplies those.
public class GroundToolbar : ComponentBase {
    /// <summary>
    /// Kind is both the value sent to OnSelectKind and the value compared with ActiveKind; Icon is
    /// raw SVG child markup placed inside the button's svg element.
    /// </summary>
    private sealed record Tool(string Kind, string Title, string Icon);

    /// <summary>
    /// Table order is the on-screen button order, and the "pavement" and "taxiway" kinds here are
    /// the same strings the finish-button check below tests for.
    /// </summary>
    private static readonly Tool[] Tools = new[] {
        new Tool(
            "pavement",
            "Apron (filled area)",
            @"<polygon points=""3,14 5.5,5 15,4 17,12.5 9.5,16.5"" fill=""currentColor"" fill-opacity=""0.22"" />"),
        new Tool(
            "taxiway",
            "Taxiway (centreline)",
            @"<path d=""M3 16 H8 a2 2 0 0 0 2 -2 V8 a2 2 0 0 1 2 -2 H17"" /><circle cx=""3"" cy=""16"" r=""1.4"" fill=""currentColor"" stroke=""none"" /><circle cx=""17"" cy=""6"" r=""1.4"" fill=""currentColor"" stroke=""none"" />"),
        new Tool(
            "holdshort",
            "Hold-short bar",
            @"<line x1=""7"" y1=""3"" x2=""7"" y2=""17"" /><line x1=""13"" y1=""3"" x2=""13"" y2=""17"" /><line x1=""4"" y1=""10"" x2=""16"" y2=""10"" stroke-width=""3"" />"),
        new Tool(
            "runwayexit",
            "Runway exit (point)",
            @"<line x1=""4"" y1=""3"" x2=""4"" y2=""17"" stroke-width=""2.4"" /><circle cx=""9"" cy=""11"" r=""2.2"" fill=""currentColor"" stroke=""none"" /><polyline points=""12,11 16.5,11"" /><polyline points=""14,8.5 16.5,11 14,13.5"" />"),
        new Tool(
            "runwayexitline",
            "Runway exit (line)",
            @"<line x1=""4"" y1=""3"" x2=""4"" y2=""17"" stroke-width=""2.4"" /><line x1=""4"" y1=""14"" x2=""15.5"" y2=""5.5"" /><polyline points=""11.5,4.8 15.5,5.5 14.2,9.4"" />"),
        new Tool(
            "stand",
            "Parking stand",
            @"<rect x=""4"" y=""7"" width=""12"" height=""10"" rx=""2.5"" /><path d=""M8.5 14.5 V9.5 H10.6 a1.6 1.6 0 0 1 0 3.2 H8.5"" /><line x1=""10"" y1=""2.5"" x2=""10"" y2=""5"" />"),
    };

    /// <summary>
    /// Null means no tool is selected: no button is highlighted and neither the finish nor the done
    /// button is shown.
    /// </summary>
    [Parameter]
    public string? ActiveKind { get; set; }

    [Parameter]
    public bool CanUndo { get; set; }

    /// <summary>
    /// Receives the Kind string of the clicked tool button.
    /// </summary>
    [Parameter]
    public EventCallback<string> OnSelectKind { get; set; }

    [Parameter]
    public EventCallback OnFinish { get; set; }

    [Parameter]
    public EventCallback OnDone { get; set; }

    [Parameter]
    public EventCallback OnUndo { get; set; }

    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder) {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "gl-toolbar");
        __builder.AddAttribute(2, "role", "toolbar");
        __builder.AddAttribute(3, "aria-label", "Ground layout tools");

        // The buttons carry no @key, so Blazor's diff matches them by position; since the table is
        // static that order never changes between renders.
        foreach (var tool in Tools) {
            __builder.OpenElement(4, "button");
            __builder.AddAttribute(5, "type", "button");
            // The active state is expressed twice, as the "active" class for styling and as
            // aria-pressed for assistive technology; a kind that is not in the table highlights
            // nothing.
            __builder.AddAttribute(6, "class", $"toolbar-btn icon-btn {(ActiveKind == tool.Kind ? "active" : "")}");
            __builder.AddAttribute(7, "title", tool.Title);
            __builder.AddAttribute(8, "aria-label", tool.Title);
            __builder.AddAttribute(9, "aria-pressed", ActiveKind == tool.Kind);
            // The lambda captures the foreach variable, which C# makes fresh on each iteration, so
            // each button sends its own kind rather than the last one.
            __builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnSelectKind.InvokeAsync(tool.Kind)));
            __builder.OpenElement(11, "svg");
            __builder.AddAttribute(12, "viewBox", "0 0 20 20");
            __builder.AddAttribute(13, "width", "16");
            __builder.AddAttribute(14, "height", "16");
            __builder.AddAttribute(15, "fill", "none");
            __builder.AddAttribute(16, "stroke", "currentColor");
            __builder.AddAttribute(17, "stroke-width", "1.6");
            __builder.AddAttribute(18, "stroke-linecap", "round");
            __builder.AddAttribute(19, "stroke-linejoin", "round");
            // AddMarkupContent inserts the string as markup, not escaped text, so Icon must be
            // valid SVG child elements.
            __builder.AddMarkupContent(20, tool.Icon);
            __builder.CloseElement();
            __builder.CloseElement();
        }

        // The divider appears only when at least one action button follows: done needs ActiveKind,
        // undo needs CanUndo, and finish implies a non-null ActiveKind.
        if (ActiveKind is not null || CanUndo) {
            __builder.AddMarkupContent(21, @"<span class=""toolbar-divider""></span>");
        }

        // Kinds are plain strings, so a new table entry that also needs a finish step gets this
        // button only if it is added to this pattern.
        if (ActiveKind is "pavement" or "taxiway") {
            __builder.OpenElement(22, "button");
            __builder.AddAttribute(23, "type", "button");
            __builder.AddAttribute(24, "class", "toolbar-btn icon-btn");
            __builder.AddAttribute(25, "title", "Finish shape (or double-click / Enter)");
            __builder.AddAttribute(26, "aria-label", "Finish shape");
            // The EventCallback is passed as is, so no MouseEventArgs reach the host and OnFinish
            // takes no argument; the same holds for done and undo.
            __builder.AddAttribute(27, "onclick", OnFinish);
            __builder.AddMarkupContent(28, "<svg viewBox=\"0 0 20 20\" width=\"16\" height=\"16\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.6\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><polyline points=\"4,10.5 8.5,15 16,5.5\"></polyline></svg>");
            __builder.CloseElement();
        }

        if (ActiveKind is not null) {
            __builder.OpenElement(29, "button");
            __builder.AddAttribute(30, "type", "button");
            __builder.AddAttribute(31, "class", "toolbar-btn icon-btn");
            __builder.AddAttribute(32, "title", "Done drawing");
            __builder.AddAttribute(33, "aria-label", "Done drawing");
            __builder.AddAttribute(34, "onclick", OnDone);
            __builder.AddMarkupContent(35, "<svg viewBox=\"0 0 20 20\" width=\"16\" height=\"16\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.6\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><rect x=\"5\" y=\"5\" width=\"10\" height=\"10\" rx=\"1.5\"></rect></svg>");
            __builder.CloseElement();
        }

        // CanUndo does not depend on ActiveKind, so undo can be shown while no tool is selected.
        if (CanUndo) {
            __builder.OpenElement(36, "button");
            __builder.AddAttribute(37, "type", "button");
            __builder.AddAttribute(38, "class", "toolbar-btn icon-btn");
            __builder.AddAttribute(39, "title", "Undo last point or shape (Backspace)");
            __builder.AddAttribute(40, "aria-label", "Undo");
            __builder.AddAttribute(41, "onclick", OnUndo);
            __builder.AddMarkupContent(42, "<svg viewBox=\"0 0 20 20\" width=\"16\" height=\"16\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.6\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><polyline points=\"7,4 3.5,7.5 7,11\"></polyline>\n                <path d=\"M3.5 7.5 H11 a4.5 4.5 0 0 1 0 9 H7\"></path></svg>");
            __builder.CloseElement();
        }

        // A null ChildContent renders nothing, leaving the toolbar with its buttons only.
        __builder.AddContent(43, ChildContent);

        __builder.CloseElement();
    }
}
