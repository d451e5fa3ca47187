using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace AtcTrainer.Web.Client.Shared;

/// <summary>
/// A searchable combo-box / tag picker: type to filter the option list, click
/// an option to add it, click its own x to remove it.
///
/// State ownership: the <b>caller</b> owns the <see cref="Selected"/> set for
/// this control and its <see cref="OnChanged"/> callback — this component only
/// renders and updates it. Purely client-side: no network round-trip to filter
/// the visible options.
///
/// Focus behaviour: inside a <see cref="FilterPopout"/>, only one dropdown is
/// open at a time, coordinated via the cascading
/// <see cref="MultiSelectCoordinator"/> — opening this one asks the others to
/// close themselves. Focus moves via explicit C#
/// (<see cref="FocusSearchInputAsync"/>) rather than a markup <c>autofocus</c>.
/// </summary>
public partial class MultiSelect : ComponentBase, IAsyncDisposable
{
    private static int nextId;

    [Parameter]
    [EditorRequired]
    public required List<(string Value, string DisplayText)> Options { get; set; }

    [Parameter]
    [EditorRequired]
    public required HashSet<string> Selected { get; set; }

    [Parameter] public string Placeholder { get; set; } = "Type to search…";

    /// <summary>An accessible name for this control (e.g. "Airports filter") —
    /// the visible search input itself has no <c>&lt;label&gt;</c> here, so
    /// without this the input's only accessible name would be its
    /// placeholder text. Defaults to <see cref="Placeholder"/> if not provided.</summary>
    [Parameter] public string? AriaLabel { get; set; }

    [Parameter] public EventCallback OnChanged { get; set; }

    // Optional — cascaded by FilterPopout so only one of its dropdowns is open
    // at a time. Null when this MultiSelect is used outside such a container.
    [CascadingParameter]
    private MultiSelectCoordinator? Coordinator { get; set; }

    [Inject] private IJSRuntime JS { get; set; } = null!;

    /// <summary>
    /// Interlocked gives each instance a distinct listbox id even with several pickers on one page,
    /// keeping aria-controls pointing at the right dropdown.
    /// </summary>
    private readonly string ListboxId = $"ms-list-{Interlocked.Increment(ref nextId)}";

    private bool isOpen;
    private string searchText = "";
    private bool justOpened;
    private ElementReference inputRef;
    private ElementReference dropdownRef;
    private IJSObjectReference? module;

    /// <summary>
    /// An unknown key yields a default tuple with a null DisplayText, so a selection no longer
    /// among the options shows its raw value.
    /// </summary>
    private string LabelFor(string key) =>
        Options.FirstOrDefault(o => o.Value == key).DisplayText ?? key;

    private IEnumerable<(string Value, string DisplayText)> FilteredOptions()
    {
        // Already-selected values are hidden, so an option can't be added twice and the dropdown
        // shows only what is left to pick.
        var q = Options.Where(o => !Selected.Contains(o.Value));
        if (!string.IsNullOrWhiteSpace(searchText))
            q = q.Where(o => o.DisplayText.Contains(searchText, StringComparison.OrdinalIgnoreCase));
        return q;
    }

    private void OpenDropdown()
    {
        // Only a closed-to-open change notifies the coordinator and requests a scroll; repeated
        // focus events while open do neither.
        if (!isOpen)
        {
            // Read by the next render to scroll the dropdown into view once, after its element
            // exists.
            justOpened = true;
            Coordinator?.NotifyOpened(this);
        }
        isOpen = true;
    }

    internal void ForceClose()
    {
        // Skipping when already closed avoids a re-render for every sibling each time one opens.
        if (!isOpen) return;
        isOpen = false;
        // Marshals through InvokeAsync because another picker's handler triggers this call.
        InvokeAsync(StateHasChanged);
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Only the render right after opening scrolls; other renders return at once without
        // touching JS.
        if (!justOpened) return;
        justOpened = false;
        module ??= await JS.InvokeAsync<IJSObjectReference>("import", "./js/filter-popout.js");
        await module.InvokeVoidAsync("scrollDropdownIntoView", dropdownRef);
    }

    private async Task FocusSearchInputAsync()
    {
        OpenDropdown();
        await inputRef.FocusAsync();
    }

    private async Task CloseDropdownDelayedAsync()
    {
        // Delay so a click on an option (mousedown -> blur -> click) still
        // registers before the option's own markup disappears.
        await Task.Delay(150);
        isOpen = false;
        StateHasChanged();
    }

    private void OnSearchInput(ChangeEventArgs e)
    {
        // A null input value becomes empty text, which shows the full unselected list.
        searchText = e.Value as string ?? "";
        isOpen = true;
    }

    private async Task SelectOptionAsync(string key)
    {
        // Intentionally does NOT close the dropdown, so several options can
        // be picked in a row.
        Selected.Add(key);
        // The query resets after a pick so the next search starts from all remaining options.
        searchText = "";
        await OnChanged.InvokeAsync();
    }

    private async Task RemoveOptionAsync(string key)
    {
        Selected.Remove(key);
        await OnChanged.InvokeAsync();
    }

    public async ValueTask DisposeAsync()
    {
        if (module is not null)
        {
            try { await module.DisposeAsync(); } catch (JSDisconnectedException) { }
        }
    }
}
