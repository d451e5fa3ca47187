using AtcTrainer.Contracts.Scenarios;
using AtcTrainer.Web.Client.Services;
using AtcTrainer.Web.Client.Services.Api;
using AtcTrainer.Web.Client.Shared;
using AtcTrainer.Web.Client.Shared.Simulation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace AtcTrainer.Web.Client.Pages;

public partial class Simulation : IDisposable
{
    [Inject] PersistentComponentState ApplicationState { get; set; } = default!;
    [Inject] IJSRuntime JS { get; set; } = default!;
    [Inject] NavigationManager Nav { get; set; } = default!;
    [Inject] IWorldEditorApi WorldClient { get; set; } = default!;
    [Inject] IAccountApi AccountClient { get; set; } = default!;

    /// <summary>
    /// Every scenario the user can host, including the built-ins.
    /// </summary>
    List<ScenarioDto>? scenarios;
    string? loadError;

    /// <summary>Free-typed filter over the scenario rail.</summary>
    string filterText = "";

    /// <summary>Whether the join affordance is the selected right-pane item.</summary>
    bool joinSelected;

    /// <summary>A join code pre-filled from an invite link.</summary>
    string? initialJoinCode;

    Guid? selectedId;

    /// <summary>
    /// True once the controller has explicitly picked an item. While false the
    /// page is presenting a default pick.
    /// </summary>
    bool userPicked;

    /// <summary>
    /// The built-ins toggle from the user's account settings. Changing it is a
    /// world editor concern: this page only reads it.
    /// </summary>
    bool showBuiltIns = true;

    /// <summary>
    /// Registered in <see cref="OnInitializedAsync"/>; persists the loaded data
    /// so the interactive render does not load it again.
    /// </summary>
    PersistingComponentStateSubscription persistingSubscription;

    /// <summary>
    /// When scenarios is still null, this yields an empty list, not a null one. ShowJoin checks
    /// scenarios separately, so the loading state does not force the join card.
    /// </summary>
    List<ScenarioDto> VisibleScenarios => (scenarios ?? [])
        .Where(s => showBuiltIns || !s.IsBuiltIn)
        .ToList();

    List<ScenarioDto> FilteredScenarios => VisibleScenarios
        .Where(s => string.IsNullOrWhiteSpace(filterText)
            || s.Name.Contains(filterText.Trim(), StringComparison.OrdinalIgnoreCase)
            || s.AreaName.Contains(filterText.Trim(), StringComparison.OrdinalIgnoreCase))
        .ToList();

    /// <summary>
    /// If the remembered id has been filtered out, the selection falls back to the first match. It
    /// is null only when nothing matches the filter.
    /// </summary>
    ScenarioDto? Selected => FilteredScenarios.FirstOrDefault(s => s.Id == selectedId)
        ?? FilteredScenarios.FirstOrDefault();

    /// <summary>
    /// Show the join card when the controller explicitly picked it, or when they
    /// have no scenarios to show (an invite link or a code is then the entire
    /// point).
    /// </summary>
    bool ShowJoin => joinSelected || (scenarios is not null && VisibleScenarios.Count == 0);

    void Pick(ScenarioDto s)
    {
        selectedId = s.Id;
        joinSelected = false;
        // Picking a scenario clears the invite code, so returning to the join card later starts
        // with an empty field.
        initialJoinCode = null;
        userPicked = true;
    }

    void PickJoin()
    {
        joinSelected = true;
        userPicked = true;
    }

    void OnFilterChanged(ChangeEventArgs e) => filterText = e.Value?.ToString() ?? "";

    static string TrafficLoad(ScenarioDto s)
    {
        int perHour = ScenarioSummary.AircraftPerHour(s);
        // A zero rate gets its own wording rather than "About 0 aircraft per hour".
        return perHour != 0 ? $"About {perHour} aircraft per hour" : "No scheduled traffic";
    }

    static string FlowText(ScenarioDto s, Contracts.Enums.FlowType type)
    {
        int count = ScenarioSummary.Flows(s, type);
        // For example, 1 gives "1 flow", 3 gives "3 flows", and 0 gives "None".
        return count != 0 ? $"{count} flow{(count == 1 ? "" : "s")}" : "None";
    }

