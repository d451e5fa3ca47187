/*
 * Renders the simulator page and runs one session's lifetime in the browser around a single
 * SimulatorUiState shared with the child panels. An entry is taken from the shared simulation
 * service: either a queued host or join entry, or, when none exists, an attempt to resume an
 * existing session. On the first render it reads the user id, loads view preferences, imports four
 * JS modules and gives each the same .NET reference, so script can call the JSInvokable methods.
 * Service events are subscribed only after those modules exist; then it connects, loads static
 * geometry, airport centre and channel selection, and starts peer voice. DisposeAsync removes the
 * subscriptions, hangs up peer voice and disposes the modules and the .NET reference.
 */
using AtcTrainer.Contracts.Airports;
using AtcTrainer.Contracts.Scenarios;
using AtcTrainer.Contracts.Simulation;
using AtcTrainer.Web.Client.Services;
using AtcTrainer.Web.Client.Services.Api;
using AtcTrainer.Web.Client.Shared;
using AtcTrainer.Web.Client.Shared.Simulator;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace AtcTrainer.Web.Client.Pages;

/// <summary>
/// The host route carries the scenario id, and the live route carries none; OnAfterRenderAsync
/// moves a host-route instance onto the live route.
/// </summary>
[Authorize]
[Route("/simulator/host/{ScenarioId:guid}")]
[Route("/simulator/live")]
[Simulator.InteractiveWebAssemblyRenderModeAttribute]
public class Simulator : ComponentBase, IAsyncDisposable
{
    // --- Injections ---
    [Inject] private IToastService Toasts { get; set; } = default!;
    [Inject] private CapacityService Capacity { get; set; } = default!;
    [Inject] private PeerVoiceService PeerVoice { get; set; } = default!;
    [Inject] private ActiveSimulationService Sim { get; set; } = default!;
    [Inject] private IJSRuntime JS { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private IWorldEditorApi WorldClient { get; set; } = default!;

    // --- Parameters ---
    [Parameter] public Guid? ScenarioId { get; set; }

    /// <summary>
    /// Read from the query string and used only on the host route, where it is passed to QueueHost
    /// together with ScenarioId.
    /// </summary>
    [SupplyParameterFromQuery]
    public Guid? AssignmentScenarioId { get; set; }

    /// <summary>
    /// When no authentication state is cascaded, MyUserId is never set, and view preferences load
    /// with whatever MyUserId holds.
    /// </summary>
    [CascadingParameter]
    private Task<AuthenticationState>? AuthStateTask { get; set; }

    // --- Local state (entry details and UI) ---
    private ActiveSimulationService.QueuedEntry? entry;
    /// <summary>
    /// Assigned in OnInitialized, which Blazor runs before the first BuildRenderTree, so the render
    /// code can use it without a null check.
    /// </summary>
    private SimulatorUiState state = null!;

    // --- JS interop references ---
    private IJSObjectReference? toolbarMenuModule;
    /// <summary>
    /// Created once on the first render and shared by all four JS modules; it is disposed last so
    /// the modules can still call back while they are disposed.
    /// </summary>
    private DotNetObjectReference<Simulator>? dotNetRef;
    /// <summary>
    /// Captured during rendering, so it only holds a real element after the first render; this is
    /// why JS setup waits for OnAfterRenderAsync.
    /// </summary>
    private ElementReference simShellElement;

    // --- Child component references ---
    private RadarCanvasHost radarHost = null!;
    private CommsPanel commsPanel = null!;
    /// <summary>
    /// Set by ConnectAsync when there is no queued entry and resume fails; it shows the gate card
    /// instead of starting a session.
    /// </summary>
    private bool noActiveSession;

    private System.Threading.Timer? lockoutTimer;

    // --- Markup ---

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed per call site so the renderer can match frames between
        // renders; they must stay literal constants, not computed values.
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Simulator")));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "<h1 class=\"visually-hidden\">Simulator</h1>");

