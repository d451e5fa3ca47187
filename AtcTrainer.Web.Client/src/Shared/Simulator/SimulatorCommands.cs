/*
 * Drives the command numpad for the selected aircraft and sends each finished command to the
 * simulation hub. PressAction picks a command and clears the entry, then PressDigit or one of the
 * picker callbacks builds Value. ExecuteAsync checks the command, calls the matching hub method,
 * plays any readback audio and clears the entry. Every step reads and writes the shared
 * SimulatorUiState and calls NotifyChanged so the UI redraws. An action must be chosen before
 * digits are accepted.
 */
using System.Net.Http.Json;
using System.Text.Json;
using AtcTrainer.Contracts;
using AtcTrainer.Contracts.Simulation;
using AtcTrainer.Web.Client.Services;
using Microsoft.JSInterop;

namespace AtcTrainer.Web.Client.Shared.Simulator;

/// <summary>
/// Manages the command-input numpad and dispatches commands to the hub.
/// Owns the multi-step Action + Value state.
/// </summary>
public sealed class SimulatorCommands
{
    /// <summary>
    /// Upper bound checked against the raw typed integer for FL, EXP and STP, whether the entry is
    /// a flight level or feet: 6000 followed by 1 gives 60001 and is rejected.
    /// </summary>
    private const double MaxAltitudeFt = 60000d;

    private readonly SimulatorUiState _state;
    /// <summary>
    /// Runway chosen in the picker. It is set only by OnRunwaySelected and reset by PressAction and
    /// Clear, and CLR_APR refuses to run while it is null.
    /// </summary>
    private Guid? _runwayId;

    public SimulatorCommands(SimulatorUiState state)
    {
        _state = state;
        // Starts empty so that appending digits and the Length checks never see null.
        Value = "";
    }

    /// <summary>Current command mode: null, FL, EXP, STP, HDG, SPD, DIR, APR, CLR_APR.</summary>
    public string? Action { get; private set; }

    /// <summary>Accumulated digit string for the current action (aviation shorthand).</summary>
    public string Value { get; private set; }

    /// <summary>Full command preview string shown in the input bar.</summary>
    public string CommandDisplay
    {
        get
        {
            // With no aircraft selected the preview is a single space, whatever Action and Value
            // hold.
            if (_state.SelectedCallsign == null) return " ";
            var verb = Action switch
            {
                "FL" => AltitudeLabel("FL", "ALT"),
                "EXP" => AltitudeLabel("EXP FL", "EXP ALT"),
                "STP" => "STP CLB " + AltitudeLabel("FL", "ALT"),
                "HDG" => "HDG",
                "SPD" => "SPD",
                "DIR" => "DIR",
                "APR" => "SET APR",
                "CLR_APR" => "CLR APR",
                "HO_GROUND" => "HO GND",
                "HO_TOWER" => "HO TWR",
                "HO_APPROACH" => "HO APP",
                "HO_CENTER" => "HO CTR",
                "LineUpAndWait" => "LUAW",
                "ClearedForTakeoff" => "T/O",
                "HoldShort" => "HOLD",
                "ClearedToLand" => "LAND",
                "GoAround" => "G/A",
                "ContactGround" => "GND",
                _ => "",
            };
            // TrimEnd drops the trailing spaces left by an empty verb or Value: callsign ABC123
            // with HDG and 270 shows "ABC123 HDG 270", and with no action it shows just "ABC123".
            return $"{_state.SelectedCallsign} {verb} {Value}".TrimEnd();
        }
    }

    /// <summary>Label for an altitude action: the feet label when the entered value is in feet, else the flight-level label.</summary>
    private string AltitudeLabel(string flightLevelLabel, string feetLabel) =>
        double.TryParse(Value, System.Globalization.NumberStyles.Float,
            System.Globalization.CultureInfo.InvariantCulture, out var v)
        && AtcTrainer.Contracts.AltitudeInput.IsFeet(v)
            ? feetLabel
            : flightLevelLabel;

    /// <summary>
    /// True when the comms targets include Tower.
    /// </summary>
    public bool CanShowStopClimb =>
        _state.Comms.CommsTargets.Contains("Tower");

    /// <summary>STP CLB is offered only for departures holding short, lined up, rolling, or airborne under Tower.</summary>
    public bool IsStopClimbEligible
    {
        get
        {
            var ac = _state.SelectedAircraft;
            // A departure qualifies if it is holding short, lined up or rolling, or if it has no
            // ground phase (airborne) while Tower controls it.
            return ac is not null
                && ac.FlowType == "Departure"
                && (ac.GroundPhase is "HoldingShort" or "LinedUp" or "TakeoffRoll"
                    || (ac.GroundPhase is null && ac.Controller == "Tower"));
        }
    }

