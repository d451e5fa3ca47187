/*
 * Draws the list-page toolbar. The filter row holds the text input, an optional FilterPopout, any
 * filter extras the page supplies and a QuotaPill for Kind. After it comes either the caller's
 * Buttons or a default New button. The toolbar keeps no state of its own: typing and popout
 * changes go to the parent through OnFilterInput and OnFilterGroupsChanged, and the input's text
 * comes back only through FilterText.
 */
using AtcTrainer.Contracts.Enums;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace AtcTrainer.Web.Client.Shared.Editor;

/// <summary>
///     The "filter / new" row shared by every world editor page — filter inputs (free-text plus
///     any per-page fragment), a quota pill, and the "New X" (or custom) buttons on the right.
/// </summary>
public class EditorToolbar : ComponentBase
{
    [Parameter] [EditorRequired] public ResourceKind Kind { get; set; }

    [Parameter] public EventCallback<ChangeEventArgs> OnFilterInput { get; set; }

    [Parameter] public string Placeholder { get; set; } = "Filter by name…";

    [Parameter] public string FilterText { get; set; } = "";

    [Parameter] public List<FilterPopout.Group>? FilterGroups { get; set; }

    [Parameter] public EventCallback OnFilterGroupsChanged { get; set; }

    [Parameter] public bool NewDisabled { get; set; }

    [Parameter] public EventCallback OnNew { get; set; }

    [Parameter] public string Noun { get; set; } = "";

    [Parameter] public string? FilterInputTutorialId { get; set; }

    [Parameter] public string? FilterPopoutTutorialId { get; set; }

    [Parameter] public RenderFragment? FilterExtras { get; set; }

    [Parameter] public RenderFragment? Buttons { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "toolbar");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "toolbar-filters");

        builder.OpenElement(4, "input");
        builder.AddAttribute(5, "class", "filter-input");
        builder.AddAttribute(6, "placeholder", this.Placeholder);
        // The placeholder doubles as the accessible label, since the input has no visible label.
        builder.AddAttribute(7, "aria-label", this.Placeholder);
        // The value comes only from FilterText, and input events just raise OnFilterInput, so the
        // parent has to keep the text.
        builder.AddAttribute(8, "value", this.FilterText);
        builder.AddAttribute(9, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, this.OnFilterInput));
        builder.AddAttribute(10, "data-tutorial-id", this.FilterInputTutorialId);
        builder.CloseElement();

        // The popout appears only when the page passes groups. A null list hides it, while an
        // empty list still renders it.
        if (this.FilterGroups != null)
        {
            builder.OpenComponent<FilterPopout>(11);
            builder.AddComponentParameter(12, "Groups", this.FilterGroups);
            builder.AddComponentParameter(13, "OnChanged", EventCallback.Factory.Create(this, this.OnFilterGroupsChanged));
            builder.AddComponentParameter(14, "data-tutorial-id", this.FilterPopoutTutorialId);
            builder.CloseComponent();
        }

        builder.AddContent(15, this.FilterExtras);
        builder.AddMarkupContent(16, "\n        ");

        builder.OpenComponent<QuotaPill>(17);
        builder.AddComponentParameter(18, "Kind", this.Kind);
        builder.CloseComponent();

        builder.CloseElement();

        // Supplying Buttons replaces the default New button completely, so NewDisabled, OnNew and
        // Noun then have no effect.
        if (this.Buttons != null)
        {
            builder.AddContent(19, this.Buttons);
        }
        else
        {
            builder.OpenElement(20, "button");
            builder.AddAttribute(21, "class", "btn btn-primary");
            builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, this.OnNew));
            builder.AddAttribute(23, "disabled", this.NewDisabled);
            // For example, Noun "Airport" gives "New airport", and an empty Noun leaves just "New
            // ".
            builder.AddContent(24, "New " + EditorFormCard.Sentence(this.Noun));
            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
