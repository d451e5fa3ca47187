using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace AtcTrainer.Web.Client.Shared;

public partial class FilterPopout : ComponentBase, IAsyncDisposable
{
    // At most one filter MultiSelect inside this tile is open at a time —
    // opening one asks the coordinator to close the others ("ForceClose")
    // rather than relying on a native "toggle" event.
    private readonly MultiSelectCoordinator coordinator = new();
    private IJSObjectReference? module;

    [Parameter]
    [EditorRequired]
    public List<Group> Groups { get; set; } = [];

    [Parameter] public EventCallback OnChanged { get; set; }

    [Inject] private IJSRuntime JS { get; set; } = null!;

    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // The module is imported only after the first render, when the popout's markup exists
            // for init to find.
            module = await JS.InvokeAsync<IJSObjectReference>("import", "./js/filter-popout.js");
            await module.InvokeVoidAsync("init");
        }
    }

    public async ValueTask DisposeAsync()
    {
        if (module is not null)
        {
            // Disposal can run after the JS runtime is gone; that exception is swallowed so
            // teardown does not fail.
            try { await module.DisposeAsync(); } catch (JSDisconnectedException) { }
        }
    }

    /// <summary>
    /// After a refresh, <paramref name="freshGroups"/> (option lists from
    /// the latest response) need the filter selections the user already had,
    /// carried over — keyed by group label + option value, only selections
    /// that still exist as options in the new data are preserved.
    /// </summary>
    public static void PreserveSelections(List<Group> freshGroups, List<Group> previousGroups)
    {
        // Each fresh group is matched to the previous one by label, so two groups sharing a label
        // both take from the first match; a group with no match keeps an empty selection.
        foreach (var fresh in freshGroups)
        {
            var prev = previousGroups.FirstOrDefault(g => g.Label == fresh.Label);
            if (prev is null) continue;
            foreach (var key in prev.Selected)
            {
                // A selected value missing from the new options is dropped, so the badge count
                // never counts filters that can no longer match anything.
                if (fresh.Options.Any(o => o.Value == key)) fresh.Selected.Add(key);
            }
        }
    }

    /// <summary>
    /// Counts picked values across all groups, not groups with any pick: two airports plus one type
    /// shows 3.
    /// </summary>
    private int ActiveCount => Groups.Sum(g => g.Selected.Count);

    private async Task ClearAll()
    {
        // Clears the caller's own sets in place; the groups are shared with the caller, so no copy
        // is needed before notifying.
        foreach (var g in Groups) g.Selected.Clear();
        await OnChanged.InvokeAsync();
    }

    /// <summary>A labelled set of multi-select options rendered inside the tile.</summary>
    public class Group
    {
        public required string Label { get; init; }
        public required List<(string Value, string DisplayText)> Options { get; init; }
        public HashSet<string> Selected { get; } = [];
    }
}
