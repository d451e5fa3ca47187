using AtcTrainer.Contracts.Enums;
using AtcTrainer.Contracts.Feedback;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace AtcTrainer.Web.Client.Shared;

/// <summary>
/// Renders a single Roadmap entry — a planned Feature, an Open
/// Issue/Bug, or an Implemented/Fixed one (selected by
/// <see cref="Item"/>'s <see cref="RoadmapItemDto.Kind"/> and
/// <see cref="RoadmapItemDto.Status"/>). All badge labels are fixed
/// English; only the title and description come from the row.
/// </summary>
public class RoadmapItemCard : ComponentBase
{
    /// <summary>
    /// Scope attribute matching this component's scoped stylesheet.
    /// </summary>
    private const string ScopeId = "b-5j9c1742ir";

    /// <summary>The roadmap row to render; required.</summary>
    [Parameter, EditorRequired]
    public required RoadmapItemDto Item { get; set; }

    /// <summary>
    /// When true, surfaces an admin-only <c>Published</c>/<c>Hidden</c>
    /// badge alongside the status badge.
    /// </summary>
    [Parameter]
    public bool ShowPublishedBadge { get; set; }

    /// <summary>
    /// Only Implemented counts as done; every other status renders as open.
    /// </summary>
    private bool IsImplemented => Item.Status == RoadmapStatus.Implemented;

    /// <summary>
    /// Any kind other than Feature is styled as a bug, including kinds added later.
    /// </summary>
    private string StatusClass => IsImplemented
        ? "roadmap-item-implemented"
        : Item.Kind switch
        {
            FeedbackKind.Feature => "roadmap-item-open-feature",
            _ => "roadmap-item-open-bug",
        };

    private string StatusBadgeClass => IsImplemented
        ? "success"
        : Item.Kind switch
        {
            FeedbackKind.Feature => "purple",
            _ => "warning",
        };

    /// <summary>
    /// Done features read "Implemented"; every other done kind reads "Fixed".
    /// </summary>
    private string StatusLabel => IsImplemented
        ? Item.Kind switch
        {
            FeedbackKind.Feature => "Implemented",
            _ => "Fixed",
        }
        : "Open";

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "roadmap-item " + StatusClass);
        builder.AddAttribute(2, ScopeId);

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "roadmap-item-title");
        builder.AddAttribute(5, ScopeId);
        builder.AddContent(6, Item.Title);
        builder.AddMarkupContent(7, " ");

        builder.OpenElement(8, "span");
        builder.AddAttribute(9, "class", "badge-" + StatusBadgeClass);
        builder.AddAttribute(10, ScopeId);
        builder.AddContent(11, StatusLabel);
        builder.CloseElement();

        if (ShowPublishedBadge)
        {
            builder.OpenElement(12, "span");
            builder.AddAttribute(13, "class", "badge-" + (Item.IsPublished ? "success" : "warning"));
            builder.AddAttribute(14, ScopeId);
            builder.AddContent(15, Item.IsPublished ? "Published" : "Hidden");
            builder.CloseElement();
        }

        builder.CloseElement();

        // Whitespace-only descriptions are skipped so no empty paragraph is rendered.
        if (!string.IsNullOrWhiteSpace(Item.Description))
        {
            builder.OpenElement(16, "p");
            builder.AddAttribute(17, "class", "roadmap-item-description");
            builder.AddAttribute(18, ScopeId);
            builder.AddContent(19, Item.Description);
            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
