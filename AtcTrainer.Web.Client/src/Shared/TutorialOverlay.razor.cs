using System.Globalization;
using AtcTrainer.Web.Client.Services;
using AtcTrainer.Web.Client.Tutorial;
using Microsoft.AspNetCore.Components;

namespace AtcTrainer.Web.Client.Shared;

/// <summary>
/// The mounted-once tutorial overlay. Renders nothing when the
/// <see cref="TutorialService"/> isn't running, so it's safe to leave
/// in the layout permanently.
///
/// Subscribes to <see cref="TutorialService.Changed"/> and triggers a
/// re-render on every event so the callout follows the active step
/// across route changes. Cleans up the subscription on dispose.
/// </summary>
public partial class TutorialOverlay : IDisposable
{
    [Inject] private TutorialService Tutorial { get; set; } = default!;

    protected override void OnInitialized()
    {
        Tutorial.Changed += HandleChanged;
    }

    /// <summary>
    /// Starts at -1 so the first Changed event always counts as a new step and resets drag state.
    /// </summary>
    private int _lastStepIndex = -1;

    /// <summary>
    /// Pixel offset the student has dragged the callout to from its
    /// natural anchor position. Resets to zero whenever the step changes
    /// so a fresh step always starts from the auto-placed position.
    /// </summary>
    private double _dragOffsetX;
    private double _dragOffsetY;
    private bool _dragging;
    private double _dragStartMouseX;
    private double _dragStartMouseY;
    private double _dragStartOffsetX;
    private double _dragStartOffsetY;

    /// <summary>
    /// Used only for centred steps, where no measured viewport size is available.
    /// </summary>
    private const double ViewportWidthFallback = 1280;
    private const double ViewportHeightFallback = 800;

    private void HandleChanged()
    {
        // Reset drag offsets when moving to a new step so the callout
        // always starts anchored at the target's natural position.
        if (Tutorial.CurrentIndex != _lastStepIndex)
        {
            _lastStepIndex = Tutorial.CurrentIndex;
            _dragOffsetX = 0;
            _dragOffsetY = 0;
            // Ends any drag in progress so pointer moves from the old step cannot shift the new
            // callout.
            _dragging = false;
        }

        // Force a re-render on the component's context. Tutorial events
        // can fire from non-Blazor code paths (route changes triggered
        // by NavigationManager, the callout button handlers, etc.); the
        // explicit InvokeAsync ensures the dispatcher pumps correctly.
        InvokeAsync(StateHasChanged);
    }

    private void OnDragStart(Microsoft.AspNetCore.Components.Web.PointerEventArgs e)
    {
        _dragging = true;
        _dragStartMouseX = e.ClientX;
        _dragStartMouseY = e.ClientY;
        _dragStartOffsetX = _dragOffsetX;
        _dragStartOffsetY = _dragOffsetY;
    }

    private void OnDragMove(Microsoft.AspNetCore.Components.Web.PointerEventArgs e)
    {
        if (!_dragging)
        {
            return;
        }

        // Offsets come from the start position plus total pointer travel, not per-event deltas, so
        // missed move events cause no drift.
        _dragOffsetX = _dragStartOffsetX + (e.ClientX - _dragStartMouseX);
        _dragOffsetY = _dragStartOffsetY + (e.ClientY - _dragStartMouseY);
    }

    private void OnDragEnd(Microsoft.AspNetCore.Components.Web.PointerEventArgs e)
    {
        // Also fired on pointer leave and cancel, so a release outside the capture layer never
        // leaves the drag stuck on.
        _dragging = false;
    }

    /// <summary>
    /// Computes the closed-form CSS used to position the callout box. The
    /// box sits just below the highlighted target if there's room,
    /// otherwise just above; horizontally it aligns with the target's
    /// left edge but is clamped to stay on-screen. With no target rect
    /// the box centres itself for welcome / wind-down steps. Author
    /// offset percentages and any manual student drag are added on top.
    /// </summary>
    private string CalloutStyle(TutorialStep step, TutorialHighlightResult? rect)
    {
        if (rect is null)
        {
            // Centred modal-style placement, with author offsets and any
            // manual drag adjustment on top.
            double vxCentred = _dragOffsetX + ViewportFraction(step.OffsetX, ViewportWidthFallback);
            // Positive author Y percentages move the callout up, hence the subtraction; the same
            // sign rule applies below the target.
            double vyCentred = _dragOffsetY - ViewportFraction(step.OffsetY, ViewportHeightFallback);
            // With no offset and no drag, emit no style so the CSS class alone centres the box.
            return vxCentred == 0 && vyCentred == 0
                ? string.Empty
                : $"transform: translate(calc(-50% + {Px(vxCentred)}), calc(-50% + {Px(vyCentred)}));";
        }

        double left = rect.Left + _dragOffsetX + ViewportFraction(step.OffsetX, rect.ViewportWidth);
        // Clamp to viewport so the callout doesn't run off the right edge.
        left = Math.Clamp(left, 12, Math.Max(12, rect.ViewportWidth - CalloutWidthPx - 12));

        // Prefer below the target when there's room, else flip above.
        double spaceBelow = rect.ViewportHeight - (rect.Top + rect.Height);
        // Example: viewport 800, target bottom at 600 leaves 200 below, short of 256 needed, so
        // the box goes to target top minus 256, floored at 12.
        double top = spaceBelow >= CalloutHeightEstimatePx + Gap
            ? rect.Top + rect.Height + Gap
            : Math.Max(12, rect.Top - CalloutHeightEstimatePx - Gap);
        // Offsets are applied after the above/below choice, so a drag never flips the callout to
        // the other side.
        top += _dragOffsetY - ViewportFraction(step.OffsetY, rect.ViewportHeight);
        // A 12px floor keeps the header, the only drag handle, reachable even after dragging
        // upward.
        top = Math.Max(12, top);

        // InvariantCulture is mandatory: a German / French / etc. browser
        // emits "266,85px" with a comma decimal separator, which CSS
        // silently rejects and the whole style attribute then fails --
        // the callout snaps back to its unstyled inline position.
        return string.Format(CultureInfo.InvariantCulture,
            "top:{0}px; left:{1}px;", top, left);
    }

    /// <summary>
    /// Converts a percentage offset (treated as a percentage of the given
    /// viewport dimension) into pixels. Null percentages return zero so
    /// the call site can pass nullable author values straight through.
    /// </summary>
    private static double ViewportFraction(double? percent, double viewportSize)
    {
        return (percent ?? 0) / 100.0 * viewportSize;
    }

    /// <summary>
    /// String formatting helper using the invariant culture. Keeps output
    /// stable across page locales (e.g. de-DE wants 1.234,5 instead of
    /// 1234.5, which CSS rejects).
    /// </summary>
    private static string Px(double value) => value.ToString(CultureInfo.InvariantCulture) + "px";

    // Approximate callout footprint, used to decide above/below flip and
    // left-edge clamping before the box has actually laid out.
    private const int CalloutWidthPx = 360;
    private const int CalloutHeightEstimatePx = 200;
    private const int Gap = 56;

    public void Dispose()
    {
        Tutorial.Changed -= HandleChanged;
    }
}