    /// <summary>
    /// Sorted by airport, then runway name. The labels are the same strings that OnRunwaySelected
    /// matches back to a runway.
    /// </summary>
    public List<string> RunwayPickerOptions => _state.Sim.Runways
        .OrderBy(r => r.AirportIcao).ThenBy(r => r.Name)
        .Select(RunwayLabel)
        .ToList();

    private static string RunwayLabel(RunwaySnapshotDto r) => $"{r.AirportIcao} RWY {r.Name}";

    public void OnRunwaySelected(string? label)
    {
        // The label itself becomes Value and is sent as the last argument of ClearedIlsRunway.
        Value = label ?? "";
        // Maps the label back to a runway by rebuilding each label. A null or unknown label leaves
        // _runwayId null. If two runways share a label, the first one wins.
        _runwayId = _state.Sim.Runways.FirstOrDefault(r => RunwayLabel(r) == label)?.Id;
        _state.CommandError = null;
        _state.NotifyChanged();
    }

    /// <summary>Waypoints of the selected aircraft's filed route, in order.</summary>
    public List<string> DirWaypointOptions =>
        _state.Sim.Routes
            .FirstOrDefault(r => r.Name == _state.SelectedAircraft?.RouteName)?.Waypoints
            .Select(w => w.Name).ToList() ?? new List<string>();

    /// <summary>
    /// Messages are tried in order: no aircraft, then an aircraft with no route, then a route whose
    /// waypoints match nothing.
    /// </summary>
    public string DirWaypointEmptyText =>
        _state.SelectedAircraft is null ? "Select an aircraft first"
        : _state.SelectedAircraft.RouteName is null ? "This aircraft has no route"
        : "No matching waypoints";

    public void OnDirWaypointSelected(string? waypoint)
    {
        // The waypoint name is sent unchanged to SetWaypoint when a DIR command runs.
        Value = waypoint ?? "";
        _state.CommandError = null;
        _state.NotifyChanged();
    }

    /// <summary>HO target seat options — only meaningful when the target family has multiple seats.</summary>
    public List<string> HandoverSeatOptions
    {
        get
        {
            var action = Action;
            // Only the HO_ actions map to a seat family, so every other action gets an empty list.
            if (action == null || !HandoverFamilyByAction.TryGetValue(action, out var family))
                return new List<string>();
            return _state.Sim.SeatDefinitions
                .Where(s => s.Family == family)
                .Select(s => s.SeatName)
                .ToList();
        }
    }

    public void OnHandoverSeatSelected(string? seatName)
    {
        // An empty choice leaves Value empty, and InvokeHandoverAsync then sends a null seat.
        Value = seatName ?? "";
        _state.CommandError = null;
        _state.NotifyChanged();
    }

    public bool IsTowerGroundMode
    {
        get
        {
            var ac = _state.SelectedAircraft;
            // Needs Tower in control, Tower among the user's families, and an aircraft that is
            // either on the ground or an arrival.
            return ac is not null
                && ac.Controller == "Tower"
                && _state.MyFamilies.Contains("Tower")
                && (ac.GroundPhase is not null
                    || ac.FlowType == "Arrival");
        }
    }

    public void PressAction(string action)
    {
        if (_state.SelectedCallsign == null)
        {
            _state.CommandError = "Select an aircraft first";
            _state.NotifyChanged();
            return;
        }
        // A new action discards the old Value, the chosen runway, any notice and any error, so no
        // input from a previous command carries over.
        Action = action;
        Value = "";
        _state.CommandNotice = null;
        _runwayId = null;
        _state.CommandError = null;
        _state.NotifyChanged();
    }

    public void PressDigit(string digit)
    {
        // A rejected digit leaves Value as it was and only sets the error message.
        var (ok, reason) = CanAcceptDigit(digit);
        if (!ok)
        {
            _state.CommandError = reason;
            _state.NotifyChanged();
            return;
        }
        Value += digit;
        _state.CommandError = null;
        _state.NotifyChanged();
    }

