using Microsoft.AspNetCore.Components;

namespace AtcTrainer.Web.Client.Shared.Editor;

/// <summary>The state one library browse surface is rendered with: which library
/// it shows, its labels, the active filter and the server-paged grid position.</summary>
/// <param name="Curated">Curated (the Admin library) or Community (player shares).</param>
/// <param name="SourceColumnLabel">Who shared it &mdash; the column that says whose it is.</param>
/// <param name="EmptyMessage">The bordered empty-state box.</param>
/// <param name="FilterText">The current filter text.</param>
/// <param name="Page">The current page of the grid.</param>
/// <param name="PageSize">The number of rows per page.</param>
/// <param name="PageChanged">Fires when the pager moves to another page.</param>
/// <param name="PageSizeChanged">Fires when the page size changes.</param>
/// <param name="ServerTotal">The server's total row count, when known.</param>
/// <param name="FilterActive">Whether a filter currently narrows the rows.</param>
public sealed record LibraryBrowseView(
    bool Curated,
    string SourceColumnLabel,
    string EmptyMessage,
    string FilterText,
    int Page,
    int PageSize,
    EventCallback<int> PageChanged,
    EventCallback<int> PageSizeChanged,
    int? ServerTotal = null,
    bool FilterActive = false);
