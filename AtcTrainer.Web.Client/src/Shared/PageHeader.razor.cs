using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace AtcTrainer.Web.Client.Shared;

/// <summary>
/// Shared page-header row: a breadcrumb trail sits above the page
/// title so a deep location (a panel, a config step) never has to
/// squeeze the title aside. Pass <see cref="Crumbs"/> for a trail of
/// links, or take complete control of the row with
/// <see cref="BreadcrumbSlot"/>.
/// </summary>
public class PageHeader : ComponentBase
{
    /// <summary>
    /// Scope attribute matching this component's scoped stylesheet.
    /// </summary>
    private const string ScopeId = "b-rkxof4kv73";

    /// <summary>Page title; required.</summary>
    [Parameter, EditorRequired]
    public string Title { get; set; } = "";

    /// <summary>Optional single-line subtitle below the title.</summary>
    [Parameter]
    public string? Subtitle { get; set; }

    /// <summary>Tutorial anchor id placed on the title heading.</summary>
    [Parameter]
    public string? TutorialId { get; set; }

    /// <summary>
    /// The page's breadcrumb trail, rendered by the shared
    /// <see cref="Breadcrumbs"/> component. Nothing is rendered for a
    /// missing or empty trail.
    /// </summary>
    [Parameter]
    public IReadOnlyList<Crumb>? Crumbs { get; set; }

    /// <summary>
    /// Full control over the breadcrumb row, for designs the shared
    /// component does not cover. Takes precedence over
    /// <see cref="Crumbs"/> when both are given.
    /// </summary>
    [Parameter]
    public RenderFragment? BreadcrumbSlot { get; set; }

    /// <summary>
    /// Help-article slug — renders a <c>(?)</c> link beside the title
    /// pointing at the matching <c>/wiki/{slug}</c> page.
    /// </summary>
    [Parameter]
    public string? HelpSlug { get; set; }

    /// <summary>
    /// Per-page title-row actions — badges, icon buttons, small
    /// controls — rendered in the header's actions area beside the
    /// title block.
    /// </summary>
    [Parameter]
    public RenderFragment? Actions { get; set; }

    /// <summary>
    /// Body markup rendered after <see cref="Actions"/> in the same
    /// actions area.
    /// </summary>
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "page-header");
        builder.AddAttribute(2, ScopeId);

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "page-header-main");
        builder.AddAttribute(5, ScopeId);

        // A given slot wins over Crumbs; an empty Crumbs list renders no breadcrumb row at all.
        if (BreadcrumbSlot != null)
        {
            builder.AddContent(6, BreadcrumbSlot);
        }
        else if (Crumbs is { Count: > 0 })
        {
            builder.OpenComponent<Breadcrumbs>(7);
            builder.AddComponentParameter(8, "Items", Crumbs);
            builder.CloseComponent();
        }

        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "page-header-title");
        builder.AddAttribute(11, ScopeId);

        builder.OpenElement(12, "h1");
        // A null TutorialId makes Blazor drop the attribute entirely rather than render it empty.
        builder.AddAttribute(13, "data-tutorial-id", TutorialId);
        builder.AddAttribute(14, ScopeId);
        builder.AddContent(15, Title);
        builder.CloseElement();

        // A blank or whitespace slug gives no help link, so callers can pass an unset value
        // freely.
        if (!string.IsNullOrWhiteSpace(HelpSlug))
        {
            builder.OpenElement(16, "a");
            builder.AddAttribute(17, "class", "help-link");
            // The slug is appended as given, with no encoding, so it should already be a valid
            // path segment.
            builder.AddAttribute(18, "href", "/wiki/" + HelpSlug);
            // The link's visible text is just "?", so the title is repeated in the label for
            // screen readers and tooltips.
            builder.AddAttribute(19, "aria-label", "Help: " + Title);
            builder.AddAttribute(20, "title", "Help: " + Title);
            builder.AddAttribute(21, ScopeId);
            builder.AddContent(22, "?");
            builder.CloseElement();
        }

        builder.CloseElement();

        // Whitespace-only subtitles are skipped so an empty paragraph doesn't add spacing.
        if (!string.IsNullOrWhiteSpace(Subtitle))
        {
            builder.OpenElement(23, "p");
            builder.AddAttribute(24, "class", "page-subtitle");
            builder.AddAttribute(25, ScopeId);
            builder.AddContent(26, Subtitle);
            builder.CloseElement();
        }

        builder.CloseElement();

        // The actions wrapper is only rendered when there is something to put in it, avoiding an
        // empty flex area.
        if (Actions != null || ChildContent != null)
        {
            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "page-header-actions");
            builder.AddAttribute(29, ScopeId);
            builder.AddContent(30, Actions);
            builder.AddContent(31, ChildContent);
            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