    /// <summary>Checks whether appending <paramref name="digit"/> to the current value is valid.</summary>
    private (bool CanAccept, string? Reason) CanAcceptDigit(string digit)
    {
        // Only the numeric commands take digits. DIR, APR, CLR_APR and the handovers get their
        // Value from pickers.
        if (Action is not ("FL" or "EXP" or "STP" or "HDG" or "SPD"))
            return (false, "Select a command type first");

        // Checks the value as it would be after the digit. Leading zeros are absorbed by the parse
        // ("0" then "9" reads as 9), and a value too large for int fails the parse and is reported
        // as an invalid number.
        var next = Value + digit;
        if (!int.TryParse(next, System.Globalization.NumberStyles.Integer,
                System.Globalization.CultureInfo.InvariantCulture, out var v))
            return (false, "Invalid number");

        switch (Action)
        {
            case "FL":
            case "EXP":
            case "STP":
                if (v > MaxAltitudeFt) return (false, $"Altitude max {MaxAltitudeFt:0} ft");
                break;
            case "HDG":
                // 360 is allowed: "36" then "0" passes, but "36" then "1" gives 361 and is
                // rejected.
                if (v > 360) return (false, "Heading must be 0-360°");
                break;
            case "SPD":
                var maxSpeed = _state.SelectedAircraftMaxSpeedKt;
                if (v > maxSpeed) return (false, $"Speed max {maxSpeed:0}");
                // The minimum applies only once three digits are typed, so 1 and 12 can still grow
                // into 120, while 099 is refused. A short value such as 95 is caught later in
                // ExecuteAsync.
                if (next.Length >= 3 && v < 100) return (false, "Speed min 100");
                break;
        }

        return (true, null);
    }

    /// <summary>
    /// Clears the entry without redrawing and without touching CommandNotice. Use ClearAndNotify
    /// when the UI must refresh.
    /// </summary>
    public void Clear()
    {
        Action = null;
        Value = "";
        _runwayId = null;
        _state.CommandError = null;
    }

    public void ClearAndNotify()
    {
        Clear();
        _state.NotifyChanged();
    }

    public async Task ExecuteAsync()
    {
        var hub = _state.Hub;
        var callsign = _state.SelectedCallsign;
        if (hub == null || callsign == null || Action == null)
        {
            _state.CommandError = "Incomplete command";
            _state.NotifyChanged();
            return;
        }

        // These commands are useless without a value. Handovers and ground clearances may run with
        // an empty Value, and CLR_APR is checked through its runway instead.
        var needsValue = Action is "FL" or "EXP" or "STP" or "HDG" or "SPD" or "DIR" or "APR";
        if (needsValue && Value.Length == 0)
        {
            _state.CommandError = "Incomplete command";
            _state.NotifyChanged();
            return;
        }

        if (Action == "CLR_APR" && _runwayId is null)
        {
            _state.CommandError = "Select a runway first";
            _state.NotifyChanged();
            return;
        }

        // HandoverSeatOptions is non-empty only for HO_ actions. A seat must be picked only when
        // the family has several seats, and with one seat an empty Value sends a null seat.
        if (HandoverSeatOptions.Count > 1 && Value.Length == 0)
        {
            _state.CommandError = "Select a seat first";
            _state.NotifyChanged();
            return;
        }

        // Catches speeds under 100 that the per-digit check lets through because they have fewer
        // than three digits, for example 95.
        if (Action == "SPD"
            && double.Parse(Value, System.Globalization.CultureInfo.InvariantCulture) < 100)
        {
            _state.CommandError = "Speed min 100";
            _state.NotifyChanged();
            return;
        }

        // Altitude commands take a spoken-style figure; make sure it converts to feet
        // before anything is sent to the hub.
        double altitudeEntry = 0;
        // altitudeEntry stays 0 for all other actions and is only read by the altitude branches.
        if (Action is "FL" or "EXP" or "STP")
        {
            altitudeEntry = double.Parse(Value, System.Globalization.CultureInfo.InvariantCulture);
            // The conversion is only a gate here: the feet value is discarded and any conversion
            // error is shown instead of calling the hub.
            if (!AtcTrainer.Contracts.AltitudeInput.TryToFeet(altitudeEntry, out _,
                    out var altError))
            {
                _state.CommandError = altError;
                _state.NotifyChanged();
                return;
            }
        }

        try
        {
            byte[]? audio = null;
            // STP is handled apart because its hub call returns a result object rather than audio
            // bytes. It clears and redraws itself before returning, and any exception it raises
            // reaches the catch below.
            if (Action == "STP")
            {
                await ExecuteStopClimbAsync(hub, callsign, altitudeEntry);
                Clear();
                _state.NotifyChanged();
                return;
            }

            // FL and EXP send the converted feet plus a flag saying whether the entry was already
            // in feet. HDG and SPD send the parsed number. CLR_APR sends the runway id and its
            // label. Handovers and ground clearances yield null, so no audio plays.
            audio = Action switch
            {
                "FL" => await hub.InvokeAsync<byte[]>("SetTargetAltitude", callsign,
                    AtcTrainer.Contracts.AltitudeInput.ToFeet(altitudeEntry),
                    AtcTrainer.Contracts.AltitudeInput.IsFeet(altitudeEntry)),
                "EXP" => await hub.InvokeAsync<byte[]>("SetExpediteTarget", callsign,
                    AtcTrainer.Contracts.AltitudeInput.ToFeet(altitudeEntry),
                    AtcTrainer.Contracts.AltitudeInput.IsFeet(altitudeEntry)),
                "HDG" => await hub.InvokeAsync<byte[]>("SetTargetHeading", callsign,
                    double.Parse(Value, System.Globalization.CultureInfo.InvariantCulture)),
                "SPD" => await hub.InvokeAsync<byte[]>("SetTargetSpeed", callsign,
                    double.Parse(Value, System.Globalization.CultureInfo.InvariantCulture)),
                "DIR" => await hub.InvokeAsync<byte[]>("SetWaypoint", callsign, Value),
                "APR" => await hub.InvokeAsync<byte[]>("ClearApproach", callsign, Value),
                "CLR_APR" => await hub.InvokeAsync<byte[]>("ClearedIlsRunway", callsign, _runwayId!.Value, Value),
                "HO_GROUND" => await InvokeHandoverAsync(hub, "Ground", Value),
                "HO_TOWER" => await InvokeHandoverAsync(hub, "Tower", Value),
                "HO_APPROACH" => await InvokeHandoverAsync(hub, "Approach", Value),
                "HO_CENTER" => await InvokeHandoverAsync(hub, "Center", Value),
                "HoldShort" or "GoAround" or "LineUpAndWait" or "ClearedToLand" or "ContactGround" or "ClearedForTakeoff" =>
                    await InvokeGroundClearanceAsync(hub, Action),
                _ => null
            };

            // Play readback audio.
            var module = _state.PttModule;
            // Audio plays only when the PTT module is loaded and the hub returned bytes.
            if (module != null && audio != null)
            {
                await module.InvokeVoidAsync("playAudio", audio);
            }

            // Reached only on success. After a failure, Action and Value are kept so the user can
            // correct the entry and retry.
            Clear();
        }
        catch (Exception ex)
        {
            // Turns the exception into the message shown in the input bar.
            _state.CommandError = SimulatorUiState.ExtractServerErrorMessage(ex);
        }

        _state.NotifyChanged();
    }

