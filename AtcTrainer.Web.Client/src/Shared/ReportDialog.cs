/*
 * Renders a report inside the shared Dialog. The title, body and close callback pass straight
 * through, and the footer is built here from an optional download link and a Close button.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace AtcTrainer.Web.Client.Shared;

/// <summary>
/// A report shown in a <see cref="Dialog"/>, with a link that downloads it (<see cref="DownloadUrl"/>)
/// and a Close button.
/// </summary>
public class ReportDialog : ComponentBase
{
    [Parameter, EditorRequired] public required string Title { get; set; }
    [Parameter] public string? DownloadUrl { get; set; }
    [Parameter, EditorRequired] public required EventCallback OnClose { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // The sequence numbers are fixed constants, as the render-tree diff expects, so keep them
        // unique and stable when adding elements.
        __builder.OpenComponent<Dialog>(0);
        __builder.AddComponentParameter(1, "Title", Title);
        // The dialog's own close and the footer button both invoke the same OnClose, so the parent
        // alone decides what closing does.
        __builder.AddComponentParameter(2, "OnClose", EventCallback.Factory.Create(this, OnClose));
        __builder.AddComponentParameter(3, "ChildContent", ChildContent);
        __builder.AddComponentParameter(4, "Footer", (RenderFragment)(footer =>
        {
            // Without a DownloadUrl the footer holds only Close. The anchor's download attribute
            // asks the browser to save the file rather than navigate to it.
            if (DownloadUrl is not null)
            {
                footer.OpenElement(5, "a");
                footer.AddAttribute(6, "class", "btn btn-secondary");
                footer.AddAttribute(7, "href", DownloadUrl);
                footer.AddAttribute(8, "download", true);
                footer.AddContent(9, "Download PDF");
                footer.CloseElement();
            }
            footer.OpenElement(10, "button");
            footer.AddAttribute(11, "type", "button");
            footer.AddAttribute(12, "class", "btn btn-primary");
            footer.AddAttribute(13, "onclick", EventCallback.Factory.Create(this, OnClose));
            footer.AddContent(14, "Close");
            footer.CloseElement();
        }));
        __builder.CloseComponent();
    }
}
