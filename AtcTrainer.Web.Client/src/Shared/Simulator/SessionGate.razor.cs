/*
 * Renders the gate screen for a simulation session: a removal notice, a waiting screen with an
 * expiry countdown, or the outcome of a join request. It renders nothing when no request exists.
 * All content is read from the Sim service. The service's Changed event and a one-second timer
 * both re-render through InvokeAsync, and while waiting each tick also asks the service to check
 * expiry. After a render, focus moves to the screen's heading only when the kind of screen has
 * changed. Dispose detaches the event handler and stops the timer.
 */
using AtcTrainer.Web.Client.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace AtcTrainer.Web.Client.Shared.Simulator;

public class SessionGate : ComponentBase, IDisposable
{
    /// <summary>
    /// Written onto every element built here. The raw markup strings in BackLink and the banned
    /// notice repeat the same attribute text, so change them together.
    /// </summary>
    private const string ScopeAttribute = "b-nmes7uij7j";

    /// <summary>
    /// Inserted as raw markup by both the removal and result screens, so it bypasses the builder's
    /// attribute calls.
    /// </summary>
    private const string BackLink =
        "<a class=\"btn btn-primary\" href=\"/simulation\" data-testid=\"gate-back\" b-nmes7uij7j>Back to Simulator</a>";

    private ElementReference heading;
    private ITimer? ticker;
    private bool cancelling;
    /// <summary>
    /// Key of the screen that was last focused. It starts empty, so the first screen with a heading
    /// is always focused.
    /// </summary>
    private string focusedKey = "";

    [Inject] private NavigationManager Nav { get; set; } = null!;

    [Parameter, EditorRequired]
    public ActiveSimulationService Sim { get; set; } = null!;

    // The focus target changes between the removal and waiting screens.
    private string Key => Sim.Removed is null ? Sim.Ask.ToString() : "removed";

    private string Countdown
    {
        get
        {
            int seconds = Sim.AskRemainingSeconds;
            // Splits whole seconds into minutes and zero-padded seconds; for example, 125 gives
            // "2:05" and 59 gives "0:59".
            return $"{seconds / 60}:{seconds % 60:00}";
        }
    }

    private string WaitingText => "Asked to join session " + Sim.AskCode;

    /// <summary>
    /// Any phase not listed falls back to a generic failure title.
    /// </summary>
    private string ResultTitle => Sim.Ask switch
    {
        AskPhase.Denied => "The host declined your request",
        AskPhase.Banned => "You are blocked from this session",
        AskPhase.Expired => "Your request expired",
        _ => "Could not join this session",
    };

    /// <summary>
    /// A null, blank or whitespace-only reason is replaced by a generic message, so the paragraph
    /// is never empty.
    /// </summary>
    private static string RemovedText(Contracts.Simulation.RemovedDto removed)
        => string.IsNullOrWhiteSpace(removed.Reason)
            ? "The host or an instructor removed you from the session."
            : removed.Reason;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // A removal takes precedence: once the service reports one, the ask phase is ignored.
        var removed = Sim.Removed;
        if (removed is not null)
        {
            // Each screen uses its own range of sequence numbers, so the diff treats a switch
            // between screens as different content.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "sim-gate");
            builder.AddAttribute(2, "role", "alert");
            builder.AddAttribute(3, "data-testid", "removed-screen");
            builder.AddAttribute(4, ScopeAttribute);

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "card sim-gate-card");
            builder.AddAttribute(7, ScopeAttribute);

            builder.OpenElement(8, "h1");
            builder.AddAttribute(9, "class", "sim-gate-title");
            builder.AddAttribute(10, "tabindex", "-1");
            builder.AddAttribute(11, ScopeAttribute);
            // Captures the h1 so OnAfterRenderAsync can focus it. Each screen binds its own
            // heading to this same field.
            builder.AddElementReferenceCapture(12, value => heading = value);
            builder.AddContent(13, removed.Banned
                ? "You were blocked from this session"
                : "You were removed from this session");
            builder.CloseElement();

            builder.OpenElement(15, "p");
            builder.AddAttribute(16, "class", "sim-gate-text");
            builder.AddAttribute(17, "data-testid", "removed-reason");
            builder.AddAttribute(18, ScopeAttribute);
            builder.AddContent(19, RemovedText(removed));
            builder.CloseElement();

            // Only a ban adds the note that rejoining is impossible.
            if (removed.Banned)
            {
                builder.AddMarkupContent(20,
                    "<p class=\"sim-gate-text\" b-nmes7uij7j>You cannot join this session again.</p>");
            }

            builder.AddMarkupContent(21, BackLink);

