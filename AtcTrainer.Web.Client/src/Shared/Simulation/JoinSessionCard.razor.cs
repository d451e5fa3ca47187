/*
 * Shows a card where the user types a session join code, looks up a preview of that session
 * through the sessions API, and can then queue a join and move to the live simulator page. Typed
 * text passes through the Code setter, which normalizes it and clears any earlier result.
 * LookUpAsync fills the preview, error and status fields, or sets a local lockout deadline on a
 * 429. BuildRenderTree reads those fields on every render. The lockout merges the simulation
 * service's deadline with the local one and is counted down by a one-second timer. The capacity
 * service gates both buttons and triggers re-renders, and Dispose undoes the subscription and
 * cancels any lookup still running.
 */
using AtcTrainer.Contracts.Sessions;
using AtcTrainer.Web.Client.Services;
using AtcTrainer.Web.Client.Services.Api;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Net;
using System.Net.Http.Json;

namespace AtcTrainer.Web.Client.Shared.Simulation;

public class JoinSessionCard : ComponentBase, IDisposable
{
    /// <summary>
    /// Caps both the input's maxlength and Normalize's output; for example, pasted "abcd efgh ij"
    /// becomes "ABCDEFGH".
    /// </summary>
    private const int CodeLength = 8;

    // Scope attribute of the card's isolated stylesheet.
    private const string CssScope = "b-lbhgpduvgu";

    /// <summary>
    /// Always holds normalized text. OnParametersSet writes it directly, which skips the setter's
    /// reset of the preview, error and status.
    /// </summary>
    private string code = "";
    /// <summary>
    /// The InitialCode value last handled by OnParametersSet. It starts null, so a null InitialCode
    /// on the first pass matches and does nothing.
    /// </summary>
    private string? lastInitialCode;
    /// <summary>
    /// Set by OnParametersSet and consumed exactly once by OnAfterRenderAsync.
    /// </summary>
    private bool autoLookupPending;
    /// <summary>
    /// True while LookUpAsync runs; it disables the button and switches its label to "Looking up…".
    /// </summary>
    private bool busy;
    /// <summary>
    /// Shown in an alert only when no lockout countdown is showing, since the lockout alert takes
    /// that place.
    /// </summary>
    private string? error;
    /// <summary>
    /// Text for the visually hidden live region, so screen readers announce each lookup outcome.
    /// </summary>
    private string status = "";
    /// <summary>
    /// The code that produced the current preview. Proceed queues this value rather than the field
    /// being edited, so the queued code always matches the preview on screen.
    /// </summary>
    private string previewCode = "";
    /// <summary>
    /// Null means there is nothing to show; it also keeps Proceed disabled.
    /// </summary>
    private SessionPreviewDto? preview;
    /// <summary>
    /// Local deadline taken from the last 429 response; null when the server has not throttled this
    /// card.
    /// </summary>
    private DateTimeOffset? lockedUntil;

    /// <summary>An optional join code to look up as soon as the page opens, for example
    /// one passed on the join link.</summary>
    [Parameter]
    public string? InitialCode { get; set; }

    private string Code
    {
        get => code;
        set
        {
            var normalized = Normalize(value);
            if (normalized == code)
            {
                return;
            }

            code = normalized;
            // A new code starts a new lookup, so a stale result or failure does
            // not linger on the card.
            preview = null;
            error = null;
            status = "";
        }
    }

    private int LockoutSeconds
    {
        get
        {
            // Take the later of the server's lockout and the one from our own last 429.
            var until = Sim.JoinLockedUntil is { } serverUntil && serverUntil > (lockedUntil ?? default)
                ? serverUntil
                : lockedUntil;
            if (until is not { } deadline)
            {
                return 0;
            }

            // Rounds up, so a deadline 2.3 s away shows 3. A deadline already passed gives a
            // negative number, which is clamped to 0.
            return Math.Max(0, (int)Math.Ceiling((deadline - Sim.Time.GetUtcNow()).TotalSeconds));
        }
    }

