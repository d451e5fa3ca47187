/*
 * A pagination footer driven entirely by parameters. TotalItems, Page and PageSize come in from
 * the parent, and the component never changes them itself. User actions are reported back only
 * through PageChanged and PageSizeChanged, so the display moves only after the parent updates
 * these parameters and re-renders. TotalPages, FirstItemIndex and LastItemIndex are recomputed on
 * every render from those three values. Prev and Next go through ChangePageAsync, which clamps the
 * target page. The size selector goes through OnPageSizeChangedAsync, which raises both callbacks
 * in order.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace AtcTrainer.Web.Client.Shared;

/// <summary>
/// Pagination footer for browse lists — a "Showing N–M of T" summary,
/// Prev/Next buttons, and a results-per-page selector. Renders nothing
/// while there are no items, so it's safe to drop under a maybe-empty
/// list without guarding the call site.
/// </summary>
public class Pager : ComponentBase
{
    private const string ScopeId = "b-v8hy6ctvgi";

    /// <summary>Total matching items across all pages.</summary>
    [Parameter, EditorRequired]
    public int TotalItems { get; set; }

    /// <summary>Current 1-based page.</summary>
    [Parameter, EditorRequired]
    public int Page { get; set; } = 1;

    /// <summary>Items per page.</summary>
    [Parameter, EditorRequired]
    public int PageSize { get; set; } = 25;

    /// <summary>Fires when the user moves to another page.</summary>
    [Parameter]
    public EventCallback<int> PageChanged { get; set; }

    /// <summary>
    /// Fires when the results-per-page selector changes. Changing it
    /// also resets to page 1 through <see cref="PageChanged"/>.
    /// </summary>
    [Parameter]
    public EventCallback<int> PageSizeChanged { get; set; }

    /// <summary>
    /// Takes the ceiling of items divided by page size, with a minimum of 1. For example, 53 items
    /// at 25 per page gives 2.12, which rounds up to 3 pages. Zero items gives 0, which is raised
    /// to 1.
    /// </summary>
    private int TotalPages => Math.Max(1, (int)Math.Ceiling((double)TotalItems / PageSize));

    /// <summary>1-based index of the first item on this page; 0 when the list is empty.</summary>
    private int FirstItemIndex => TotalItems == 0 ? 0 : ((Page - 1) * PageSize) + 1;

    /// <summary>
    /// Capped at TotalItems, so the last page can be short. For example, page 3 at 25 per page with
    /// 53 items gives a first index of 51 and a last index of min(53, 75) = 53, shown as "Showing
    /// 51–53 of 53".
    /// </summary>
    private int LastItemIndex => Math.Min(TotalItems, Page * PageSize);

    /// <summary>
    /// Both the Prev and Next handlers call this method with Page plus or minus one.
    /// </summary>
    private async Task ChangePageAsync(int newPage)
    {
        // Clamping keeps the target within 1..TotalPages. For example, Prev on page 1 asks for
        // page 0, which clamps back to 1. That equals Page, so no event fires. This holds even if
        // the click handler runs while the button is disabled.
        newPage = Math.Clamp(newPage, 1, TotalPages);
        if (newPage != Page)
        {
            await PageChanged.InvokeAsync(newPage);
        }
    }

    private async Task OnPageSizeChangedAsync(ChangeEventArgs e)
    {
        // A value that doesn't parse, or a re-selection of the current size, raises nothing.
        if (int.TryParse(e.Value?.ToString(), out var size) && size != PageSize)
        {
            // The size is reported first, then the page is reset to 1, because the old page may
            // not exist at the new size. For example, page 5 at 10 per page with 60 items has no
            // page 5 at 50 per page, where there are only 2 pages.
            await PageSizeChanged.InvokeAsync(size);
            await PageChanged.InvokeAsync(1);
        }
    }

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Nothing is rendered for a total of zero or below, so callers can place the pager under a
        // list that may be empty.
        if (TotalItems <= 0)
        {
            return;
        }

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "pager");
        builder.AddAttribute(2, ScopeId);

        builder.OpenElement(3, "span");
        builder.AddAttribute(4, "class", "pager-summary");
        builder.AddAttribute(5, ScopeId);
        builder.AddMarkupContent(6, "Showing ");
        builder.AddContent(7, FirstItemIndex);
        builder.AddMarkupContent(8, "–");
        builder.AddContent(9, LastItemIndex);
        builder.AddContent(10, " of ");
        builder.AddContent(11, TotalItems);
        builder.CloseElement();

        builder.AddMarkupContent(12, " ");

        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "pager-controls");
        builder.AddAttribute(15, ScopeId);

        builder.OpenElement(16, "button");
        builder.AddAttribute(17, "type", "button");
        builder.AddAttribute(18, "class", "btn btn-sm");
        // Blazor omits a boolean attribute when its value is false, so the button is disabled only
        // on the first page.
        builder.AddAttribute(19, "disabled", Page <= 1);
        // The lambda reads Page when the click happens, not when the markup was built.
        builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChangePageAsync(Page - 1)));
        builder.AddAttribute(21, ScopeId);
        builder.AddMarkupContent(22, "‹ Prev");
        builder.CloseElement();

        builder.AddMarkupContent(23, " ");

        builder.OpenElement(24, "span");
        builder.AddAttribute(25, "class", "pager-page");
        builder.AddAttribute(26, ScopeId);
        builder.AddContent(27, "Page ");
        builder.AddContent(28, Page);
        builder.AddContent(29, " of ");
        builder.AddContent(30, TotalPages);
        builder.CloseElement();

        builder.AddMarkupContent(31, " ");

        builder.OpenElement(32, "button");
        builder.AddAttribute(33, "type", "button");
        builder.AddAttribute(34, "class", "btn btn-sm");
        // Next is disabled on the last page. Because TotalPages is at least 1, a single page
        // disables both buttons.
        builder.AddAttribute(35, "disabled", Page >= TotalPages);
        builder.AddAttribute(36, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChangePageAsync(Page + 1)));
        builder.AddAttribute(37, ScopeId);
        builder.AddMarkupContent(38, "Next ›");
        builder.CloseElement();

        builder.AddMarkupContent(39, " ");

        builder.OpenElement(40, "select");
        builder.AddAttribute(41, "class", "pager-page-size");
        // The select's value is set from PageSize, so the option matching the current size is the
        // one shown.
        builder.AddAttribute(42, "value", PageSize);
        builder.AddAttribute(43, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnPageSizeChangedAsync));
        builder.AddAttribute(44, "title", "Results per page");
        builder.AddAttribute(45, "aria-label", "Results per page");
        builder.AddAttribute(46, ScopeId);

        builder.OpenElement(47, "option");
        builder.AddAttribute(48, "value", "10");
        builder.AddAttribute(49, ScopeId);
        builder.AddContent(50, "10 / page");
        builder.CloseElement();

        builder.AddMarkupContent(51, " ");

        builder.OpenElement(52, "option");
        builder.AddAttribute(53, "value", "25");
        builder.AddAttribute(54, ScopeId);
        builder.AddContent(55, "25 / page");
        builder.CloseElement();

        builder.AddMarkupContent(56, " ");

        builder.OpenElement(57, "option");
        builder.AddAttribute(58, "value", "50");
        builder.AddAttribute(59, ScopeId);
        builder.AddContent(60, "50 / page");
        builder.CloseElement();

        // These close, in order, the select, the controls div and the outer pager div.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }
}
