/*
 * Steps through an ordered list of tutorial steps. For each step it navigates to the step's route
 * if needed, asks a lazily imported JS module to highlight the target, and raises Changed so the
 * UI re-renders. A step with an IsComplete check is handled in one of three ways: it advances at
 * once if the check already holds, it watches the simulation's Changed event until the check
 * holds, or, when reached by going back, it waits for a manual advance. Finishing or skipping
 * clears the highlight and reports to the account API that the tutorial was seen.
 */
using AtcTrainer.Contracts.Simulation;
using AtcTrainer.Web.Client.Services;
using AtcTrainer.Web.Client.Services.Api;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace AtcTrainer.Web.Client.Tutorial;

/// <summary>
/// Drives the walkthrough one step at a time. A step with an IsComplete condition either advances itself
/// once the condition holds or, when reached by going back, waits for a manual advance.
/// </summary>
public class TutorialService
{
    private readonly NavigationManager _nav;
    private readonly IAccountApi _account;
    private readonly IJSRuntime _js;
    private readonly ActiveSimulationService _sim;
    private IJSObjectReference? _module;
    /// <summary>
    /// Records whether OnSimChangedDuringLiveCondition is subscribed to _sim.Changed, so
    /// StopWatchingLiveCondition unsubscribes only once.
    /// </summary>
    private bool _watchingLiveCondition;
    private DotNetObjectReference<TutorialService>? _selfRef;

    public TutorialService(
        NavigationManager nav,
        IAccountApi account,
        IJSRuntime js,
        ActiveSimulationService sim)
    {
        _nav = nav;
        _account = account;
        _js = js;
        _sim = sim;
        Steps = Array.Empty<TutorialStep>();
    }

    public IReadOnlyList<TutorialStep> Steps { get; private set; }
    public int CurrentIndex { get; private set; }
    public bool IsActive { get; private set; }
    public TutorialHighlightResult? CurrentTargetRect { get; private set; }
    public bool AwaitingManualAdvance { get; private set; }
    /// <summary>
    /// Null when the tutorial is inactive or the index is past the end, so callers never index an
    /// empty or finished list.
    /// </summary>
    public TutorialStep? CurrentStep => IsActive && CurrentIndex < Steps.Count ? Steps[CurrentIndex] : null;
    public event Action? Changed;

    public async Task StartAsync(List<TutorialStep> steps)
    {
        Steps = steps;
        CurrentIndex = 0;
        // An empty list leaves the tutorial inactive, so ShowCurrentStepAsync returns before
        // touching the JS module.
        IsActive = steps.Count > 0;
        await ShowCurrentStepAsync();
    }

    public Task NextAsync()
    {
        if (!IsActive)
            return Task.CompletedTask;
        // On the last step, Next finishes instead of advancing; with 3 steps, index 2 calls
        // FinishAsync.
        if (CurrentIndex < Steps.Count - 1)
            return AdvanceAsync(CurrentIndex + 1);
        return FinishAsync();
    }

    public Task PreviousAsync()
    {
        if (!IsActive || CurrentIndex <= 0)
            return Task.CompletedTask;
        return AdvanceAsync(CurrentIndex - 1, viaPrevious: true);
    }

    public Task SkipAsync() => FinishAsync();

    private async Task AdvanceAsync(int index, bool viaPrevious = false)
    {
        CurrentIndex = index;
        await ShowCurrentStepAsync(viaPrevious);
    }

    private async Task FinishAsync()
    {
        // Unsubscribing first stops the simulation handler from driving a tutorial that is
        // closing.
        StopWatchingLiveCondition();
        IsActive = false;
        CurrentTargetRect = null;
        var module = await EnsureModuleAsync();
        await module.InvokeVoidAsync("clear");
        Changed?.Invoke();
        // The UI is cleared and notified before this call, so a failed response throws after the
        // tutorial has already closed locally.
        var resp = await _account.MarkTutorialSeenAsync();
        resp.EnsureSuccessStatusCode();
    }

    private async Task ShowCurrentStepAsync(bool viaPrevious = false)
    {
        // Dropping the previous step's subscription keeps at most one step's condition watched at
        // a time.
        StopWatchingLiveCondition();
        AwaitingManualAdvance = false;
        var step = CurrentStep;
        if (step is null)
            return;

        // Only the path part of the current URI is compared, so a query string alone does not
        // trigger navigation.
        if (step.Route is not null && new Uri(_nav.Uri).AbsolutePath != step.Route)
            _nav.NavigateTo(step.Route);

        var module = await EnsureModuleAsync();
        if (step.Selector == TutorialStep.AircraftHighlightSentinel)
        {
            CurrentTargetRect = await module.InvokeAsync<TutorialHighlightResult>("highlight", (object?)null);
            // With no snapshot or no aircraft, null is passed as the callsign.
            var target = _sim.LatestSnapshot?.Aircraft.FirstOrDefault()?.Callsign;
            await module.InvokeVoidAsync("setAircraftHighlight", target);
        }
        else
        {
            await module.InvokeVoidAsync("clearAircraftHighlight");
            CurrentTargetRect = await module.InvokeAsync<TutorialHighlightResult>("highlight", step.Selector);
        }

        if (step.IsComplete is not null)
        {
            if (viaPrevious)
            {
                // Going back to a step whose condition still holds would otherwise skip straight
                // forward again.
                AwaitingManualAdvance = true;
            }
            else if (step.IsComplete(_sim))
            {
                // Already satisfied, so the step advances at once. Returning here skips this
                // step's Changed, because the next step, or FinishAsync, raises its own.
                await NextAsync();
                return;
            }
            else
            {
                _watchingLiveCondition = true;
                _sim.Changed += OnSimChangedDuringLiveCondition;
            }
        }

        Changed?.Invoke();
    }

    [JSInvokable]
    public void UpdateTargetRect(TutorialHighlightResult rect)
    {
        CurrentTargetRect = rect;
        Changed?.Invoke();
    }

    private void OnSimChangedDuringLiveCondition()
    {
        // The advance is fire-and-forget. NextAsync reaches ShowCurrentStepAsync or FinishAsync,
        // and both unsubscribe this handler first.
        if (CurrentStep?.IsComplete?.Invoke(_sim) == true)
            _ = NextAsync();
    }

    private void StopWatchingLiveCondition()
    {
        if (!_watchingLiveCondition)
            return;
        _sim.Changed -= OnSimChangedDuringLiveCondition;
        _watchingLiveCondition = false;
    }

    private async Task<IJSObjectReference> EnsureModuleAsync()
    {
        // The module is imported once and cached. The first import also hands JS a reference to
        // this service so it can call UpdateTargetRect.
        if (_module is not null)
            return _module;
        _module = await _js.InvokeAsync<IJSObjectReference>("import", "./js/tutorial.js");
        _selfRef = DotNetObjectReference.Create(this);
        await _module.InvokeVoidAsync("setDotNetHelper", _selfRef);
        return _module;
    }
}
