/*
 * Renders a generic table whose columns are declared as child content and register themselves with
 * the table they receive by cascade, so headers and cells come from the registered column list and
 * not from markup. Depending on Items it shows loading skeleton rows (null), an empty state (no
 * rows) or the table with an optional row count. Sorting is kept in two private fields. They are
 * seeded from SortBy and SortDescending, flipped by clicks on sortable headers, and reported back
 * through the two Changed callbacks. Rows are ordered by a null-first comparer that handles mixed
 * value types.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace AtcTrainer.Web.Client.Shared;

public class DataTable<TItem> : ComponentBase
{
    /// <summary>
    /// Added as a valueless attribute to every element this component emits, including those
    /// written as raw markup strings, so any selector keyed on it matches them all.
    /// </summary>
    private const string Scope = "b-mqx0mf8bgh";

    [Parameter] public IReadOnlyList<TItem>? Items { get; set; }
    [Parameter, EditorRequired] public RenderFragment? Columns { get; set; }
    [Parameter] public RenderFragment<TItem>? RowActions { get; set; }
    [Parameter] public bool StickyHeader { get; set; } = true;

    [Parameter, EditorRequired] public required string Caption { get; set; }
    [Parameter] public bool ShowCaption { get; set; }
    [Parameter] public Func<TItem, object>? RowKey { get; set; }

    [Parameter] public bool ShowCount { get; set; } = true;

    // Controlled sort state — set by a data-sort column header.
    [Parameter] public string? SortBy { get; set; }
    [Parameter] public EventCallback<string?> SortByChanged { get; set; }
    [Parameter] public bool SortDescending { get; set; }
    [Parameter] public EventCallback<bool> SortDescendingChanged { get; set; }

    // Empty state.
    [Parameter] public string EmptyTitle { get; set; } = "Nothing to show";
    [Parameter] public string? EmptyBody { get; set; }
    [Parameter] public RenderFragment? EmptyContent { get; set; }

    // Loading state (Items == null): skeleton rows are shown instead of the table.
    [Parameter] public string LoadingLabel { get; set; } = "Loading…";
    [Parameter] public int SkeletonRows { get; set; } = 6;

    /// <summary>
    /// Filled by Register and emptied by Unregister, in registration order. That order is the
    /// column order of both the header and every row.
    /// </summary>
    private readonly List<DataColumn<TItem>> columns = new();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Columns register themselves through the cascaded table.
        builder.OpenComponent<CascadingValue<DataTable<TItem>>>(0);
        // The table passes itself down so columns inside the Columns fragment can reach Register.
        // With IsFixed set, the cascade never tracks changes to the value.
        builder.AddComponentParameter(1, "Value", this);
        builder.AddComponentParameter(2, "IsFixed", true);
        // The Columns fragment renders inside the cascade but emits no table markup of its own
        // here. Headers and cells are built below from the registered list.
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(inner => inner.AddContent(4, Columns)));
        builder.CloseComponent();
        builder.AddMarkupContent(5, "\n\n");

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "data-table-wrap " + (StickyHeader ? "data-table-sticky" : ""));
        builder.AddAttribute(8, Scope);
        // Three states, in this order: null Items means still loading, an empty list means nothing
        // to show, and anything else renders the table.
        if (Items is null)
        {
            builder.OpenComponent<ListSkeleton>(9);
            builder.AddComponentParameter(10, "Rows", SkeletonRows);
            builder.AddComponentParameter(11, "Label", LoadingLabel);
            builder.CloseComponent();
        }
        else if (Items.Count == 0)
        {
            // A caller-supplied EmptyContent fully replaces the default EmptyState card, so
            // EmptyTitle and EmptyBody are then ignored.
            if (EmptyContent is not null)
            {
                builder.AddContent(12, EmptyContent);
            }
            else
            {
                builder.OpenComponent<EmptyState>(13);
                builder.AddComponentParameter(14, "Title", EmptyTitle);
                builder.AddComponentParameter(15, "Body", EmptyBody);
                builder.CloseComponent();
            }
        }
        else
        {
            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "table-scroll data-table-scroll");
            builder.AddAttribute(18, Scope);
            builder.OpenElement(19, "table");
            builder.AddAttribute(20, "class", "data-table");
            builder.AddAttribute(21, Scope);

            builder.OpenElement(22, "caption");
            // The caption is always rendered. ShowCaption only chooses which class it carries.
            builder.AddAttribute(23, "class", ShowCaption ? "data-table-caption" : "visually-hidden");
            builder.AddAttribute(24, Scope);
            builder.AddContent(25, Caption);
            builder.CloseElement();
            builder.AddMarkupContent(26, "\n");

            builder.OpenElement(27, "thead");
            builder.AddAttribute(28, Scope);
            builder.OpenElement(29, "tr");
            builder.AddAttribute(30, Scope);
            foreach (var c in columns)
            {
                builder.OpenElement(31, "th");
                builder.AddAttribute(32, "scope", "col");
                builder.AddAttribute(33, "class", c.Class);
                // When AriaSort returns null for a non-sortable column, Blazor omits the attribute
                // entirely.
                builder.AddAttribute(34, "aria-sort", AriaSort(c));
                builder.AddAttribute(35, Scope);
                // Only sortable columns get a button. Others show their title as plain header
                // text.
                if (c.IsSortable)
                {
                    builder.OpenElement(36, "button");
                    builder.AddAttribute(37, "type", "button");
                    builder.AddAttribute(38, "class", "data-table-sort");
                    builder.AddAttribute(39, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleSort(c)));
                    builder.AddAttribute(40, Scope);
                    builder.AddContent(41, c.Title);
                    builder.AddMarkupContent(42, "\n");
                    builder.OpenElement(43, "span");
                    builder.AddAttribute(44, "class", "data-table-sort-icon");
                    builder.AddAttribute(45, "aria-hidden", "true");
                    builder.AddAttribute(46, Scope);
                    builder.AddContent(47, SortIcon(c));
                    builder.CloseElement();
                    builder.CloseElement();
                }
                else
                {
                    builder.AddContent(48, c.Title);
                }
                builder.CloseElement();
            }
            if (RowActions is not null)
            {
                // This extra header cell is emitted only when RowActions is set, matching the
                // extra actions cell added to each row below, so header and body column counts
                // stay equal.
                builder.AddMarkupContent(49,
                    $"<th scope=\"col\" class=\"actions\" {Scope}><span class=\"visually-hidden\" {Scope}>Actions</span></th>");
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(50, "\n");

            builder.OpenElement(51, "tbody");
            builder.AddAttribute(52, Scope);
            foreach (var item in Sorted())
            {
                builder.OpenElement(53, "tr");
                builder.AddAttribute(54, Scope);
                // Rows are keyed by RowKey when given, or by the item itself otherwise. This lets
                // the diff move existing rows when a sort reorders them instead of rewriting them.
                builder.SetKey(RowKey is null ? (object?)item : RowKey(item));
                foreach (var column in columns)
                {
                    builder.OpenElement(55, "td");
                    builder.AddAttribute(56, "class", column.Class);
                    builder.AddAttribute(57, Scope);
                    // A column's Cell fragment wins over its Value function. With neither, the
                    // cell is left empty.
                    if (column.Cell is not null)
                        builder.AddContent(58, column.Cell(item));
                    else
                        builder.AddContent(59, column.Value?.Invoke(item));
                    builder.CloseElement();
                }
                if (RowActions is not null)
                {
                    builder.OpenElement(60, "td");
                    builder.AddAttribute(61, "class", "actions");
                    builder.AddAttribute(62, Scope);
                    builder.AddContent(63, RowActions(item));
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            if (ShowCount)
            {
                builder.OpenElement(64, "p");
                builder.AddAttribute(65, "class", "data-table-count");
                builder.AddAttribute(66, "role", "status");
                builder.AddAttribute(67, Scope);
                // Produces, for example, "1 row" or "3 rows".
                builder.AddContent(68, Items.Count);
                builder.AddContent(69, " ");
                builder.AddContent(70, Items.Count == 1 ? "row" : "rows");
                builder.CloseElement();
            }
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Columns can register after parameters were first set, so this adopts the SortBy column once,
    /// when no sort column is chosen yet. It then asks for a re-render, because headers and cells
    /// only appear once the list holds columns.
    /// </summary>
    internal void Register(DataColumn<TItem> c)
    {
        columns.Add(c);
        if (sortColumn is null && SortBy is not null && c.Title == SortBy)
        {
            sortColumn = c;
            descending = SortDescending;
        }
        InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Only removes the column from the list and does not request a re-render.
    /// </summary>
    internal void Unregister(DataColumn<TItem> c) => columns.Remove(c);

    // Synced from parameters (controlled sort) — resolves the column whose
    // Title matches SortBy, keeping the caller's sort direction.
    protected override void OnParametersSet()
    {
        if (SortBy is not null)
        {
            sortColumn = columns.FirstOrDefault(c => c.Title == SortBy) ?? sortColumn;
            descending = SortDescending;
        }
    }

    /// <summary>
    /// Clicking the sorted column flips the direction, while clicking another column sorts it
    /// ascending. For example, A, A, B gives A ascending, A descending, then B ascending. The
    /// internal state changes before the callbacks run, so the header updates even if the parent
    /// binds neither.
    /// </summary>
    private async Task ToggleSort(DataColumn<TItem> c)
    {
        if (sortColumn == c) descending = !descending;
        else { sortColumn = c; descending = false; }
        await SortByChanged.InvokeAsync(sortColumn.Title);
        await SortDescendingChanged.InvokeAsync(descending);
    }

    /// <summary>
    /// Null means the rows are unsorted. The field is compared by reference against registered
    /// columns.
    /// </summary>
    private DataColumn<TItem>? sortColumn;
    private bool descending;

    private string? AriaSort(DataColumn<TItem> c) =>
        !c.IsSortable ? null : sortColumn != c ? "none" : (descending ? "descending" : "ascending");

    private string SortIcon(DataColumn<TItem> c) =>
        sortColumn != c ? "↕" : (descending ? "▼" : "▲");

    /// <summary>
    /// Without a sort column or a Value function, rows keep the order Items supplies. LINQ ordering
    /// is stable, so rows with equal keys also keep that relative order.
    /// </summary>
    private IEnumerable<TItem> Sorted()
    {
        if (sortColumn?.Value is null || Items is null) return Items ?? Array.Empty<TItem>();
        var cmp = Comparer<object?>.Create(Compare);
        return descending ? Items.OrderByDescending(sortColumn.Value, cmp) : Items.OrderBy(sortColumn.Value, cmp);
    }

    // Null sorts first; text is case-insensitive; comparables compare directly;
    // anything else falls back to its string form.
    private static int Compare(object? a, object? b)
    {
        if (a is null) return b is null ? 0 : -1;
        if (b is null) return 1;
        if (a is string sa && b is string sb) return string.Compare(sa, sb, StringComparison.OrdinalIgnoreCase);
        if (a is IComparable ca && a.GetType() == b.GetType()) return ca.CompareTo(b);
        return string.Compare(a.ToString(), b.ToString(), StringComparison.OrdinalIgnoreCase);
    }
}
