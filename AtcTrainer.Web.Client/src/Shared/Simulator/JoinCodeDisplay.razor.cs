/*
 * Shows the active simulation's join code masked by default, with a timed reveal button and
 * buttons that copy the code or a join link; it renders nothing while there is no code. Visibility
 * is decided by the revealed flag, the one-shot hide timer and shownFor together. A new code
 * resets the reveal, and a click starts a timer from the simulation's time provider. That timer's
 * callback routes Hide back through InvokeAsync. The component subscribes to Sim.Changed when
 * initialised and must be disposed to unsubscribe and stop the timer. A visually hidden status
 * region announces each outcome to screen readers.
 */
using System.Globalization;
using AtcTrainer.Web.Client.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace AtcTrainer.Web.Client.Shared.Simulator;

public class JoinCodeDisplay : ComponentBase, IDisposable
{
    [Parameter, EditorRequired] public ActiveSimulationService Sim { get; set; } = null!;
    [Parameter] public string? Title { get; set; }
    [Parameter] public string TestId { get; set; } = "join-code";

    // How long a revealed code stays visible before it masks itself again.
    public static readonly TimeSpan RevealFor = TimeSpan.FromSeconds(10);

    private const string Mask = "••••••";

    private bool AlwaysShow => Sim.View.AlwaysShowJoinCode;
    // Mask whenever the global setting is off and the code has not just been
    // revealed - reveal is per-click, never persistent.
    private bool Visible => AlwaysShow || revealed;

