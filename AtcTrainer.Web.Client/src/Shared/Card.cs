using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace AtcTrainer.Web.Client.Shared;

/// <summary>
/// The standard framed panel for a page or section: a <c>.card</c> with an
/// optional header (title, link and actions) and body. <see cref="Accent"/>
/// marks the accent-outlined high-emphasis variant.
/// </summary>
public class Card : ComponentBase
{
    [Parameter] public string? Title { get; set; }
    /// <summary>Renders a "view all" style link at the right of the header.</summary>
    [Parameter] public string? LinkHref { get; set; }
    [Parameter] public string? LinkText { get; set; }
    /// <summary>Accent-outlined high-emphasis card.</summary>
    [Parameter] public bool Accent { get; set; }
    [Parameter] public string? Class { get; set; }
    [Parameter] public string? TutorialId { get; set; }
    /// <summary>Buttons or links rendered at the right of the header.</summary>
    [Parameter] public RenderFragment? Actions { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        // An empty Class or a false Accent still leaves extra spaces in the attribute, which the
        // browser ignores.
        __builder.AddAttribute(1, "class", "card " + (Accent ? "card-accent" : "") + " " + Class);
        __builder.AddAttribute(2, "data-tutorial-id", TutorialId);
        // The header is shown when any of title, link or actions is present; a whitespace-only
        // title with nothing else drops the header.
        if (!string.IsNullOrWhiteSpace(Title) || !string.IsNullOrWhiteSpace(LinkHref) || Actions is not null)
        {
            __builder.OpenElement(3, "div");
            __builder.AddAttribute(4, "class", "card-header");
            __builder.OpenElement(5, "div");
            __builder.AddAttribute(6, "class", "panel-title");
            // The title element is rendered even when Title is empty, so a link or actions keep
            // their place at the right.
            __builder.AddContent(7, Title);
            __builder.CloseElement();
            if (!string.IsNullOrWhiteSpace(LinkHref))
            {
                __builder.OpenElement(8, "a");
                __builder.AddAttribute(9, "class", "card-link");
                __builder.AddAttribute(10, "href", LinkHref);
                // A null LinkText leaves the link with an href but no visible text.
                __builder.AddContent(11, LinkText);
                __builder.CloseElement();
            }
            __builder.AddContent(12, Actions);
            __builder.CloseElement();
        }
        __builder.AddContent(13, ChildContent);
        __builder.CloseElement();
    }
}
