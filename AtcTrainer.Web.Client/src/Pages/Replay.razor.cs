/*
 * Loads a finished session's replay and score, either from state persisted by the prerender pass
 * or through two concurrent API calls. It then centers the scope on the mean recorded aircraft
 * position and draws one snapshot through the radar.js module. Geometry push and drawing are tried
 * in OnInitializedAsync and again after the first render, because the JS module exists only after
 * rendering and earlier calls return early. Scrubbing, the play loop, zoom and runway toggles
 * change the frame or view and redraw it. The event and finding wheels follow the sim time of the
 * shown frame, and JS calls back through a DotNetObjectReference.
 */
using AtcTrainer.Contracts.Sessions;
using AtcTrainer.Contracts.Simulation;
using AtcTrainer.Web.Client.Services.Api;
using AtcTrainer.Web.Client.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace AtcTrainer.Web.Client.Pages;

/// <summary>
/// Review of a completed run: plays the radar scope back along the persisted snapshots,
/// next to the event feed and the score. It uses the imported radar.js module for zoom/pan
/// and rendering, but only ever draws a chosen snapshot — there is no mutable engine here.
/// </summary>
[Microsoft.AspNetCore.Authorization.Authorize]
[Route("/replay/{SessionId:guid}")]
public partial class Replay : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Zoom snaps between these ranges in NM; for example, from 60, ZoomIn picks 40 and ZoomOut
    /// picks 80.
    /// </summary>
    private static readonly double[] RangeSteps = [0.25, 0.5, 1, 2, 3, 5, 10, 20, 30, 40, 60, 80, 120, 160, 240];

    private SessionReplayDto? replay;
    private SessionScoreDto? score;
    private string? loadError;
    private PersistingComponentStateSubscription persistingSubscription;
    private IJSObjectReference? radarModule;
    private IJSObjectReference? toolbarMenuModule;
    private DotNetObjectReference<Replay>? dotNetRef;
    private ElementReference canvasElement;

    /// <summary>
    /// Index into replay.Snapshots; a scrub can set it out of range, so every reader clamps it
    /// before indexing.
    /// </summary>
    private int frameIndex;
    private bool playing;
    private PeriodicTimer? playTimer;
    private CancellationTokenSource? playCts;
    private string? activeTool;
    private readonly HashSet<Guid> activeRunwayIds = [];
    private string? openToolbarMenu;
    private double centerLat;
    private double centerLon;
    /// <summary>
    /// Starting range, restored by ResetViewAsync.
    /// </summary>
    private double rangeNm = 60;
    /// <summary>
    /// Console width in pixels, changed only by the splitter drag and kept within the min/max
    /// constants below.
    /// </summary>
    private double consoleWidthPx = 320;
    private const double MinConsoleWidthPx = 260;
    private const double MaxConsoleWidthPx = 480;
    private bool splitterDragging;
    private double splitterDragStartMouseX;
    private double splitterDragStartWidth;

    [Parameter]
    public Guid SessionId { get; set; }

    [Inject]
    private PersistentComponentState ApplicationState { get; set; } = default!;

    [Inject]
    private IJSRuntime JS { get; set; } = default!;

    [Inject]
    private ISessionsApi SessionsClient { get; set; } = default!;

    /// <summary>
    /// Keeps the pointer X and width at drag start so each move is measured from there instead of
    /// summing per-event deltas.
    /// </summary>
    private void OnSplitterDragStart(PointerEventArgs e)
    {
        splitterDragging = true;
        splitterDragStartMouseX = e.ClientX;
        splitterDragStartWidth = consoleWidthPx;
    }

    private void OnSplitterDragMove(PointerEventArgs e)
    {
        if (!splitterDragging)
        {
            return;
        }

        // Moving right shrinks the console: from 320px, +50px gives 270; +100px would give 220,
        // clamped up to 260.
        double deltaPx = e.ClientX - splitterDragStartMouseX;
        consoleWidthPx = Math.Clamp(
            splitterDragStartWidth - deltaPx,
            MinConsoleWidthPx,
            MaxConsoleWidthPx);
    }

    private void OnSplitterDragEnd(PointerEventArgs e) => splitterDragging = false;

    /// <summary>
    /// Clamping keeps an out-of-range frameIndex from throwing; with no snapshots the time is 0.
    /// </summary>
    private double CurrentSimTime => replay is { Snapshots.Count: > 0 } r
        ? r.Snapshots[Math.Clamp(frameIndex, 0, r.Snapshots.Count - 1)].SimTime
        : 0;

    private SimEventSummaryDto? CurrentEvent
    {
        get
        {
            if (replay is not { Events.Count: > 0 })
            {
                return null;
            }

            // Last event at or before the current time; before the first event, i is -1 and the
            // first event is used, so a row is always highlighted.
            int i = replay.Events.FindLastIndex(e => e.SimTime <= CurrentSimTime);
            return replay.Events[Math.Max(i, 0)];
        }
    }

    // The whole Events list stays in the DOM (the wheel is overflow:hidden — cheap enough for
    // a replay), and just scrolls by translating its track so the row nearest the current sim
    // time sits in the middle slot of a fixed 7-row viewport.
    private const int EventWheelVisibleRows = 7;
    private const int EventWheelRowHeightPx = 32;

    private double TrackOffsetPx
    {
        get
        {
            if (CurrentEvent is not { } current)
            {
                return 0;
            }

            int i = replay!.Events.IndexOf(current);
            // Example: the current event at index 5 gives -(5-3)*32 = -64px, showing rows 2 to 8
            // with 5 in the middle; index 0 gives +96px.
            const int centerSlot = (EventWheelVisibleRows - 1) / 2; // 3 (rows above the middle)
            return -(i - centerSlot) * EventWheelRowHeightPx;
        }
    }

    private FindingDto? CurrentFinding
    {
        get
        {
            if (score is not { Findings.Count: > 0 })
            {
                return null;
            }

            // Same fallback as CurrentEvent: before the first finding, the first finding is shown.
            int i = score.Findings.FindLastIndex(f => f.SimTime <= CurrentSimTime);
            return score.Findings[Math.Max(i, 0)];
        }
    }

    private double FindingWheelTrackOffsetPx
    {
        get
        {
            if (CurrentFinding is not { } current)
            {
                return 0;
            }

            int i = score!.Findings.IndexOf(current);
            const int CenterSlot = (EventWheelVisibleRows - 1) / 2;
            return -(i - CenterSlot) * EventWheelRowHeightPx;
        }
    }

    /// <summary>
    /// Filters by distance from centerLat/centerLon, which are only set on load here; panning
    /// happens inside radar.js and does not move this center.
    /// </summary>
    private IEnumerable<IGrouping<string, RunwaySnapshotDto>> NearbyRunwaysByAirport =>
        (replay?.Runways ?? [])
            .Where(rw => DistanceNm(centerLat, centerLon, rw.AirportLat, rw.AirportLon) <= rangeNm)
            .GroupBy(rw => rw.AirportIcao)
            .OrderBy(g => g.Key);

    /// <summary>
    /// Flat approximation: one degree of latitude is 60 NM, and longitude is scaled by cos of the
    /// first latitude, so 1° of longitude at 60°N counts as 30 NM.
    /// </summary>
    private static double DistanceNm(double lat1, double lon1, double lat2, double lon2)
    {
        const double NmPerDegLat = 60.0;
        double latRad = lat1 * Math.PI / 180;
        double dLatNm = (lat2 - lat1) * NmPerDegLat;
        double dLonNm = (lon2 - lon1) * NmPerDegLat * Math.Cos(latRad);
        return Math.Sqrt(dLatNm * dLatNm + dLonNm * dLonNm);
    }

    protected override async Task OnInitializedAsync()
    {
        // Registered before restoring so data fetched during prerendering gets written into the
        // page state for the interactive pass.
        persistingSubscription = ApplicationState.RegisterOnPersisting(PersistLoadedState);
        // On the interactive pass after prerender, the persisted data is used instead of fetching
        // it a second time.
        if (TryRestoreFromPersistedState())
        {
            List<AircraftSnapshotDto> legStates =
                replay?.Snapshots.SelectMany(s => s.Aircraft).ToList() ?? [];
            if (legStates.Count > 0)
            {
                centerLat = legStates.Average(a => a.Lat);
                centerLon = legStates.Average(a => a.Lon);
            }

            await ApplyStaticGeometryAsync();
            await DrawFrameAsync();
            return;
        }

        try
        {
            // Both requests start before either is awaited, so they run concurrently; a failure in
            // either sets loadError and skips drawing.
            Task<SessionReplayDto> replayTask = SessionsClient.GetReplayAsync(SessionId);
            Task<SessionScoreDto> scoreTask = SessionsClient.GetScoreAsync(SessionId);
            replay = await replayTask;
            score = await scoreTask;
        }
        catch (Exception ex)
        {
            loadError = "Could not load replay: " + ApiProblem.Describe(ex);
            return;
        }

        // Averages every aircraft position across all snapshots, so an aircraft weighs by how many
        // frames it appears in; with no aircraft the center stays at 0,0.
        List<AircraftSnapshotDto> state =
            replay?.Snapshots.SelectMany(s => s.Aircraft).ToList() ?? [];
        if (state.Count > 0)
        {
            centerLat = state.Average(a => a.Lat);
            centerLon = state.Average(a => a.Lon);
        }

        await ApplyStaticGeometryAsync();
        await DrawFrameAsync();
    }

    private bool TryRestoreFromPersistedState()
    {
        // Keys pair the field name with the session id, matching PersistLoadedState; both entries
        // must be present, or the page falls back to the API.
        if (ApplicationState.TryTakeFromJson(
                $"{nameof(replay)}:{SessionId}", out SessionReplayDto? persistedReplay) &&
            ApplicationState.TryTakeFromJson(
                $"{nameof(score)}:{SessionId}", out SessionScoreDto? persistedScore))
        {
            replay = persistedReplay;
            score = persistedScore;
            return true;
        }

        return false;
    }

    private Task PersistLoadedState()
    {
        // Nothing is persisted after a failed load, so the next render fetches again.
        if (replay is null || score is null)
        {
            return Task.CompletedTask;
        }

        ApplicationState.PersistAsJson($"{nameof(replay)}:{SessionId}", replay);
        ApplicationState.PersistAsJson($"{nameof(score)}:{SessionId}", score);
        return Task.CompletedTask;
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender)
        {
            return;
        }

        // The canvas ElementReference is usable only after the first render; geometry and the
        // frame are sent again here because the earlier calls returned without a module.
        radarModule = await JS.InvokeAsync<IJSObjectReference>("import", "./js/radar.js");
        dotNetRef = DotNetObjectReference.Create(this);
        await radarModule.InvokeVoidAsync("init", canvasElement, dotNetRef);
        toolbarMenuModule = await JS.InvokeAsync<IJSObjectReference>("import", "./js/toolbar-menu.js");
        await toolbarMenuModule.InvokeVoidAsync("init", dotNetRef);
        await ApplyStaticGeometryAsync();
        await DrawFrameAsync();
    }

    /// <summary>
    /// Called from toolbar-menu.js; re-renders only when a menu was actually open.
    /// </summary>
    [JSInvokable]
    public async Task CloseToolbarMenu()
    {
        if (openToolbarMenu is null)
        {
            return;
        }

        openToolbarMenu = null;
        await InvokeAsync(StateHasChanged);
    }

    [JSInvokable]
    public void OnRadarClicked()
    {
        openToolbarMenu = null;
        // JS callbacks can arrive outside the renderer's context, so StateHasChanged goes through
        // InvokeAsync, not awaited because the method is void.
        _ = InvokeAsync(StateHasChanged);
    }

    [JSInvokable]
    public void OnToolDeactivated()
    {
        activeTool = null;
        _ = InvokeAsync(StateHasChanged);
    }

    [JSInvokable]
    public void OnAircraftClicked(string callsign)
    {
        // nothing to do — no mutable state in a replay
    }

    /// <summary>Leg-static geometry (runway lines, waypoints, ground-lighting layouts) doesn't
    /// change during a run, only which radar airports' runways are active does — so this pushes
    /// it once on page load instead of re-sending it with every single frame draw.</summary>
    private async Task ApplyStaticGeometryAsync()
    {
        if (radarModule is null || replay is null)
        {
            return;
        }

        await radarModule.InvokeVoidAsync("setStaticGeometry",
            canvasElement, replay.Regions, replay.Waypoints, replay.Runways, replay.GroundLayouts);
    }

    private async Task DrawFrameAsync()
    {
        if (radarModule is null || replay is not { Snapshots.Count: > 0 })
        {
            return;
        }

        SimulationSnapshotDto snap = replay.Snapshots[Math.Clamp(frameIndex, 0, replay.Snapshots.Count - 1)];
        // Only the snapshot, center, range and active runway set vary between draws; the remaining
        // positional arguments are constant for replay.
        await radarModule.InvokeVoidAsync("draw",
            canvasElement, snap, centerLat, centerLon, rangeNm,
            null, Array.Empty<string>(), activeRunwayIds.ToArray(), false, true, 13, false, 120, null);
    }

    private async Task ZoomIn()
    {
        // Largest step below the current range; at 0.25 nothing is smaller, the default 0.25
        // equals the range, and no redraw happens.
        double next = RangeSteps.Where(r => r < rangeNm).DefaultIfEmpty(RangeSteps[0]).Max();
        if (next == rangeNm)
        {
            return;
        }

        rangeNm = next;
        await DrawFrameAsync();
    }

    private async Task ZoomOut()
    {
        // Smallest step above the current range; at 240 the default equals the range and the
        // method returns.
        double next = RangeSteps.Where(r => r > rangeNm).DefaultIfEmpty(RangeSteps[^1]).Min();
        if (next == rangeNm)
        {
            return;
        }

        rangeNm = next;
        await DrawFrameAsync();
    }

    [JSInvokable]
    public async Task OnWheelZoom(int direction)
    {
        // Negative wheel direction zooms in, anything else zooms out.
        if (direction < 0)
        {
            await ZoomIn();
        }
        else
        {
            await ZoomOut();
        }

        await InvokeAsync(StateHasChanged);
    }

    private async Task ResetViewAsync()
    {
        // Resets the range here and the pan/zoom inside radar.js; centerLat/centerLon are left as
        // loaded.
        rangeNm = 60;
        if (radarModule is not null)
        {
            await radarModule.InvokeVoidAsync("resetView", canvasElement);
        }

        await DrawFrameAsync();
    }

    private async Task PanAsync(double dLon, double dLat)
    {
        if (radarModule is null)
        {
            return;
        }

        // One press moves 15% of the range: at 60 NM that is 9 NM, multiplied by the direction
        // values.
        double stepNm = rangeNm * 0.15;
        await radarModule.InvokeVoidAsync("panBy",
            canvasElement, dLon * stepNm, dLat * stepNm);
    }

    private void ToggleToolbarMenu(string menu)
        => openToolbarMenu = openToolbarMenu == menu ? null : menu;

    private async Task SetToolAsync(string tool)
    {
        if (radarModule is null)
        {
            return;
        }

        // Choosing the active tool again clears it; both modes are always sent, so at most one
        // stays on.
        activeTool = activeTool == tool ? null : tool;
        await radarModule.InvokeVoidAsync("setMeasureMode", canvasElement, activeTool == "Distance");
        await radarModule.InvokeVoidAsync("setCircleMode", canvasElement, activeTool == "Circle");
    }

    private async Task ToggleRunwayActiveAsync(Guid runwayId)
    {
        // Remove returns false when the id was absent, so one lookup decides whether to add it.
        if (!activeRunwayIds.Remove(runwayId))
        {
            activeRunwayIds.Add(runwayId);
        }

        await DrawFrameAsync();
    }

    private async Task OnScrub(ChangeEventArgs e)
    {
        // Playback stops first so the loop cannot overwrite the chosen frame; a non-numeric value
        // keeps the current frame.
        StopPlay();
        frameIndex = int.TryParse(e.Value?.ToString(), out int v) ? v : frameIndex;
        await DrawFrameAsync();
    }

    private void TogglePlay()
    {
        if (playing)
        {
            StopPlay();
            return;
        }

        StartPlay();
    }

    private void StartPlay()
    {
        // At least two snapshots are needed for there to be a frame to step to.
        if (replay is not { Snapshots.Count: > 1 })
        {
            return;
        }

        playing = true;
        playCts = new CancellationTokenSource();
        playTimer = new PeriodicTimer(TimeSpan.FromMilliseconds(400));
        // The loop runs without being awaited; it ends by cancellation from StopPlay or on
        // reaching the last frame.
        _ = PlayLoopAsync(playCts.Token);
    }

    /// <summary>Steps one frame every 400ms until the user pauses or the run ends.</summary>
    private async Task PlayLoopAsync(CancellationToken ct)
    {
        try
        {
            // A cancelled token throws OperationCanceledException, caught below; if play starts on
            // the last frame, the first tick breaks out.
            while (playTimer is not null && await playTimer.WaitForNextTickAsync(ct))
            {
                if (replay is null || frameIndex >= replay.Snapshots.Count - 1)
                {
                    break;
                }

                frameIndex++;
                await DrawFrameAsync();
                await InvokeAsync(StateHasChanged);
            }
        }
        catch (OperationCanceledException)
        {
        }
        finally
        {
            // Runs however the loop ended, so the play button state always resets.
            playing = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    private void StopPlay()
    {
        // Cancels before disposing so the pending WaitForNextTickAsync completes.
        playCts?.Cancel();
        playCts?.Dispose();
        playCts = null;
        playTimer?.Dispose();
        playTimer = null;
        playing = false;
    }

    private static string FormatClock(double simTimeSeconds)
    {
        TimeSpan t = TimeSpan.FromSeconds(simTimeSeconds);
        // Minutes come from TotalMinutes so runs over an hour do not wrap: 4505 seconds shows as
        // 75:05.
        return $"{(int)t.TotalMinutes:00}:{t.Seconds:00}";
    }

    public async ValueTask DisposeAsync()
    {
        // Playback is stopped first so the loop does not draw into a module that is being
        // disposed.
        StopPlay();

        if (radarModule is not null)
        {
            try
            {
                // The JS call can fail once the circuit is gone; the module handle is still
                // disposed afterwards.
                await radarModule.InvokeVoidAsync("dispose", canvasElement);
            }
            catch
            {
                // circuit gone
            }

            await radarModule.DisposeAsync();
        }

        if (toolbarMenuModule is not null)
        {
            try
            {
                await toolbarMenuModule.InvokeVoidAsync("dispose");
            }
            catch
            {
                // circuit gone
            }

            await toolbarMenuModule.DisposeAsync();
        }

        // Released after both modules so JS no longer holds a live callback target.
        dotNetRef?.Dispose();
        persistingSubscription.Dispose();
    }
}
