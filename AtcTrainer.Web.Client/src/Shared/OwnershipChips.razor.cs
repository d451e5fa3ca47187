using AtcTrainer.Contracts.Enums;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace AtcTrainer.Web.Client.Shared;

/// <summary>
/// The ownership chip(s) shown in list-row meta — the ownership badge, plus a "Published"
/// badge when the content is in the Library. A component (rather than a markup partial) so
/// the pages that use it keep their code-behind free of markup, per project convention.
/// </summary>
public class OwnershipChips : ComponentBase
{
    [Parameter, EditorRequired] public OwnershipType OwnershipType { get; set; }
    [Parameter] public string? OwnerOrganizationName { get; set; }
    [Parameter] public bool IsCurated { get; set; }
    /// <summary>
    /// System-owned content that came from a user clone of a curated original. Passed
    /// through to the ownership badge so it reads "User clones" rather than "System".
    /// </summary>
    [Parameter] public bool IsCuratedClone { get; set; }
    [Parameter] public bool IsPublished { get; set; }
    /// <summary>Optional leading chip, before the other chips.</summary>
    [Parameter] public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // Sequence numbers are fixed per source position so the diff can match nodes across
        // renders; a new element needs its own unused number, not a reuse.
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "list-row-meta");
        // The optional leading chip goes first; when ChildContent is null nothing is emitted here.
        __builder.AddContent(2, ChildContent);
        __builder.AddMarkupContent(3, "\n    ");
        // All four ownership values go through unchanged, so the badge alone decides what the chip
        // reads, including the "User clones" wording for curated clones.
        __builder.OpenComponent<OwnershipBadge>(4);
        __builder.AddComponentParameter(5, "OwnershipType", OwnershipType);
        __builder.AddComponentParameter(6, "OwnerOrganizationName", OwnerOrganizationName);
        __builder.AddComponentParameter(7, "IsCurated", IsCurated);
        __builder.AddComponentParameter(8, "IsCuratedClone", IsCuratedClone);
        __builder.CloseComponent();
        // The published badge is emitted only for Library content; otherwise the row shows just
        // the ownership badge.
        if (IsPublished)
        {
            __builder.AddMarkupContent(9, "<span class=\"badge-published\" title=\"Visible in the Library — anyone can clone it\">Published</span>");
        }
        __builder.CloseElement();
    }
}