    /// <summary>
    /// Checked by the button's disabled attribute and again inside LookUpAsync, because the Enter
    /// key reaches LookUpAsync without going through the button.
    /// </summary>
    private bool LookUpDisabled =>
        busy
            || code.Length == 0
            || LockoutSeconds > 0
            || !Capacity.CanStartSession;

    // A null Title attribute is omitted from the markup, so the native tooltip only
    // appears while there is something useful to say.
    private string? LookUpTitle
    {
        get
        {
            if (Capacity.CanStartSession)
            {
                return code.Length == 0 ? "Enter a join code first" : null;
            }

            return Capacity.Message;
        }
    }

    /// <summary>
    /// The lockout countdown outranks the busy text, so a lockout that starts mid-lookup shows the
    /// wait at once.
    /// </summary>
    private string LookUpLabel =>
        LockoutSeconds > 0 ? $"Look up (wait {LockoutSeconds}s)" : busy ? "Looking up…" : "Look up";

    /// <summary>
    /// Requires a preview the server says can be joined, plus free capacity on this client.
    /// </summary>
    private bool ProceedDisabled =>
        preview is null || !preview.CanJoin || !Capacity.CanStartSession;

    /// <summary>
    /// Only explains a disabled Proceed when capacity is the reason; the other reasons show in the
    /// button's own label.
    /// </summary>
    private string? ProceedTitle => Capacity.CanStartSession ? null : Capacity.Message;

    [Inject]
    private NavigationManager Nav { get; set; } = default!;

    [Inject]
    private CapacityService Capacity { get; set; } = default!;

    [Inject]
    private ActiveSimulationService Sim { get; set; } = default!;

    [Inject]
    private ISessionsApi SessionsClient { get; set; } = default!;

    /// <summary>
    /// Shared by every lookup and cancelled only in Dispose, so a lookup is never cancelled by
    /// starting another.
    /// </summary>
    private readonly CancellationTokenSource cts = new();
    /// <summary>
    /// Null whenever no countdown is running; EnsureLockoutTimer relies on that to avoid starting a
    /// second timer.
    /// </summary>
    private System.Threading.Timer? lockoutTimer;

    /// <summary>
    /// Always renders the heading and the entry row. Below them it renders either the lockout alert
    /// or the error alert, then the preview section when one is loaded. Every element carries
    /// CssScope so the card's scoped styles match.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "card join-session-card");
        builder.AddAttribute(2, CssScope);

        builder.OpenElement(3, "h2");
        builder.AddAttribute(4, "class", "detail-title");
        builder.AddAttribute(5, CssScope);
        builder.AddContent(6, "Join a session");
        builder.CloseElement();

