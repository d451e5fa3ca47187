using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace AtcTrainer.Web.Client.Shared;

/// <summary>One breadcrumb: a label, and an href when it's a clickable step (null reads as current).</summary>
public sealed record Crumb(string Label, string? Href = null);

/// <summary>
/// Thin breadcrumb trail — a consistent wayfinding cue for any page living under another
/// page in the world hierarchy (sector → airport, airport → its child pages). The last
/// crumb is always rendered as the current page.
/// </summary>
public class Breadcrumbs : ComponentBase
{
    /// <summary>
    /// Scoped-CSS attribute; must match the generated stylesheet.
    /// </summary>
    private const string Scope = "b-hy22jwielk";

    [Parameter, EditorRequired]
    public IReadOnlyList<Crumb> Items { get; set; } = Array.Empty<Crumb>();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // An empty list renders no nav element at all.
        if (Items.Count == 0)
            return;

        builder.OpenElement(0, "nav");
        builder.AddAttribute(1, "class", "breadcrumbs");
        builder.AddAttribute(2, "aria-label", "Breadcrumb");
        builder.AddAttribute(3, Scope);
        builder.OpenElement(4, "ol");
        builder.AddAttribute(5, "class", "breadcrumbs-list");
        builder.AddAttribute(6, Scope);

        for (var i = 0; i < Items.Count; i++)
        {
            var crumb = Items[i];
            // The last crumb is current whatever its Href, so it is never a link to the page
            // already open.
            var isCurrent = i == Items.Count - 1;

            builder.OpenElement(7, "li");
            builder.AddAttribute(8, "class", "breadcrumbs-item");
            builder.AddAttribute(9, Scope);
            if (crumb.Href is not null && !isCurrent)
            {
                builder.OpenElement(10, "a");
                builder.AddAttribute(11, "href", crumb.Href);
                builder.AddAttribute(12, Scope);
                builder.AddContent(13, crumb.Label);
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(14, "span");
                // Null drops the attribute, so only the last crumb is marked as the current page;
                // earlier crumbs without an Href are plain text.
                builder.AddAttribute(15, "aria-current", isCurrent ? "page" : null);
                builder.AddAttribute(16, Scope);
                builder.AddContent(17, crumb.Label);
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
    }
}