    /// <summary>Stop-climb instruction: shows the readback text and plays its audio.</summary>
    private async Task ExecuteStopClimbAsync(ISimulationHub hub, string callsign, double altitudeEntry)
    {
        // Sends the raw entry rather than converted feet, unlike FL and EXP.
        var stopClimbResult = await hub.InvokeAsync<VoiceCommandResultDto>(
            "StopClimb", callsign, altitudeEntry);
        _state.CommandNotice = stopClimbResult.ReadbackText;
        // Prefers the comms module for playback and falls back to the PTT module.
        var stopClimbModule = _state.CommsModule ?? _state.PttModule;
        if (stopClimbModule != null && stopClimbResult.ReadbackAudioWav != null)
            await stopClimbModule.InvokeVoidAsync("playAudio", stopClimbResult.ReadbackAudioWav);
    }

    /// <summary>Transfer the contacted aircraft to the chosen position/seat.</summary>
    private async Task<byte[]?> InvokeHandoverAsync(ISimulationHub hub, string position, string targetSeatName)
    {
        // An empty seat name is sent as null.
        await hub.InvokeAsync("SetController",
            _state.SelectedCallsign, position, string.IsNullOrEmpty(targetSeatName) ? null : targetSeatName);
        return null;
    }

    /// <summary>Tower ground clearances — no readback audio.</summary>
    private async Task<byte[]?> InvokeGroundClearanceAsync(ISimulationHub hub, string hubMethod)
    {
        // The action string itself is used as the hub method name, so these action names must
        // match the hub's methods.
        await hub.InvokeAsync(hubMethod, _state.SelectedCallsign);
        return null;
    }

    /// <summary>
    /// Maps each handover action to the seat family it targets. HandoverSeatOptions uses it, and
    /// through it so does the seat check in ExecuteAsync.
    /// </summary>
    private static readonly Dictionary<string, string> HandoverFamilyByAction = new()
    {
        ["HO_GROUND"] = "Ground",
        ["HO_TOWER"] = "Tower",
        ["HO_APPROACH"] = "Approach",
        ["HO_CENTER"] = "Center"
    };
}