        builder.OpenElement(7, "p");
        builder.AddAttribute(8, "class", "detail-sub");
        builder.AddAttribute(9, CssScope);
        builder.AddContent(10, "Enter the code the host shared to see what is running before you join.");
        builder.CloseElement();

        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "join-card-entry");
        builder.AddAttribute(13, CssScope);
        builder.OpenComponent<FormField>(14);
        builder.AddComponentParameter(15, "Label", "Join code");
        builder.AddComponentParameter(16, "Class", "join-card-field");
        // FormField hands over a context whose attributes BuildCodeInput spreads onto the input,
        // tying the label to the field.
        builder.AddAttribute(17, "ChildContent",
            (RenderFragment<FormFieldContext>)(context => field => BuildCodeInput(field, context)));
        builder.CloseComponent();
        builder.AddContent(18, " ");
        builder.OpenElement(19, "button");
        builder.AddAttribute(20, "type", "button");
        builder.AddAttribute(21, "class", "btn btn-primary");
        builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LookUpAsync));
        builder.AddAttribute(23, "disabled", LookUpDisabled);
        builder.AddAttribute(24, "title", LookUpTitle);
        builder.AddAttribute(25, CssScope);
        builder.AddContent(26, LookUpLabel);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(27, "div");
        builder.AddAttribute(28, "class", "visually-hidden");
        builder.AddAttribute(29, "role", "status");
        builder.AddAttribute(30, "aria-live", "polite");
        builder.AddAttribute(31, CssScope);
        builder.AddContent(32, status);
        builder.CloseElement();

        // Lockout wins over an error, so a 429 that follows a failed lookup replaces the old
        // message with the countdown.
        if (LockoutSeconds > 0)
        {
            builder.OpenElement(33, "div");
            builder.AddAttribute(34, "class", "alert alert-error form-alert join-lockout");
            builder.AddAttribute(35, "role", "alert");
            builder.AddAttribute(36, CssScope);
            builder.AddContent(37, "Too many failed attempts. Try again in ");
            builder.AddContent(38, LockoutSeconds);
            builder.AddContent(39, " seconds.");
            builder.CloseElement();
        }
        else if (error is not null)
        {
            builder.OpenElement(40, "div");
            builder.AddAttribute(41, "class", "alert alert-error form-alert join-lockout");
            builder.AddAttribute(42, "role", "alert");
            builder.AddAttribute(43, CssScope);
            builder.AddContent(44, error);
            builder.CloseElement();
        }

        // Copied into a local so the chip and row lambdas below capture this render's preview, not
        // the field, which may change before they run.
        var p = preview;
        if (p is not null)
        {
            builder.OpenElement(45, "div");
            builder.AddAttribute(46, "class", "detail-section join-preview");
            builder.AddAttribute(47, CssScope);

            builder.OpenElement(48, "h3");
            builder.AddAttribute(49, "class", "join-preview-title");
            builder.AddAttribute(50, CssScope);
            builder.AddContent(51, p.ScenarioName);
            builder.CloseElement();

            builder.OpenElement(52, "p");
            builder.AddAttribute(53, "class", "detail-sub");
            builder.AddAttribute(54, CssScope);
            builder.AddContent(55, ListRowText.Join(new[] { "Hosted by " + p.HostDisplayName, p.AreaName }));
            builder.CloseElement();

            builder.OpenElement(56, "div");
            builder.AddAttribute(57, "class", "detail-chips join-preview-chips");
            builder.AddAttribute(58, CssScope);
            builder.OpenComponent<StatusChip>(59);
            builder.AddComponentParameter(60, "Kind", p.Paused ? "warning" : "success");
            builder.AddAttribute(61, "ChildContent",
                (RenderFragment)(chip => chip.AddContent(0, p.Paused ? "Paused" : "Running")));
            builder.CloseComponent();
            builder.AddContent(62, " ");
            builder.OpenComponent<StatusChip>(63);
            builder.AddComponentParameter(64, "Kind", PolicyKind(p.Policy));
            builder.AddComponentParameter(65, "Title", PolicyHint(p.Policy));
            builder.AddAttribute(66, "ChildContent",
                (RenderFragment)(chip => chip.AddContent(0, PolicyLabel(p.Policy))));
            builder.CloseComponent();
            if (p.IsAssignment)
            {
                builder.OpenComponent<StatusChip>(67);
                builder.AddComponentParameter(68, "Kind", "info");
                builder.AddAttribute(69, "ChildContent",
                    (RenderFragment)(chip => chip.AddContent(0, "Instructor assignment")));
                builder.CloseComponent();
            }
            builder.CloseElement();

            builder.OpenElement(70, "dl");
            builder.AddAttribute(71, "class", "detail-grid");
            builder.AddAttribute(72, CssScope);

            builder.OpenElement(73, "div");
            builder.AddAttribute(74, CssScope);
            builder.OpenElement(75, "dt");
            builder.AddAttribute(76, CssScope);
            builder.AddContent(77, "Elapsed");
            builder.CloseElement();
            builder.OpenElement(78, "dd");
            builder.AddAttribute(79, CssScope);
            builder.AddContent(80, Elapsed(p.ElapsedSeconds));
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(81, "div");
            builder.AddAttribute(82, CssScope);
            builder.OpenElement(83, "dt");
            builder.AddAttribute(84, CssScope);
            builder.AddContent(85, "Aircraft");
            builder.CloseElement();
            builder.OpenElement(86, "dd");
            builder.AddAttribute(87, CssScope);
            builder.AddContent(88, p.AircraftCount);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(89, "div");
            builder.AddAttribute(90, CssScope);
            builder.OpenElement(91, "dt");
            builder.AddAttribute(92, CssScope);
            builder.AddContent(93, "Participants");
            builder.CloseElement();
            builder.OpenElement(94, "dd");
            builder.AddAttribute(95, CssScope);
            builder.AddContent(96, p.ParticipantCount);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(97, "div");
            builder.AddAttribute(98, CssScope);
            builder.OpenElement(99, "dt");
            builder.AddAttribute(100, CssScope);
            builder.AddContent(101, "Spectators");
            builder.CloseElement();
            builder.OpenElement(102, "dd");
            builder.AddAttribute(103, CssScope);
            builder.AddContent(104, p.SpectatorCount);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(105, "div");
            builder.AddAttribute(106, CssScope);
            builder.OpenElement(107, "dt");
            builder.AddAttribute(108, CssScope);
            builder.AddContent(109, "Traffic");
            builder.CloseElement();
            builder.OpenElement(110, "dd");
            builder.AddAttribute(111, CssScope);
            builder.AddContent(112, TrafficText(p.Traffic));
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(113, "div");
            builder.AddAttribute(114, CssScope);
            builder.OpenElement(115, "dt");
            builder.AddAttribute(116, CssScope);
            builder.AddContent(117, "Who can join");
            builder.CloseElement();
            builder.OpenElement(118, "dd");
            builder.AddAttribute(119, "data-testid", "preview-audience");
            builder.AddAttribute(120, CssScope);
            builder.AddContent(121, p.AudienceLabel);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();

            builder.OpenElement(122, "div");
            builder.AddAttribute(123, "class", "detail-section-title join-preview-subtitle");
            builder.AddAttribute(124, CssScope);
            builder.AddContent(125, "Aircraft types");
            builder.CloseElement();

            builder.OpenElement(126, "div");
            builder.AddAttribute(127, "class", "detail-chips");
            builder.AddAttribute(128, CssScope);
            // An empty list shows the hint instead; the loop that follows then adds nothing.
            if (p.AircraftTypes.Count == 0)
            {
                builder.OpenElement(129, "span");
                builder.AddAttribute(130, "class", "field-hint");
                builder.AddAttribute(131, CssScope);
                builder.AddContent(132, "No aircraft yet");
                builder.CloseElement();
            }
            foreach (var type in p.AircraftTypes)
            {
                builder.OpenComponent<StatusChip>(133);
                builder.AddComponentParameter(134, "Kind", "neutral");
                builder.AddAttribute(135, "ChildContent", (RenderFragment)(chip => chip.AddContent(0, type)));
                builder.CloseComponent();
            }
            builder.CloseElement();

            builder.OpenElement(136, "div");
            builder.AddAttribute(137, "class", "detail-section-title join-preview-subtitle");
            builder.AddAttribute(138, CssScope);
            builder.AddContent(139, "Seats");
            builder.CloseElement();

            builder.OpenComponent<DataTable<PreviewSeatDto>>(140);
            builder.AddComponentParameter(141, "Items", (IReadOnlyList<PreviewSeatDto>)p.Seats);
            builder.AddComponentParameter(142, "Caption", "Seats in this session");
            builder.AddComponentParameter(143, "ShowCount", false);
            builder.AddComponentParameter(144, "StickyHeader", false);
            // Rows are keyed by seat name, so the table matches rows across re-renders by that
            // name.
            builder.AddComponentParameter(145, "RowKey", (Func<PreviewSeatDto, object>)(s => s.SeatName));
            builder.AddComponentParameter(146, "EmptyTitle", "No seats");
            builder.AddComponentParameter(147, "EmptyBody", "This session has no named seats.");
            builder.AddAttribute(148, "Columns", (RenderFragment)BuildSeatColumns);
            builder.CloseComponent();

            builder.OpenElement(149, "div");
            builder.AddAttribute(150, "class", "detail-actions join-preview-actions");
            builder.AddAttribute(151, CssScope);
            builder.OpenElement(152, "button");
            builder.AddAttribute(153, "type", "button");
            builder.AddAttribute(154, "class", "btn btn-primary join-action");
            builder.AddAttribute(155, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Proceed));
            builder.AddAttribute(156, "disabled", ProceedDisabled);
            builder.AddAttribute(157, "title", ProceedTitle);
            builder.AddAttribute(158, CssScope);
            // For a preview that cannot be joined, the disabled button's label carries the
            // server's blocked reason.
            builder.AddContent(159, ProceedLabel(p));
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Binds by hand: value is formatted from Code, and oninput writes back through the Code
    /// setter. SetUpdatesAttributeName tells the renderer that the event updates value, so the box
    /// shows the normalized text; typing "ab c" displays "ABC".
    /// </summary>
    private void BuildCodeInput(RenderTreeBuilder builder, FormFieldContext context)
    {
        builder.OpenElement(0, "input");
        builder.AddAttribute(1, "class", "input is-code");
        builder.AddMultipleAttributes(2, (IEnumerable<KeyValuePair<string, object>>)context.Attributes);
        builder.AddAttribute(3, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyDown));
        builder.AddAttribute(4, "placeholder", "CODE");
        builder.AddAttribute(5, "maxlength", CodeLength);
        builder.AddAttribute(6, "autocomplete", "off");
        builder.AddAttribute(7, "autocapitalize", "characters");
        builder.AddAttribute(8, "spellcheck", "false");
        builder.AddAttribute(9, "value", BindConverter.FormatValue(Code));
        builder.AddAttribute(10, "oninput",
            EventCallback.Factory.CreateBinder(this, value => Code = value ?? "", Code));
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(11, CssScope);
        builder.CloseElement();
    }

    /// <summary>
    /// Builds three unsortable columns: seat name, callsign, and a Taken or Free chip for the
    /// seat's status.
    /// </summary>
    private static void BuildSeatColumns(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DataColumn<PreviewSeatDto>>(0);
        builder.AddComponentParameter(1, "Title", "Seat");
        builder.AddComponentParameter(2, "Value", (Func<PreviewSeatDto, object>)(s => s.SeatName));
        builder.AddComponentParameter(3, "Sortable", (bool?)false);
        builder.CloseComponent();

        builder.OpenComponent<DataColumn<PreviewSeatDto>>(4);
        builder.AddComponentParameter(5, "Title", "Callsign");
        builder.AddComponentParameter(6, "Value", (Func<PreviewSeatDto, object>)(s => s.TelephonyName));
        builder.AddComponentParameter(7, "Sortable", (bool?)false);
        builder.CloseComponent();

        builder.OpenComponent<DataColumn<PreviewSeatDto>>(8);
        builder.AddComponentParameter(9, "Title", "Status");
        builder.AddComponentParameter(10, "Sortable", (bool?)false);
        builder.AddAttribute(11, "Cell", (RenderFragment<PreviewSeatDto>)(s => cell =>
        {
            cell.OpenComponent<StatusChip>(0);
            cell.AddComponentParameter(1, "Kind", s.Taken ? "neutral" : "success");
            cell.AddAttribute(2, "ChildContent",
                (RenderFragment)(chip => chip.AddContent(0, s.Taken ? "Taken" : "Free")));
            cell.CloseComponent();
        }));
        builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
        // Removed again in Dispose, so the service does not keep calling a disposed card.
        Capacity.Changed += HandleCapacityChanged;
        // If the server is already turning us back, count it down from the first
        // frame rather than waiting for the next tick.
        EnsureLockoutTimer();
    }

    protected override void OnParametersSet()
    {
        // OnInitialized runs before the route's parameters are set, so the join link
        // has nothing to act on there. Look the code up once it arrives. Remember
        // which code was of the link: renders that do not change it must not look it
        // up again.
        if (InitialCode == lastInitialCode)
        {
            return;
        }

        lastInitialCode = InitialCode;
        var initial = Normalize(InitialCode);
        // A code that is empty or only whitespace normalizes to "" and leaves the card as it was.
        if (initial is not null and not "")
        {
            // OnAfterRenderAsync does the actual lookup once the card has rendered.
            code = initial;
            autoLookupPending = true;
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Deferred from OnParametersSet on purpose, so the lookup sets the found
        // state outside of rendering.
        if (autoLookupPending)
        {
            // Cleared before the await, so a render that happens during the lookup does not start
            // a second one.
            autoLookupPending = false;
            await LookUpAsync();
        }
    }

    private void HandleCapacityChanged()
    {
        // The capacity can change outside Blazor's renderer, so run the re-render
        // through the component's Dispatcher rather than calling StateHasChanged on
        // the wrong context.
        _ = InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Other keys do nothing. The lookup is not awaited; LookUpAsync's own guard blocks repeats
    /// while busy or locked out.
    /// </summary>
    private void OnKeyDown(KeyboardEventArgs e)
    {
        if (e.Key == "Enter")
        {
            _ = LookUpAsync();
        }
    }

    /// <summary>
    /// Resets the card, calls the preview endpoint, and maps the outcome. Success fills the
    /// preview, a 429 sets the lockout, a 404 gives a fixed message, and any other status gives the
    /// server's message or a default.
    /// </summary>
    private async Task LookUpAsync()
    {
        if (LookUpDisabled)
        {
            return;
        }

        busy = true;
        error = null;
        // Clearing the preview first means a failed lookup never leaves the previous session's
        // details on screen.
        preview = null;
        status = "Looking up the session…";
        // Captured before any await, so typing during the request does not change which code the
        // result is recorded against.
        var lookedUp = code;
        try
        {
            using var response = await SessionsClient.PreviewAsync(
                new SessionPreviewRequest(lookedUp),
                cts.Token);

            if (response.IsSuccessStatusCode)
            {
                preview = await response.Content.ReadFromJsonAsync<SessionPreviewDto>(
                    ApiClientBase.Json,
                    cts.Token);
                previewCode = lookedUp;
                // A successful response whose body reads as null is reported as unreadable, and
                // the status repeats that message.
                error = preview is null ? "The server sent back an unreadable answer. Try again." : null;
                status = preview is null ? error! : $"Session found: {preview.ScenarioName}.";
            }
            else if (response.StatusCode == HttpStatusCode.TooManyRequests)
            {
                // Count down from the server's own Retry-After rather than hammering it
                // with retries.
                var message = await ApiProblem.ReadMessageAsync(response, "");
                // A Retry-After of 7.2 s gives 8. Without the header, the wait is parsed from the
                // message, and the fallback is 10 s.
                var wait = response.Headers.RetryAfter?.Delta is { } delta
                    ? (int)Math.Ceiling(delta.TotalSeconds)
                    : JoinThrottle.TryParseSeconds(message) ?? 10;
                // Math.Max forces at least one second, so a zero or negative wait still locks the
                // button briefly.
                lockedUntil = Sim.Time.GetUtcNow().AddSeconds(Math.Max(1, wait));
                EnsureLockoutTimer();
                // No error is set here; the lockout alert carries the message while the countdown
                // runs.
                status = "Too many failed attempts.";
            }
            else if (response.StatusCode == HttpStatusCode.NotFound)
            {
                error = "No active session found for that code.";
                status = error;
            }
            else
            {
                var message = await ApiProblem.ReadMessageAsync(
                    response,
                    "Could not look up that code. Try again.");
                error = message;
                status = message;
            }
        }
        catch (OperationCanceledException) when (cts.IsCancellationRequested)
        {
            // Navigating away disposes the card, which cancels this on purpose.
            return;
        }
        catch (Exception ex)
        {
            // Any other exception becomes the card's error text and is announced through the
            // status region as well.
            error = ApiProblem.Describe(ex);
            status = error;
        }
        finally
        {
            busy = false;
        }

        // Needed because OnAfterRenderAsync and the unawaited Enter handler do not re-render the
        // card when the lookup finishes.
        StateHasChanged();
    }

    private void Proceed()
    {
        // Checked again because capacity or the preview can change between render and click.
        if (ProceedDisabled)
        {
            return;
        }

        // JoinPage joins whatever is queued when it opens, and queueing clears the old one.
        Sim.QueueEntry(previewCode);
        Nav.NavigateTo("/simulator/live");
    }

    /// <summary>Re-render once a second while the server's back-off is running, so the
    /// button counts down into being usable again instead of staying disabled.</summary>
    private void EnsureLockoutTimer()
    {
        // Does nothing when a timer already exists or no lockout is running; it is called at
        // start-up and after each 429.
        if (lockoutTimer is not null || LockoutSeconds <= 0)
        {
            return;
        }

        // Ticks every second after a one-second delay. Each tick re-renders through the
        // dispatcher, and the tick that finds the lockout over disposes the timer. That tick still
        // renders, so the button comes back enabled.
        lockoutTimer = new System.Threading.Timer(_ =>
        {
            _ = InvokeAsync(StateHasChanged);
            if (LockoutSeconds <= 0)
            {
                lockoutTimer?.Dispose();
                lockoutTimer = null;
            }
        }, null, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1));
    }

    /// <summary>
    /// Removes all whitespace, upper-cases invariantly and truncates; null gives "". For example, "
    /// ab 12 cd ef gh " becomes "AB12CDEFGH", which is cut to "AB12CDEF".
    /// </summary>
    private static string Normalize(string? value)
    {
        var normalized = new string((value ?? "").Where(c => !char.IsWhiteSpace(c)).ToArray())
            .ToUpperInvariant();

        return normalized.Length <= CodeLength ? normalized : normalized[..CodeLength];
    }

    private static string ProceedLabel(SessionPreviewDto p)
    {
        if (p.CanJoin)
        {
            // Only an Ask policy that the code does not bypass needs the host's say,
            // so only then say so rather than promising an instant join.
            return p.Policy != Contracts.Enums.JoinPolicy.Ask || p.BypassesPolicy
                ? "Join session"
                : "Ask to join";
        }

        return p.BlockedReason ?? "You cannot join this session";
    }

    /// <summary>
    /// Any policy other than Ask or Locked, including values not listed here, shows as Open.
    /// </summary>
    private static string PolicyLabel(Contracts.Enums.JoinPolicy policy) => policy switch
    {
        Contracts.Enums.JoinPolicy.Ask => "Ask",
        Contracts.Enums.JoinPolicy.Locked => "Locked",
        _ => "Open",
    };

    /// <summary>
    /// Uses the same fallthrough as PolicyLabel, so those policies get the success style.
    /// </summary>
    private static string PolicyKind(Contracts.Enums.JoinPolicy policy) => policy switch
    {
        Contracts.Enums.JoinPolicy.Ask => "warning",
        Contracts.Enums.JoinPolicy.Locked => "danger",
        _ => "success",
    };

    /// <summary>
    /// Uses the same fallthrough again; any unlisted policy is described as open to anyone with the
    /// code.
    /// </summary>
    private static string PolicyHint(Contracts.Enums.JoinPolicy policy) => policy switch
    {
        Contracts.Enums.JoinPolicy.Ask => "The host has to admit you.",
        Contracts.Enums.JoinPolicy.Locked => "The host is not letting anyone new in.",
        _ => "Anyone with the code can join.",
    };

    /// <summary>
    /// Negative input is clamped to 0. Under an hour, seconds are shown padded: 125 gives "2 min 05
    /// s". An hour or more drops the seconds: 3725 gives "1 h 2 min", and 90000 gives "25 h 0 min".
    /// </summary>
    private static string Elapsed(int seconds)
    {
        var span = TimeSpan.FromSeconds(Math.Max(0, seconds));
        return span.TotalHours >= 1
            ? $"{(int)span.TotalHours} h {span.Minutes} min"
            : $"{span.Minutes} min {span.Seconds:00} s";
    }

    /// <summary>
    /// All three counts are always shown, zero included.
    /// </summary>
    private static string TrafficText(PreviewTrafficDto t) =>
        $"{t.Arrivals} arriving, {t.Departures} departing, {t.Crossings} crossing";

    public void Dispose()
    {
        // Unsubscribing first stops capacity events from queuing renders for a disposed card.
        Capacity.Changed -= HandleCapacityChanged;
        lockoutTimer?.Dispose();
        // Cancelled before disposal, so an in-flight lookup ends in the filtered catch rather than
        // touching a disposed token source.
        cts.Cancel();
        cts.Dispose();
    }
}
