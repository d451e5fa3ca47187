/*
 * Renders one notice as a card built from a NoticeDto: a header with a type icon, the title and an
 * optional Published/Hidden badge, then the body paragraph and a footer. Every value is read from
 * Notice on each render, so the card keeps no state of its own. The outer CSS class includes the
 * lowercased notice type, so styling can vary by type.
 */
using AtcTrainer.Contracts.Enums;
using AtcTrainer.Contracts.Notices;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace AtcTrainer.Web.Client.Shared;

/// <summary>
/// Renders a notice card: a type icon and title, the body text, and a
/// footer naming the notice type and its local creation date.
/// </summary>
public class NoticeCard : ComponentBase
{
    private const string ScopeId = "b-3c8ntxoixt";

    /// <summary>The notice to render; required.</summary>
    [Parameter, EditorRequired]
    public required NoticeDto Notice { get; set; }

    /// <summary>When true, surfaces an admin-only <c>Published</c>/<c>Hidden</c> badge.</summary>
    [Parameter]
    public bool ShowPublishedBadge { get; set; }

    /// <summary>
    /// Any NoticeType value not listed here falls back to the information icon, so an unlisted type
    /// still renders.
    /// </summary>
    private string Icon => Notice.Type switch
    {
        NoticeType.Information => "ℹ️",
        NoticeType.Maintenance => "🔧",
        NoticeType.Warning     => "⚠️",
        NoticeType.Disruption  => "🚨",
        _ => "ℹ️",
    };

    private string TypeLabel => Notice.Type.ToString();

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        // The type's enum name is lowercased and appended, so for example NoticeType.Maintenance
        // gives the class "notice-card notice-card-maintenance".
        builder.AddAttribute(1, "class", "notice-card notice-card-" + Notice.Type.ToString().ToLowerInvariant());
        builder.AddAttribute(2, ScopeId);

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "notice-card-header");
        builder.AddAttribute(5, ScopeId);

        builder.OpenElement(6, "span");
        builder.AddAttribute(7, "class", "notice-card-icon");
        builder.AddAttribute(8, ScopeId);
        builder.AddContent(9, Icon);
        builder.CloseElement();

        builder.AddMarkupContent(10, " ");

        builder.OpenElement(11, "span");
        builder.AddAttribute(12, "class", "notice-card-title");
        builder.AddAttribute(13, ScopeId);
        builder.AddContent(14, Notice.Title);
        builder.CloseElement();

        // The badge appears only when the caller opts in. Its class and text both come from
        // IsPublished, so the colour and the label always agree.
        if (ShowPublishedBadge)
        {
            builder.OpenElement(15, "span");
            builder.AddAttribute(16, "class", "notice-card-badge " + (Notice.IsPublished ? "notice-card-badge-published" : "notice-card-badge-hidden"));
            builder.AddAttribute(17, ScopeId);
            builder.AddContent(18, Notice.IsPublished ? "Published" : "Hidden");
            builder.CloseElement();
        }

        builder.CloseElement();

        builder.AddMarkupContent(19, " ");

        builder.OpenElement(20, "p");
        builder.AddAttribute(21, "class", "notice-card-body");
        builder.AddAttribute(22, ScopeId);
        builder.AddContent(23, Notice.Body);
        builder.CloseElement();

        builder.AddMarkupContent(24, " ");

        builder.OpenElement(25, "div");
        builder.AddAttribute(26, "class", "notice-card-meta");
        builder.AddAttribute(27, ScopeId);
        builder.AddContent(28, TypeLabel);
        builder.AddContent(29, " · ");
        // CreatedAt is converted to the local time of the running environment before formatting.
        // The pattern gives the day without a leading zero, an abbreviated month name from the
        // current culture, and a four-digit year.
        builder.AddContent(30, Notice.CreatedAt.ToLocalTime().ToString("d MMM yyyy"));
        builder.CloseElement();

        builder.CloseElement();
    }
}