    private bool revealed;
    private System.Threading.ITimer? hideTimer;
    private string? shownFor;
    private string status = "";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // With no code the whole group, buttons included, is left out.
        if (Sim.JoinCode is not { } code) return;

        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "join-code-group");

        builder.OpenElement(2, "span");
        builder.AddAttribute(3, "class", "join-code");
        builder.AddAttribute(4, "title", Title);
        builder.AddAttribute(5, "data-testid", TestId);
        builder.AddAttribute(6, "data-masked", Visible ? "false" : "true");
        builder.AddContent(7, "CODE ");
        builder.OpenElement(8, "span");
        builder.AddAttribute(9, "class", "join-code-value");
        builder.AddAttribute(10, "data-testid", TestId + "-value");
        // Hides the bullet characters from screen readers while the value is masked.
        builder.AddAttribute(11, "aria-hidden", Visible ? null : "true");
        builder.AddContent(12, Visible ? code : Mask);
        builder.CloseElement();
        builder.CloseElement();

        // When the view setting always shows the code, the toggle is omitted because revealing
        // would change nothing.
        if (!AlwaysShow)
        {
            builder.OpenElement(13, "button");
            builder.AddAttribute(14, "type", "button");
            builder.AddAttribute(15, "class", "btn btn-sm join-code-btn");
            builder.AddAttribute(16, "data-testid", TestId + "-toggle");
            builder.AddAttribute(17, "aria-pressed", revealed ? "true" : "false");
            builder.AddAttribute(18, "aria-label", revealed ? "Hide join code" : "Join code hidden, press to show");
            builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Toggle));
            builder.AddContent(20, revealed ? "Hide" : "Show");
            builder.CloseElement();
        }

        builder.OpenElement(21, "button");
        builder.AddAttribute(22, "type", "button");
        builder.AddAttribute(23, "class", "btn btn-sm join-code-btn");
        builder.AddAttribute(24, "data-testid", TestId + "-copy-code");
        builder.AddAttribute(25, "aria-label", "Copy join code");
        builder.AddAttribute(26, "title", "Copy the code without showing it");
        builder.AddAttribute(27, "onclick",
            EventCallback.Factory.Create<MouseEventArgs>(this, () => CopyAsync(code, false)));
        builder.AddContent(28, "Copy code");
        builder.CloseElement();
        builder.AddMarkupContent(29, "\n        ");

        builder.OpenElement(30, "button");
        builder.AddAttribute(31, "type", "button");
        builder.AddAttribute(32, "class", "btn btn-sm join-code-btn");
        builder.AddAttribute(33, "data-testid", TestId + "-copy-link");
        builder.AddAttribute(34, "aria-label", "Copy join link");
        builder.AddAttribute(35, "title", "Copy a link that joins this session, without showing the code");
        builder.AddAttribute(36, "onclick",
            EventCallback.Factory.Create<MouseEventArgs>(this, () => CopyAsync(JoinFragment.BuildLink(Nav, code), true)));
        builder.AddContent(37, "Copy link");
        builder.CloseElement();
        builder.AddMarkupContent(38, "\n        ");

        builder.OpenElement(39, "span");
        builder.AddAttribute(40, "class", "visually-hidden");
        builder.AddAttribute(41, "role", "status");
        builder.AddAttribute(42, "aria-live", "polite");
        builder.AddAttribute(43, "data-testid", TestId + "-status");
        builder.AddContent(44, status);
        builder.CloseElement();

        builder.CloseElement();
    }

    protected override void OnParametersSet() => MaskOnNewCode();

    // A different code is a different join link; a code that survived a
    // reconnect or a parameter refresh shows under the user's last choice.
    private void MaskOnNewCode()
    {
        // Traced: if a reconnect keeps code X, shownFor already equals X, so an active reveal and
        // its timer survive. A change to Y, or to null, clears both.
        if (shownFor == Sim.JoinCode) return;
        shownFor = Sim.JoinCode;
        StopTimer();
        revealed = false;
    }

    // The code can appear after the page started and clear when the shared
    // simulation ends.
    protected override void OnInitialized() => Sim.Changed += OnSimChanged;
    /// <summary>
    /// InvokeAsync runs the reset and the re-render on the component's dispatcher, whatever thread
    /// raised Sim.Changed.
    /// </summary>
    private void OnSimChanged() =>
        // Display-only; never touches the code fragment or any simulation state.
        InvokeAsync(() => { MaskOnNewCode(); StateHasChanged(); });

    private void Toggle()
    {
        // Any running timer is stopped first, so hiding or revealing again never leaves an older
        // timer to fire later.
        StopTimer();
        revealed = !revealed;
        status = revealed
            ? $"Join code shown for {RevealFor.TotalSeconds.ToString(CultureInfo.InvariantCulture)} seconds"
            : "Join code hidden";
        if (revealed)
            hideTimer = Sim.Time.CreateTimer(_ => _ = InvokeAsync(Hide), null, RevealFor, System.Threading.Timeout.InfiniteTimeSpan);
    }

    /// <summary>
    /// Hide calls StateHasChanged itself because it runs from the timer, not from an event callback
    /// that re-renders on its own.
    /// </summary>
    private void Hide()
    {
        StopTimer();
        revealed = false;
        status = "Join code hidden";
        StateHasChanged();
    }

    [Inject] private IToastService Toasts { get; set; } = null!;
    [Inject] private NavigationManager Nav { get; set; } = null!;
    [Inject] private IJSRuntime JS { get; set; } = null!;

    private void StopTimer() { hideTimer?.Dispose(); hideTimer = null; }

    // Copying works while masked - the point of the button. A browser
    // without clipboard access (permission denied, no secure context) gets a
    // stable message instead of a console error.
    private async Task CopyAsync(string text, bool link)
    {
        var what = link ? "Join link" : "Join code";
        try
        {
            await JS.InvokeVoidAsync("navigator.clipboard.writeText", text);
            status = $"{what} copied";
            Toasts.Success($"{what} copied");
        }
        catch (Exception ex) when (ex is JSException or InvalidOperationException or JSDisconnectedException or TaskCanceledException)
        {
            status = $"Could not copy the {(link ? "link" : "code")}. Your browser blocked clipboard access.";
            Toasts.Error(status);
        }
    }

    public void Dispose()
    {
        Sim.Changed -= OnSimChanged;
        StopTimer();
    }
}
