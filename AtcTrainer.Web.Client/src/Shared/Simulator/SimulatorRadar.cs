/*
 * Drives the radar canvas through a JS module held in the shared SimulatorUiState. Zoom and reset
 * change RangeNm in that state, notify listeners, then redraw by passing the snapshot and the view
 * settings to the module's "draw" function. Range moves along a fixed ladder of steps rather than
 * scaling continuously. Panning, fullscreen and tool modes are handed to the module without a
 * redraw here.
 */
using System.Linq;
using System.Threading.Tasks;
using AtcTrainer.Web.Client.Services;
using Microsoft.JSInterop;

namespace AtcTrainer.Web.Client.Shared.Simulator;

/// <summary>
/// The radar sub-component of the simulator's composition: drawing the scope, the range ladder
/// zoom, display interactions (zoom/pan/reset/fullscreen), and the measure/circle drawing tools.
/// Shared <see cref="SimulatorUiState"/>.
/// </summary>
public sealed class SimulatorRadar
{
    // Range ladder in nm; the sub-2-nm steps give fine zoom close to the field.
    private static readonly double[] RangeSteps =
        [0.25, 0.5, 1, 2, 3, 5, 10, 15, 20, 25, 30, 40, 60, 80, 120, 160, 240];

    private SimulatorUiState _state;

    public SimulatorRadar(SimulatorUiState state)
    {
        _state = state;
    }

    public async Task DrawAsync()
    {
        var sim = _state.Sim;
        var snap = sim.LatestSnapshot;
        // Drawing does nothing until both the module and a first snapshot exist.
        if (_state.RadarModule is null || snap is null) return;
        var view = sim.View;
        // The selected aircraft's route is found by name; with no selection or no match, null
        // waypoints are passed.
        var activeRoute = _state.SelectedAircraft?.RouteName
            is { } routeName ? sim.Routes.FirstOrDefault(r => r.Name == routeName) : null;
        await _state.RadarModule.InvokeVoidAsync("draw", _state.CanvasElement, snap,
            _state.CenterLat, _state.CenterLon, _state.RangeNm, _state.SelectedCallsign,
            _state.MyPositions, view.ActiveRunwayIds,
            view.DisplayRouteOnSelect, view.AllowMousePan, view.LabelFontSizePx, view.ShowHistoryDots,
            view.HistoryDotSpanSec, activeRoute?.Waypoints, _state.MyFamilies);
    }

    public async Task ZoomIn()
    {
        // Takes the largest step below the current range, so 30 goes to 25 and an off-ladder 35
        // goes to 30; at 0.25 the default is 0.25 itself, so the check below returns early.
        var next = RangeSteps.Where(r => r < _state.RangeNm).DefaultIfEmpty(RangeSteps[0]).Max();
        if (next == _state.RangeNm) return;
        _state.RangeNm = next;
        _state.NotifyChanged();
        await DrawAsync();
    }

    public async Task ZoomOut()
    {
        // Takes the smallest step above the current range, so 30 goes to 40; at 240 the range
        // stays put.
        var next = RangeSteps.Where(r => r > _state.RangeNm).DefaultIfEmpty(RangeSteps[^1]).Min();
        if (next == _state.RangeNm) return;
        _state.RangeNm = next;
        _state.NotifyChanged();
        await DrawAsync();
    }

    public async Task ResetViewAsync()
    {
        _state.RangeNm = 30;
        _state.NotifyChanged();
        if (_state.RadarModule is not null)
        {
            await _state.RadarModule.InvokeVoidAsync("resetView", _state.CanvasElement);
        }
        await DrawAsync();
    }

    public async Task ToggleFullscreenAsync()
    {
        if (_state.RadarModule is not null)
        {
            await _state.RadarModule.InvokeVoidAsync("toggleFullscreen", _state.ShellElement);
        }
    }

    public async Task PanAsync(double dLon, double dLat)
    {
        if (_state.RadarModule is null) return;
        // Each pan moves 15% of the range, so at 30 nm a unit direction moves 4.5 nm.
        var panNm = _state.RangeNm * 0.15;
        await _state.RadarModule.InvokeVoidAsync("panBy", _state.CanvasElement, dLon * panNm, dLat * panNm);
    }

    public async Task SetToolAsync(string tool)
    {
        if (_state.RadarModule is null) return;
        // Choosing the active tool again clears it; both modes are set each time, so at most one
        // is on.
        _state.ActiveTool = _state.ActiveTool == tool ? null : tool;
        await _state.RadarModule.InvokeVoidAsync("setMeasureMode", _state.CanvasElement, _state.ActiveTool == "Distance");
        await _state.RadarModule.InvokeVoidAsync("setCircleMode", _state.CanvasElement, _state.ActiveTool == "Circle");
        _state.NotifyChanged();
    }
}