            builder.CloseElement();
            builder.CloseElement();
            // Returns early so no ask screen renders below the removal notice.
            return;
        }

        if (Sim.Ask == AskPhase.Waiting)
        {
            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "sim-gate");
            builder.AddAttribute(24, "role", "status");
            builder.AddAttribute(25, "aria-live", "polite");
            builder.AddAttribute(26, "data-testid", "waiting-screen");
            builder.AddAttribute(27, ScopeAttribute);

            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", "card sim-gate-card");
            builder.AddAttribute(30, ScopeAttribute);

            builder.OpenElement(31, "h1");
            builder.AddAttribute(32, "class", "sim-gate-title");
            builder.AddAttribute(33, "tabindex", "-1");
            builder.AddAttribute(34, ScopeAttribute);
            builder.AddElementReferenceCapture(35, value => heading = value);
            builder.AddContent(36, "Waiting for the host to admit you");
            builder.CloseElement();

            builder.OpenComponent<LoadingSpinner>(38);
            builder.AddComponentParameter(39, "Label", WaitingText);
            builder.CloseComponent();

            builder.OpenElement(41, "p");
            builder.AddAttribute(42, "class", "sim-gate-text field-hint");
            builder.AddAttribute(43, "data-testid", "ask-expiry");
            builder.AddAttribute(44, ScopeAttribute);
            builder.AddContent(45, "Your request expires in ");
            builder.AddContent(46, Countdown);
            builder.AddContent(47, ". You join automatically once the host admits you.");
            builder.CloseElement();

            builder.OpenElement(49, "button");
            builder.AddAttribute(50, "type", "button");
            builder.AddAttribute(51, "class", "btn");
            builder.AddAttribute(52, "data-testid", "cancel-request");
            // Once a cancel has started, the button is disabled so repeated clicks send no further
            // cancel calls.
            builder.AddAttribute(53, "disabled", cancelling);
            builder.AddAttribute(54, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelAsync));
            builder.AddAttribute(55, ScopeAttribute);
            builder.AddContent(56, "Cancel request");
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            return;
        }

        // Any other phase except None is a finished request. None falls through and renders
        // nothing.
        if (Sim.Ask != AskPhase.None)
        {
            builder.OpenElement(57, "div");
            builder.AddAttribute(58, "class", "sim-gate");
            builder.AddAttribute(59, "role", "alert");
            builder.AddAttribute(60, "data-testid", "ask-result-screen");
            builder.AddAttribute(61, ScopeAttribute);

            builder.OpenElement(62, "div");
            builder.AddAttribute(63, "class", "card sim-gate-card");
            builder.AddAttribute(64, ScopeAttribute);

            builder.OpenElement(65, "h1");
            builder.AddAttribute(66, "class", "sim-gate-title");
            builder.AddAttribute(67, "tabindex", "-1");
            builder.AddAttribute(68, ScopeAttribute);
            builder.AddElementReferenceCapture(69, value => heading = value);
            builder.AddContent(70, ResultTitle);
            builder.CloseElement();

            builder.OpenElement(72, "p");
            builder.AddAttribute(73, "class", "sim-gate-text");
            builder.AddAttribute(74, "data-testid", "ask-message");
            builder.AddAttribute(75, ScopeAttribute);
            builder.AddContent(76, Sim.AskMessage);
            builder.CloseElement();

            builder.AddMarkupContent(78, BackLink);

            builder.CloseElement();
            builder.CloseElement();
        }
    }

    protected override void OnInitialized()
    {
        // The handler routes re-rendering through InvokeAsync, so it works whichever thread raises
        // Changed.
        Sim.Changed += OnSimChanged;

        // The timer is made from the service's time source and first fires after one second. Its
        // callback goes through InvokeAsync, and the returned task is not awaited.
        ticker = Sim.Time.CreateTimer(
            _ => InvokeAsync(TickAsync),
            null,
            TimeSpan.FromSeconds(1),
            TimeSpan.FromSeconds(1));
    }

    private void OnSimChanged() => InvokeAsync(StateHasChanged);

    private async Task TickAsync()
    {
        // Outside the waiting phase, ticks do nothing, so the other screens are not re-rendered
        // every second.
        if (Sim.Ask == AskPhase.Waiting)
        {
            // The service decides whether the request has expired. The re-render then shows either
            // the lower countdown or the screen for the new phase.
            await Sim.CheckAskExpiryAsync();
            StateHasChanged();
        }
    }

    private async Task CancelAsync()
    {
        // Set before the first await, so the render that runs while the cancel is pending shows
        // the button disabled. It is never reset.
        cancelling = true;
        await Sim.CancelAskAsync();
        // Runs only after the cancel completes. If CancelAskAsync throws, the page does not
        // navigate and the button stays disabled.
        Nav.NavigateTo("/simulation", forceLoad: false);
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Focus stays on the single h1, but we only pull it there when the
        // screen actually changes.
        string key = Key;
        // On the same screen as before, focus is left alone, so countdown re-renders do not pull
        // focus off the cancel button.
        if (key == focusedKey)
        {
            return;
        }

        focusedKey = key;

        // None renders no heading, so there is nothing to focus. The key is already recorded, so
        // the next screen that appears gets focus.
        if (key == "None")
        {
            return;
        }

        // The listed failures are swallowed because the heading may not be attached or the JS
        // runtime may be unavailable. Focus is best effort and must not break rendering.
        try
        {
            await heading.FocusAsync();
        }
        catch (Exception exception) when (exception is JSException or
            InvalidOperationException or JSDisconnectedException or TaskCanceledException)
        {
        }
    }

    public void Dispose()
    {
        // Unsubscribing keeps the service from calling back into this disposed component.
        // Disposing the timer stops the ticks.
        Sim.Changed -= OnSimChanged;

        ticker?.Dispose();
    }
}
