using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace AtcTrainer.Web.Client.Shared;

/// <summary>
/// A type-or-pick text box: free text always wins (Value, two-way bound), and a dropdown of
/// Options offers quick picks. Built for filter fields where the system can't know every
/// possible value — carrier callsigns, value-only route endpoints — so your own text must
/// never be blocked.
/// Value carries exactly what is typed or picked (trimmed when the box loses focus): picking a
/// suggestion is merely a convenience, exactly equivalent to typing that value by hand.
/// Additional attributes (class, style, id…) land on the inner text input — they may be
/// written on the tag (<c>&lt;SuggestInput ... style="..." /&gt;</c>) or as a
/// <c>[Parameter(CaptureUnmatchedValues = true)] Dictionary&lt;string, object&gt;</c> capture.
/// A component (rather than a markup partial) so the pages that use it keep their code-behind
/// free of markup, per project convention.
/// </summary>
public class SuggestInput : ComponentBase, IAsyncDisposable
{
    [Parameter] public IReadOnlyList<string> Options { get; set; } = Array.Empty<string>();

    [Parameter] public string? Value { get; set; }

    [Parameter] public EventCallback<string> ValueChanged { get; set; }

    [Parameter] public string? Placeholder { get; set; } = "Type to search or enter your own…";

    [Parameter] public string? EmptyText { get; set; } = "No matches — your own text is fine too";

    /// <summary>
    /// Extra attributes splatted onto the inner text input — how layout classes and similar get
    /// through (a Blazor component drops anything it doesn't declare, and the layout depends on
    /// these styles going on the input, inside .ms-input-row).
    /// </summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    [Parameter] public bool Disabled { get; set; }

    [Inject] private IJSRuntime JS { get; set; } = null!;

    private bool isOpen;
    /// <summary>Dropdown just opened — scroll it into view once it renders.</summary>
    private bool justOpened;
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
        // A mousedown anywhere in the row opens the dropdown and focuses the input, so clicking
        // padding around the box behaves like clicking the box.
        __builder.AddAttribute(4, "onmousedown", EventCallback.Factory.Create<MouseEventArgs>(this, FocusInputAsync));
        __builder.OpenElement(5, "input");
        __builder.AddAttribute(6, "class", "ms-search-input");
        // Caller attributes are added after the fixed class, so a caller-supplied class replaces
        // "ms-search-input" instead of merging with it; placeholder, value and disabled come later
        // and override any captured attributes of the same name.
        __builder.AddMultipleAttributes(7, AdditionalAttributes);
        __builder.AddAttribute(8, "placeholder", Placeholder);
        __builder.AddAttribute(9, "value", Value);
        __builder.AddAttribute(10, "disabled", Disabled);
        __builder.AddAttribute(11, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnInputAsync));
        __builder.AddAttribute(12, "onfocus", EventCallback.Factory.Create<FocusEventArgs>(this, OpenDropdown));
        __builder.AddAttribute(13, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, CloseDropdownDelayedAsync));
        __builder.AddElementReferenceCapture(14, value => inputRef = value);
        __builder.CloseElement();
        __builder.CloseElement();
        if (isOpen)
        {
            // Materialized once so the empty check and the loop do not filter the options twice.
            var filtered = FilteredOptions().ToList();
            __builder.OpenElement(15, "div");
            __builder.AddAttribute(16, "class", "ms-dropdown");
            __builder.AddElementReferenceCapture(17, value => dropdownRef = value);
            if (filtered.Count == 0)
            {
                __builder.OpenElement(18, "div");
                __builder.AddAttribute(19, "class", "ms-dropdown-empty");
                __builder.AddContent(20, EmptyText);
                __builder.CloseElement();
            }
            else
            {
                foreach (var option in filtered)
                {
                    __builder.OpenElement(21, "div");
                    __builder.AddAttribute(22, "class", "ms-dropdown-option");
                    // Options act on mousedown, which fires before the input's blur, and
                    // preventDefault keeps focus in the input so the pick is not lost to the
                    // close.
                    __builder.AddAttribute(23, "onmousedown", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectOptionAsync(option)));
                    __builder.AddEventPreventDefaultAttribute(24, "onmousedown", true);
                    __builder.AddContent(25, option);
                    __builder.CloseElement();
                }
            }
            __builder.CloseElement();
        }
        __builder.CloseElement();
    }

    private IEnumerable<string> FilteredOptions()
    {
        // A blank or whitespace-only Value shows every option; otherwise matching is a
        // case-insensitive substring test.
        if (!string.IsNullOrWhiteSpace(Value))
            return Options.Where(o => o.Contains(Value, StringComparison.OrdinalIgnoreCase));
        return Options;
    }

    private void OpenDropdown()
    {
        // justOpened is set only on the closed-to-open transition, so refocusing an open dropdown
        // does not scroll it again.
        if (!isOpen) justOpened = true;
        isOpen = true;
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Only the render right after opening scrolls, and only then is the JS module imported.
        if (!justOpened) return;
        justOpened = false;
        module ??= await JS.InvokeAsync<IJSObjectReference>("import", "./js/filter-popout.js");
        await module.InvokeVoidAsync("scrollDropdownIntoView", dropdownRef);
    }

    private async Task FocusInputAsync()
    {
        if (Disabled) return;
        OpenDropdown();
        await inputRef.FocusAsync();
    }

    private async Task CloseDropdownDelayedAsync()
    {
        // The delay lets a click on an option finish before the dropdown disappears.
        await Task.Delay(150);
        isOpen = false;
        // Trimming happens only on blur, so spaces can be typed mid-entry; ValueChanged fires only
        // when trimming actually changed the text.
        var trimmed = Value?.Trim();
        if (trimmed != Value)
        {
            Value = trimmed;
            await ValueChanged.InvokeAsync(Value);
        }
        // Needed because this runs after an await outside a UI event, so no automatic re-render
        // follows.
        StateHasChanged();
    }

    private async Task OnInputAsync(ChangeEventArgs e)
    {
        // Every keystroke is pushed to the parent immediately, since free text is the value.
        Value = e.Value as string ?? "";
        isOpen = true;
        await ValueChanged.InvokeAsync(Value);
    }

    private async Task SelectOptionAsync(string option)
    {
        Value = option;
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
