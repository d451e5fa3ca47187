/*
 * Renders a paged, filterable library table for any item type, made of caller-supplied columns
 * followed by Clones, source and, for curated libraries, Updated columns, all read through the
 * Meta delegate. There are two paging modes: when Browse.ServerTotal is null the whole Filtered
 * list is paged here, and otherwise Filtered is taken to be the server's current page and is shown
 * whole. A null Current means the library has not loaded yet and is passed to DataTable as null
 * items. Once it has loaded, the sorting hint, clones hint, pager and empty-state text depend on
 * the row count, the server total and the filter state.
 */
using AtcTrainer.Contracts.Library;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace AtcTrainer.Web.Client.Shared.Editor;

public class LibraryKindTable<TItem> : ComponentBase
{
    /// <summary>
    /// Null means not loaded yet, and each optional block below checks this first.
    /// </summary>
    [Parameter] public IReadOnlyList<TItem>? Current { get; set; }
    [Parameter, EditorRequired] public LibraryBrowseView Browse { get; set; } = null!;

    /// <summary>Library rows currently matching the filter, pagination's whole source.</summary>
    [Parameter] public IReadOnlyList<TItem> Filtered { get; set; } = Array.Empty<TItem>();
    [Parameter] public string? ClonesHint { get; set; }
    [Parameter, EditorRequired] public RenderFragment Columns { get; set; } = null!;

    /// <summary>
    /// Each type's library-specific metadata: its id for the row key, its clone count for the
    /// Clones column, its source for the source column, and (for curated tables) its last
    /// update for the Updated column.
    /// </summary>
    [Parameter, EditorRequired] public Func<TItem, (Guid Id, int CloneCount, string? Source, DateTimeOffset? Updated)> Meta { get; set; } = null!;

    [Parameter, EditorRequired] public string NounPlural { get; set; } = "";
    [Parameter, EditorRequired] public RenderFragment<TItem> Action { get; set; } = null!;

    private string Caption => $"Library {NounPlural}";

    /// <summary>
    /// The library counts as empty in two cases: the server reports zero rows with no filter
    /// active, or in client mode the loaded list itself is empty. Any other empty table is treated
    /// as a filter with no matches.
    /// </summary>
    private bool IsEmptyLibrary =>
        (Browse.ServerTotal == 0 && Browse.FilterActive == false)
        || (Browse.ServerTotal is null && Current?.Count == 0);
    /// <summary>
    /// In client mode, page 3 with a page size of 20 skips 40 rows and takes 20, giving rows 41–60
    /// of Filtered.
    /// </summary>
    private IReadOnlyList<TItem> Items => Current is null ? Array.Empty<TItem>()
        : Browse.ServerTotal is null
            ? Filtered.Skip((Browse.Page - 1) * Browse.PageSize).Take(Browse.PageSize).ToList()
            : Filtered;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // With a null ServerTotal the lifted comparison is false, so this hint only appears in
        // server mode when the total exceeds the rows on this page.
        if (Current is not null && Items.Count > 0 && Browse.ServerTotal > Items.Count)
        {
            builder.AddMarkupContent(0, "<p class=\"field-hint\">Sorting reorders the rows on this page only.</p>");
        }

        builder.OpenComponent<DataTable<TItem>>(1);
        builder.AddComponentParameter(2, "Items", Current is null ? null : Items);
        builder.AddComponentParameter(3, "Caption", Caption);
        builder.AddComponentParameter(4, "ShowCount", false);
        builder.AddComponentParameter(5, "LoadingLabel", "Loading the Library…");
        builder.AddComponentParameter(6, "RowKey", new Func<TItem, object>(item => Meta(item).Id));
        builder.AddAttribute(7, "Columns", (RenderFragment)BuildColumns);
        // Wraps the caller's Action fragment for each item in the row-actions fragment that
        // DataTable expects.
        builder.AddAttribute(23, "RowActions", (RenderFragment<TItem>)(item => actions => actions.AddContent(24, Action(item))));
        builder.AddAttribute(25, "EmptyContent", (RenderFragment)BuildEmptyContent);
        builder.CloseComponent();

        if (Current is not null && ClonesHint is not null && Items.Count > 0)
        {
            builder.OpenElement(31, "p");
            builder.AddAttribute(32, "class", "field-hint");
            builder.AddContent(33, "Clones: ");
            builder.AddContent(34, ClonesHint);
            builder.CloseElement();
        }

        // The pager shows when this page has rows or the server reports any total, so in server
        // mode it still appears on a page past the end; in client mode its total falls back to
        // Filtered.Count.
        if (Current is not null && (Items.Count > 0 || Browse.ServerTotal > 0))
        {
            builder.OpenComponent<Pager>(35);
            builder.AddComponentParameter(36, "TotalItems", Browse.ServerTotal ?? Filtered.Count);
            builder.AddComponentParameter(37, "Page", Browse.Page);
            builder.AddComponentParameter(38, "PageChanged", EventCallback.Factory.Create<int>(this, Browse.PageChanged));
            builder.AddComponentParameter(39, "PageSize", Browse.PageSize);
            builder.AddComponentParameter(40, "PageSizeChanged", EventCallback.Factory.Create<int>(this, Browse.PageSizeChanged));
            builder.CloseComponent();
        }
    }

    private void BuildColumns(RenderTreeBuilder columns)
    {
        // The caller's columns come first, and the standard columns are appended after them.
        columns.AddContent(8, Columns);

        columns.OpenComponent<DataColumn<TItem>>(10);
        columns.AddComponentParameter(11, "Title", "Clones");
        columns.AddComponentParameter(12, "Value", new Func<TItem, object?>(item => Meta(item).CloneCount));
        columns.AddComponentParameter(13, "Class", "num");
        columns.CloseComponent();

        columns.OpenComponent<DataColumn<TItem>>(15);
        columns.AddComponentParameter(16, "Title", Browse.SourceColumnLabel);
        columns.AddComponentParameter(17, "Value", new Func<TItem, object?>(item => Meta(item).Source));
        columns.CloseComponent();

        if (Browse.Curated)
        {
            columns.OpenComponent<DataColumn<TItem>>(18);
            columns.AddComponentParameter(19, "Title", "Updated");
            columns.AddComponentParameter(20, "Value", new Func<TItem, object?>(item => Meta(item).Updated));
            // The column's Value keeps the raw timestamp, while the cell shows only the date as
            // yyyy-MM-dd, or a dash when there is none.
            columns.AddAttribute(21, "Cell", (RenderFragment<TItem>)(item => cell =>
                cell.AddContent(22, Meta(item).Updated?.ToString("yyyy-MM-dd") ?? "—")));
            columns.CloseComponent();
        }
    }

    private void BuildEmptyContent(RenderTreeBuilder empty)
    {
        if (IsEmptyLibrary)
        {
            empty.OpenComponent<EmptyState>(26);
            empty.AddComponentParameter(27, "Title", Browse.EmptyMessage);
            empty.CloseComponent();
            return;
        }

        empty.OpenComponent<EmptyState>(28);
        // Example: with NounPlural "routes" and filter "KJ", the title reads: No routes match
        // "KJ".
        empty.AddComponentParameter(29, "Title", $"No {NounPlural} match \"{Browse.FilterText}\"");
        empty.AddComponentParameter(30, "Body", "Change or clear the filter to see more.");
        empty.CloseComponent();
    }
}
