using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace AtcTrainer.Web.Client.Shared;

/// <summary>Declares a column of a <see cref="DataTable{TItem}"/> — its header, sort value, and cell renderer.</summary>
public class DataColumn<TItem> : ComponentBase, IDisposable
{
    [CascadingParameter] private DataTable<TItem>? Table { get; set; }
    /// <summary>Column header text.</summary>
    [Parameter, EditorRequired] public required string Title { get; set; }
    /// <summary>Value used for sorting (and the default/fallback cell text). Null makes the column unsortable.</summary>
    [Parameter] public Func<TItem, object?>? Value { get; set; }
    /// <summary>Custom cell content; when null the cell renders <see cref="Value"/>.</summary>
    [Parameter] public RenderFragment<TItem>? Cell { get; set; }
    /// <summary>Overrides sortability; defaults to true when <see cref="Value"/> is set.</summary>
    [Parameter] public bool? Sortable { get; set; }
    /// <summary>CSS classes applied to the column's cells.</summary>
    [Parameter] public string? Class { get; set; }

    /// <summary>
    /// Setting Sortable to true on a column without Value makes it sortable with no value to sort
    /// by.
    /// </summary>
    internal bool IsSortable => Sortable ?? Value is not null;
    /// <summary>
    /// The column registers with the cascading table in the order it is initialised; outside a
    /// DataTable it does nothing.
    /// </summary>
    protected override void OnInitialized() => Table?.Register(this);
    /// <summary>
    /// Unregistering on dispose keeps a removed column from lingering in the table's column list.
    /// </summary>
    public void Dispose() => Table?.Unregister(this);
    /// <summary>
    /// Columns render nothing themselves; the table draws headers and cells from the registered
    /// columns.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder) { }
}
