using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace AtcTrainer.Web.Client.Shared;

/// <summary>
/// Browser-app skeleton shown while a lookup list is loading, so the
/// reveal doesn't shift layout. Renders a screen-reader status label
/// plus <see cref="Rows"/> placeholder rows of display-only bars.
/// </summary>
public class ListSkeleton : ComponentBase
{
    /// <summary>
    /// Every element carries this scope attribute so the scoped stylesheet's selectors match it; it
    /// must stay identical to the attribute written inside RowMarkup.
    /// </summary>
    private const string ScopeId = "b-uy1v8o96xo";

    /// <summary>
    /// Rows are emitted as raw markup rather than built element by element; aria-hidden keeps the
    /// bars silent so only the status label is announced.
    /// </summary>
    private const string RowMarkup =
        "<div class=\"list-skeleton-row\" aria-hidden=\"true\" b-uy1v8o96xo>"
        + "<span class=\"list-skeleton-bar list-skeleton-bar-id\" b-uy1v8o96xo></span> "
        + "<span class=\"list-skeleton-bar list-skeleton-bar-title\" b-uy1v8o96xo></span>"
        + "</div>";

    /// <summary>How many placeholder rows to show; defaults to five.</summary>
    [Parameter]
    public int Rows { get; set; } = 5;

    /// <summary>Screen-reader label announced while the list loads.</summary>
    [Parameter]
    public string Label { get; set; } = "Loading…";

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "list-skeleton");
        builder.AddAttribute(2, "role", "status");
        builder.AddAttribute(3, "aria-busy", "true");
        builder.AddAttribute(4, "aria-live", "polite");
        builder.AddAttribute(5, ScopeId);

        builder.OpenElement(6, "span");
        builder.AddAttribute(7, "class", "visually-hidden");
        builder.AddAttribute(8, ScopeId);
        builder.AddContent(9, Label);
        builder.CloseElement();

        // A zero or negative Rows leaves just the hidden label with no bars.
        for (var row = 0; row < Rows; row++)
        {
            // Every row reuses sequence 10; the markup is static, so diffing needs no per-row
            // identity.
            builder.AddMarkupContent(10, RowMarkup);
        }

        builder.CloseElement();
    }
}
