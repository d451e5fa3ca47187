using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace AtcTrainer.Web.Client.Shared;

/// <summary>
/// A searchable dropdown over a known list of options (typically waypoint codes loaded
/// at runtime from the airport/simulation). Type to filter, click an option to choose it
/// (two-way bound via @bind-Value). Unlike an HTML datalist, this is fully styled and
/// always shows the whole list. Options carry their meaning (e.g. "SCC N58.4
/// E000.23.25"). A component (rather than a
/// markup partial) so the pages that use it keep their code-behind free of markup, per
/// project convention.
/// </summary>
public class WaypointPicker : ComponentBase, IAsyncDisposable
{
    [Parameter, EditorRequired] public required List<string> Options { get; set; }

    [Parameter] public string? Value { get; set; }

    [Parameter] public EventCallback<string> ValueChanged { get; set; }

    [Parameter] public string? Placeholder { get; set; } = "Type to search…";

    [Parameter] public string? EmptyText { get; set; } = "No matches";

    [Parameter] public bool Disabled { get; set; }

    [Inject] private IJSRuntime JS { get; set; } = null!;

    private bool isOpen;
    /// <summary>Dropdown just opened — scroll it into view once it renders.</summary>
    private bool justOpened;
    private string searchText = "";
    /// <summary>Imported at most once, on the first dropdown open — most instances are never opened in a session.</summary>
    private IJSObjectReference? module;

    private ElementReference inputRef;
    private ElementReference dropdownRef;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "ms-combobox");
        __builder.OpenElement(2, "div");
        __builder.AddAttribute(3, "class", "ms-input-row");
        __builder.AddAttribute(4, "onmousedown", EventCallback.Factory.Create<MouseEventArgs>(this, FocusSearchInputAsync));
        __builder.OpenElement(5, "input");
        __builder.AddAttribute(6, "class", "ms-search-input");
        __builder.AddAttribute(7, "placeholder", Placeholder);
        // While open the box shows the search text, otherwise the chosen Value, so typing filters
        // without changing the bound value.
        __builder.AddAttribute(8, "value", isOpen ? searchText : Value ?? "");
        __builder.AddAttribute(9, "disabled", Disabled);
        __builder.AddAttribute(10, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnSearchInput));
        __builder.AddAttribute(11, "onfocus", EventCallback.Factory.Create<FocusEventArgs>(this, OpenDropdown));
        __builder.AddAttribute(12, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, CloseDropdownDelayedAsync));
        __builder.AddElementReferenceCapture(13, value => inputRef = value);
        __builder.CloseElement();
        __builder.CloseElement();
        if (isOpen)
        {
            var filtered = FilteredOptions().ToList();
            __builder.OpenElement(14, "div");
            __builder.AddAttribute(15, "class", "ms-dropdown");
            __builder.AddElementReferenceCapture(16, value => dropdownRef = value);
            if (filtered.Count == 0)
            {
                __builder.OpenElement(17, "div");
                __builder.AddAttribute(18, "class", "ms-dropdown-empty");
                __builder.AddContent(19, EmptyText);
                __builder.CloseElement();
            }
            else
            {
                foreach (var option in filtered)
                {
                    __builder.OpenElement(20, "div");
                    __builder.AddAttribute(21, "class", "ms-dropdown-option");
                    // Mousedown fires before the input's blur, and preventDefault keeps focus, so
                    // the pick is applied before the delayed close.
                    __builder.AddAttribute(22, "onmousedown", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectOptionAsync(option)));
                    __builder.AddEventPreventDefaultAttribute(23, "onmousedown", true);
                    __builder.AddContent(24, option);
                    __builder.CloseElement();
                }
            }
            __builder.CloseElement();
        }
        __builder.CloseElement();
    }

    private IEnumerable<string> FilteredOptions()
    {
        // Empty or whitespace search shows the whole list; otherwise a case-insensitive substring
        // match.
        return Options.Where(o =>
            string.IsNullOrWhiteSpace(searchText) ||
            o.Contains(searchText, StringComparison.OrdinalIgnoreCase));
    }

    private void OpenDropdown()
    {
        if (!isOpen) justOpened = true;
        isOpen = true;
        // Every open clears the search, so the full list shows first rather than one filtered by
        // stale text.
        searchText = "";
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!justOpened) return;
        justOpened = false;
        module ??= await JS.InvokeAsync<IJSObjectReference>("import", "./js/filter-popout.js");
        await module.InvokeVoidAsync("scrollDropdownIntoView", dropdownRef);
    }

    private async Task FocusSearchInputAsync()
    {
        if (Disabled) return;
        OpenDropdown();
        await inputRef.FocusAsync();
    }

    private async Task CloseDropdownDelayedAsync()
    {
        // The delay lets an option click land before the dropdown closes; leaving without a pick
        // keeps the old Value.
        await Task.Delay(150);
        isOpen = false;
        StateHasChanged();
    }

    private void OnSearchInput(ChangeEventArgs e)
    {
        // Typing only filters; Value changes solely through SelectOptionAsync, so text that
        // matches no option is never bound.
        searchText = e.Value as string ?? "";
        isOpen = true;
    }

    private async Task SelectOptionAsync(string option)
    {
        Value = option;
        searchText = "";
        isOpen = false;
        await ValueChanged.InvokeAsync(Value);
    }

    public async ValueTask DisposeAsync()
    {
        if (module is not null)
        {
            // The JS side may already be gone at disposal, so a disconnect is ignored.
            try { await module.DisposeAsync(); }
            catch (JSDisconnectedException) { }
        }
    }
}