    protected override async Task OnInitializedAsync()
    {
        persistingSubscription = ApplicationState.RegisterOnPersisting(() =>
        {
            if (scenarios is not null)
            {
                ApplicationState.PersistAsJson("scenarios", scenarios);
            }
            ApplicationState.PersistAsJson("showBuiltIns", showBuiltIns);
            return Task.CompletedTask;
        });

        // Both keys must be present to skip loading. If only one was persisted, both loads run
        // again, so the scenarios and the built-ins toggle always come from the same source.
        if (ApplicationState.TryTakeFromJson<List<ScenarioDto>>("scenarios", out var restoredScenarios)
            && ApplicationState.TryTakeFromJson<bool>("showBuiltIns", out var restoredShowBuiltIns))
        {
            scenarios = restoredScenarios;
            showBuiltIns = restoredShowBuiltIns;
            return;
        }

        // The two loads run concurrently and each one catches its own failure. If both fail,
        // loadError holds whichever message was written last.
        await Task.WhenAll(LoadScenariosAsync(), LoadMeAsync());
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Runs once per component instance, after the first render, because the JS interop calls
        // below (the storage reads, the module import) cannot run during prerender.
        if (!firstRender) return;

        // An invite link's code is either in the URL fragment or, when the login
        // redirect dropped the fragment, in session storage.
        string? code;
        var found = JoinFragment.TryRead(new Uri(Nav.Uri).Fragment, out code);
        if (!found)
        {
            try
            {
                var stored = await JS.InvokeAsync<string?>("sessionStorage.getItem", "atc.pendingJoin");
                if (stored is not null)
                {
                    // The stored code is removed before it is parsed, so an unparsable value is
                    // discarded and not retried on every visit.
                    await JS.InvokeVoidAsync("sessionStorage.removeItem", "atc.pendingJoin");
                    found = JoinFragment.TryReadCode(stored, out code);
                }
            }
            catch (Exception e) when (e is JSException or InvalidOperationException or JSDisconnectedException)
            {
                // No storage in prerender, or the browser blocks it: skip.
            }
        }

        if (found)
        {
            initialJoinCode = code;
            joinSelected = true;
            userPicked = true;

            // The fragment is read again here. A code that came from session storage leaves the
            // URL unchanged, so the navigation only happens when the fragment was non-empty.
            if (new Uri(Nav.Uri).Fragment.Length > 0)
            {
                // Keeps the join code out of the URL bar and browser history.
                Nav.NavigateTo("/simulation", replace: true);
            }

            // This rerender is needed because OnAfterRenderAsync does not trigger one, and the
            // join card would otherwise keep its old state until the next event.
            StateHasChanged();
        }

        // Lets invite-landing.js reload the page when a join fragment arrives.
        try
        {
            var module = await JS.InvokeAsync<Microsoft.JSInterop.IJSObjectReference>("import", "./js/invite-landing.js");
            await module.InvokeVoidAsync("reloadOnJoinFragment");
        }
        catch (Exception e) when (e is JSException or InvalidOperationException or JSDisconnectedException)
        {
            // No JS runtime (prerender) or the browser blocks scripts: skip.
        }
    }

    public void Dispose() => persistingSubscription.Dispose();

    async Task LoadScenariosAsync()
    {
        try
        {
            scenarios = await WorldClient.GetScenariosAsync();
        }
        catch (Exception e)
        {
            loadError = "Could not load scenarios: " + ApiProblem.Describe(e);
        }

        // This call is needed because the load is awaited inside Task.WhenAll, and the scenarios
        // should render as soon as they arrive.
        StateHasChanged();
    }

    async Task LoadMeAsync()
    {
        try
        {
            var me = await AccountClient.GetMeAsync();
            // A null account result falls back to showing the built-ins.
            showBuiltIns = me?.ShowBuiltIns ?? true;
        }
        catch (Exception e)
        {
            loadError = "Could not load your account settings: " + ApiProblem.Describe(e);
        }
    }
}