        // Shown above everything else; the Reload button forces a full page load so the browser
        // fetches the current client.
        if (Sim.ProtocolMismatch)
        {
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "alert alert-error");
            builder.AddAttribute(6, "role", "alert");
            builder.AddAttribute(7, "data-testid", "protocol-mismatch");
            builder.AddMarkupContent(8, "\n        The simulator has been updated and this page is out of date. Please reload the page to continue.\n        ");
            builder.OpenElement(9, "button");
            builder.AddAttribute(10, "type", "button");
            builder.AddAttribute(11, "class", "btn btn-secondary");
            builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ReloadPage));
            builder.AddContent(13, "Reload");
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenComponent<SessionGate>(14);
        builder.AddComponentParameter(15, "Sim", Sim);
        builder.CloseComponent();

        if (noActiveSession)
        {
            builder.AddMarkupContent(16,
                "<div class=\"sim-gate\" role=\"status\" data-testid=\"no-active-session\">" +
                "<div class=\"card sim-gate-card\">" +
                "<h1 class=\"sim-gate-title\">No active session</h1>\n            " +
                "<p class=\"sim-gate-text\">You are not in a simulator session. It may have ended, or you may have left it.</p>\n            " +
                "<a class=\"btn btn-primary\" href=\"/simulation\" data-testid=\"gate-back\">Go to the Simulator page</a>" +
                "</div></div>");
        }

        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "sim-shell");
        // The shell becomes inert, blocking interaction with it, while Sim.Removed is set or
        // Sim.Ask holds a non-default value.
        builder.AddAttribute(19, "inert", Sim.Removed is not null || Sim.Ask != default);
        builder.AddElementReferenceCapture(20, value => simShellElement = value);

        builder.OpenElement(21, "div");
        builder.AddAttribute(22, "class", "radar-panel");
        builder.OpenComponent<SimulatorToolbar>(23);
        builder.AddComponentParameter(24, "State", state);
        builder.CloseComponent();
        builder.OpenComponent<RadarCanvasHost>(25);
        builder.AddComponentParameter(26, "State", state);
        builder.AddComponentReferenceCapture(27, value => radarHost = (RadarCanvasHost)value);
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(28, "aside");
        builder.AddAttribute(29, "class", "console-panel");
        builder.OpenElement(30, "div");
        builder.AddAttribute(31, "class", "panel-title");
        // Read once so the title and FlightPlanPanel see the same aircraft; for a callsign
        // "ABC123" heading to "FIX" the title reads "ABC123 — FIX".
        var selected = state.SelectedAircraft;
        builder.AddContent(32, selected is not null
            ? selected.Callsign + " — " + selected.NextWaypoint
            : "No aircraft selected");
        builder.CloseElement();
        builder.OpenComponent<AtisPanel>(39);
        builder.CloseComponent();
        builder.OpenComponent<FlightPlanPanel>(40);
        builder.AddComponentParameter(41, "SelectedCallsign", selected?.Callsign);
        builder.CloseComponent();
        builder.OpenComponent<NumpadConsole>(33);
        builder.AddComponentParameter(34, "State", state);
        builder.CloseComponent();
        builder.OpenComponent<CommsPanel>(35);
        builder.AddComponentParameter(36, "State", state);
        builder.AddComponentReferenceCapture(37, value => commsPanel = (CommsPanel)value);
        builder.CloseComponent();
        builder.OpenComponent<VoiceCheatsheet>(38);
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// forceLoad bypasses client-side routing and requests the current URI from the server again.
    /// </summary>
    private void ReloadPage() => Nav.NavigateTo(Nav.Uri, forceLoad: true);

    protected override void OnInitialized()
    {
        // On the host route the entry stays null here, because the host request is only queued
        // later in OnAfterRenderAsync.
        entry = ScenarioId.HasValue ? null : Sim.TakeQueuedEntry();

        state = new SimulatorUiState(Sim, Capacity, new ViewPreferencesStore(JS));
        state.PeerVoice = PeerVoice;
        state.Comms.AttachPeerVoice();
        // Unsubscribed in DisposeAsync; the handler marshals to the renderer because Changed can
        // be raised from JS callbacks or timers.
        state.Changed += HandleStateChanged;
    }

    private void HandleStateChanged() => InvokeAsync(StateHasChanged);

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // All module imports, event subscriptions and the connection happen exactly once per
        // instance.
        if (!firstRender)
            return;

        // Hosting by scenario id queues the host request on the shared service and moves to the
        // live route; the router keeps this instance for the live route, so it takes that queued
        // entry here and runs the session.
        if (ScenarioId is { } hostScenarioId)
        {
            Sim.QueueHost(hostScenarioId, AssignmentScenarioId);
            // replace: true swaps the history entry, so going back does not land on the host route
            // and queue a second host request.
            Nav.NavigateTo("/simulator/live", replace: true);
            entry = Sim.TakeQueuedEntry();
        }

        if (AuthStateTask is not null)
        {
            var auth = await AuthStateTask;
            // Uses the standard name-identifier claim type; a missing claim or a value that is not
            // a GUID leaves MyUserId null.
            var userId = auth.User.FindFirst("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier")?.Value;
            state.MyUserId = Guid.TryParse(userId, out var uid) ? uid : null;
        }

        var viewPrefs = await state.ViewStore.LoadAsync(state.MyUserId);
        // Stored preferences replace the view except for ActiveRunwayIds, which keeps the
        // service's current runway selection.
        Sim.SetView(viewPrefs with
        {
            ActiveRunwayIds = Sim.View.ActiveRunwayIds
        });

        // Initialize JS modules that require DOM refs.
        state.ShellElement = simShellElement;
        // Only available now, after the first render has created the radar host component.
        state.CanvasElement = radarHost.Canvas;
        dotNetRef = DotNetObjectReference.Create(this);
        state.RadarModule = await JS.InvokeAsync<IJSObjectReference>("import", "./js/radar.js");
        await state.RadarModule.InvokeVoidAsync("init", state.CanvasElement, dotNetRef);
        state.PttModule = await JS.InvokeAsync<IJSObjectReference>("import", "./js/ptt.js");
        // The PTT and comms modules are bound to buttons owned by the comms panel, which is why
        // commsPanel must already be captured.
        await state.PttModule.InvokeVoidAsync("init", dotNetRef, commsPanel.PttButton);
        state.CommsModule = await JS.InvokeAsync<IJSObjectReference>("import", "./js/comms.js");
        await state.CommsModule.InvokeVoidAsync("init", dotNetRef, commsPanel.ChannelPttButton);
        toolbarMenuModule = await JS.InvokeAsync<IJSObjectReference>("import", "./js/toolbar-menu.js");
        await toolbarMenuModule.InvokeVoidAsync("init", dotNetRef);

        // Subscribing only after the modules are imported means these handlers find RadarModule
        // and CommsModule already set.
        Sim.Changed += HandleSimChanged;
        Capacity.Changed += HandleCapacityChanged;

        // Pushes the initial voice availability; later changes arrive through
        // HandleCapacityChanged.
        await state.CommsModule.InvokeVoidAsync("setVoiceEnabled", state.VoiceAvailable);

        Sim.AnnouncementReceived += HandleAnnouncementReceived;
        Sim.IncomingCallReceived += HandleIncomingCallReceived;
        Sim.JoinRequestReceived += HandleJoinRequestReceived;
        Sim.Entered += HandleEntered;
        // Exposes retry to the child panels; it routes through RetryConnectAsync so the lockout
        // check applies.
        state.RetryConnect = RetryConnectAsync;

        await ConnectAsync();
        await InvokeAsync(StateHasChanged);
        await state.Radar.DrawAsync();
    }

    // --- Connection lifecycle ---

    private async Task ConnectAsync()
    {
        // Cleared so a retry does not keep showing the previous attempt's error.
        state.StartError = null;

        try
        {
            if (entry is not null)
            {
                await Sim.EnsureConnectedAsync(entry.ScenarioId, entry.Code, entry.AssignmentScenarioId);
            }
            else if (!await Sim.TryResumeAsync())
            {
                // Returns before the lockout timer, session setup and peer voice, so nothing else
                // starts without a session.
                noActiveSession = true;
                return;
            }
        }
        catch (Exception ex)
        {
            // A failed join is recorded but does not stop the method: the lockout countdown,
            // session setup and peer voice still run afterward.
            state.StartError = SimulatorUiState.ExtractServerErrorMessage(ex);
        }

        StartLockoutTimer();
        await SetupSessionAsync();
        await StartPeerVoiceAsync();
    }

    private async Task StartPeerVoiceAsync()
    {
        try
        {
            // Any failure here or in route sync is swallowed, so a voice problem never blocks the
            // rest of the session.
            await PeerVoice.StartAsync(state.MyUserId);
            await state.Comms.SyncPeerRouteAsync();
        }
        catch (Exception)
        {
            // Peer voice mesh is best-effort.
        }
    }

    private async Task SetupSessionAsync()
    {
        try
        {
            // Geometry is sent only once the radar module exists and the service knows a scenario;
            // otherwise this step is skipped.
            if (state.RadarModule is not null && Sim.ScenarioId is { } scenarioId)
            {
                await state.RadarModule.InvokeVoidAsync(
                    "setStaticGeometry",
                    state.CanvasElement,
                    Sim.Regions,
                    Sim.Waypoints,
                    Sim.Runways,
                    Sim.GroundLayouts);
            }

            if (Sim.ScenarioId is { } id)
            {
                await LoadAirportCenterAsync(id);
            }

            await state.Comms.EnsureChannelSelectedAsync();
        }
        catch (Exception ex)
        {
            // ??= keeps the first error, such as one from ConnectAsync, rather than overwriting it
            // with a later setup error.
            state.StartError ??= SimulatorUiState.ExtractServerErrorMessage(ex);
        }
    }

    private async Task RetryConnectAsync()
    {
        // Retries are ignored while a join lockout is still counting down.
        if (state.JoinLockoutSeconds > 0)
            return;

        await ConnectAsync();
        await InvokeAsync(StateHasChanged);
        await state.Radar.DrawAsync();
    }

    private void StartLockoutTimer()
    {
        // Any earlier timer is stopped first so retries never leave two timers ticking.
        lockoutTimer?.Dispose();
        lockoutTimer = null;

        if (state.JoinLockoutSeconds <= 0)
            return;

        // Ticks every second on a thread-pool thread and re-renders through InvokeAsync; with a
        // lockout of 3 seconds it renders about three times, then disposes itself once the lockout
        // reads zero.
        lockoutTimer = new System.Threading.Timer(_ =>
        {
            InvokeAsync(StateHasChanged);
            if (state.JoinLockoutSeconds <= 0)
            {
                lockoutTimer?.Dispose();
                lockoutTimer = null;
            }
        }, null, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1));
    }

    // --- Event handlers for Sim service events ---

    private void HandleSimChanged()
    {
        // Renders first, then redraws the radar and makes sure a comms channel is selected against
        // the updated session.
        InvokeAsync(async () =>
        {
            StateHasChanged();
            await state.Radar.DrawAsync();
            await state.Comms.EnsureChannelSelectedAsync();
        });
    }

    private void HandleCapacityChanged()
    {
        InvokeAsync(async () =>
        {
            StateHasChanged();
            // The null check covers capacity changes that arrive before the comms module has been
            // imported.
            if (state.CommsModule is not null)
                await state.CommsModule.InvokeVoidAsync("setVoiceEnabled", state.VoiceAvailable);
        });
    }

    private void HandleAnnouncementReceived(AnnouncementDto announcement)
    {
        InvokeAsync(async () => await state.Comms.OnAnnouncementAsync(announcement));
    }

    private void HandleJoinRequestReceived(JoinRequestDto request)
    {
        // Shown for ten seconds, with the requester's display name as the title and a pointer to
        // the People panel.
        Toasts.Show("Open People to admit or deny.", ToastKind.Info, TimeSpan.FromSeconds(10),
            $"{request.DisplayName} wants to join.");
    }

    private void HandleEntered()
    {
        InvokeAsync(async () =>
        {
            // Entering a session can supply a scenario and geometry that were missing at connect
            // time, so setup is run again before redrawing.
            await SetupSessionAsync();
            StateHasChanged();
            await state.Radar.DrawAsync();
        });
    }

    private void HandleIncomingCallReceived(IncomingCallDto call)
    {
        InvokeAsync(async () => await state.Comms.OnIncomingCallAsync(call));
    }

    private async Task LoadAirportCenterAsync(Guid scenarioId)
    {
        try
        {
            // Both requests are started before either is awaited, so they run concurrently.
            var scenariosTask = WorldClient.GetScenariosAsync();
            var airportsTask = WorldClient.GetAirportsAsync();
            var scenarios = await scenariosTask;
            var scenario = scenarios?.FirstOrDefault(s => s.Id == scenarioId);
            if (scenario is null)
                return;

            var airports = await airportsTask;
            // The first airport in the scenario's area is used; if either lookup finds nothing,
            // the centre stays unchanged.
            var airport = airports?.FirstOrDefault(a => a.AreaId == scenario.AreaId);
            if (airport is null)
                return;

            state.CenterLat = airport.Latitude;
            state.CenterLon = airport.Longitude;
        }
        catch
        {
            // Camera centering is best-effort.
        }
    }

    // --- JS interop callback methods ---

    [JSInvokable]
    public void OnFullscreenChanged(bool active)
    {
        state.IsFullscreen = active;
        StateHasChanged();
    }

    [JSInvokable]
    public async Task OnWheelZoom(int direction)
    {
        // A negative direction zooms in; zero or positive zooms out.
        if (direction < 0) await state.Radar.ZoomIn();
        else await state.Radar.ZoomOut();
        await InvokeAsync(StateHasChanged);
    }

    [JSInvokable]
    public void OnAircraftClicked(string callsign)
    {
        state.SelectAircraft(callsign);
    }

    [JSInvokable]
    public async Task CloseToolbarMenu()
    {
        // Returns early so a click with no menu open causes no re-render.
        if (state.OpenToolbarMenu is null) return;
        state.OpenToolbarMenu = null;
        await InvokeAsync(StateHasChanged);
    }

    [JSInvokable]
    public void OnRadarClicked()
    {
        state.OpenToolbarMenu = null;
        // NotifyChanged raises state.Changed, which re-renders through HandleStateChanged.
        state.NotifyChanged();
    }

    [JSInvokable]
    public void OnToolDeactivated()
    {
        state.ActiveTool = null;
        state.NotifyChanged();
    }

    [JSInvokable]
    public bool IsPttAllowed() => state.Comms.IsPttAllowed();

    [JSInvokable]
    public void OnPttRecordingStarted() => state.Comms.OnPttRecordingStarted();

    [JSInvokable]
    public Task SubmitPttRecordingAsync(byte[] wavAudio) =>
        state.Comms.SubmitPttRecordingAsync(wavAudio);

    [JSInvokable]
    public Task SubmitCommsRecordingAsync(string targetPosition, byte[] wavAudio) =>
        state.Comms.SubmitCommsRecordingAsync(targetPosition, wavAudio);

    // --- Dispose ---

    public async ValueTask DisposeAsync()
    {
        // The timer is stopped first so no tick re-renders a component that is being torn down.
        lockoutTimer?.Dispose();

        Sim.Changed -= HandleSimChanged;
        Capacity.Changed -= HandleCapacityChanged;
        Sim.AnnouncementReceived -= HandleAnnouncementReceived;
        Sim.IncomingCallReceived -= HandleIncomingCallReceived;
        Sim.JoinRequestReceived -= HandleJoinRequestReceived;
        Sim.Entered -= HandleEntered;
        state.Changed -= HandleStateChanged;
        // Peer calls are hung up before the JS modules go, while the comms module still exists.
        await PeerVoice.HangupAllAsync();

        // The radar module's dispose call receives the canvas element it was initialised with.
        await DisposeModuleAsync(state.RadarModule, "dispose", state.CanvasElement);
        await DisposeModuleAsync(state.PttModule, "dispose");
        await DisposeModuleAsync(state.CommsModule, "dispose");
        await DisposeModuleAsync(toolbarMenuModule, "dispose");

        state.Comms.Dispose();

        // Released last because the module dispose calls above may still use it for callbacks.
        dotNetRef?.Dispose();
    }

    /// <summary>
    /// A null module is skipped; a failing dispose call is ignored, and the module reference is
    /// then released with DisposeAsync.
    /// </summary>
    private static async Task DisposeModuleAsync(IJSObjectReference? module, string disposeMethod, params object?[] args)
    {
        if (module is null)
            return;

        try
        {
            await module.InvokeVoidAsync(disposeMethod, args);
        }
        catch
        {
            // The module may already be gone when the circuit shuts down.
        }

        await module.DisposeAsync();
    }

    private sealed class InteractiveWebAssemblyRenderModeAttribute : RenderModeAttribute
    {
        public override IComponentRenderMode Mode => RenderMode.InteractiveWebAssembly;
    }
}
