using AtcTrainer.Contracts.Capacity;
using AtcTrainer.Web.Client.Services.Api;

namespace AtcTrainer.Web.Client.Services;

/// <summary>
/// The browser's copy of the site's capacity, holding the server's word rather than guessing
/// one of its own.
/// </summary>
/// <remarks>
/// Polls the server on a timer, and applies a returned status only when its
/// <see cref="CapacityStatusDto.UpdatedAt"/> is at least as new as the one already held, so a
/// late reply cannot knock the page back to a reading it has already outgrown.
/// </remarks>
public sealed class CapacityService : IDisposable
{
    /// <summary>How often the page re-reads the server's state.</summary>
    public static readonly TimeSpan DefaultPollInterval = TimeSpan.FromSeconds(15);

    private readonly IPublicApi _api;
    private readonly TimeSpan _interval;
    private Timer? _timer;
    private int _refreshing;

    public CapacityService(IPublicApi api, TimeSpan? pollInterval = null)
    {
        _api = api;
        _interval = pollInterval ?? DefaultPollInterval;
        // Starts at MinValue so the first real status, whatever its UpdatedAt, is never rejected
        // as stale.
        Current = new CapacityStatusDto(CapacityLevel.Normal, Array.Empty<string>(), DateTimeOffset.MinValue, SimulationAvailable: true);
    }

    /// <summary>The state the page currently acts on.</summary>
    public CapacityStatusDto Current { get; private set; }

    /// <summary>Raised when the words the page should show, or whether voice is available, changed.</summary>
    public event Action? Changed;

    /// <summary>The exact words the page shows for the current <see cref="Current"/>.</summary>
    public string? Message => CapacityText.For(Current);

    /// <summary>
    /// Whether to offer voice at all — the simulation being available *and* the site being at
    /// its normal level.
    /// </summary>
    public bool VoiceAvailable => Current.Level == CapacityLevel.Normal && Current.SimulationAvailable;

    /// <summary>
    /// Whether to let a session start. Button-only still allows it, with voice switched off.
    /// </summary>
    public bool CanStartSession => Current.Level != CapacityLevel.Full && Current.SimulationAvailable;

    /// <summary>
    /// Starts the poll, once and on a background timer — never inside a Blazor render.
    /// </summary>
    public void EnsureStarted()
    {
        if (_timer is not null)
            return;
        // Due time zero makes the first poll run at once; the discard keeps the timer callback
        // from awaiting.
        _timer = new Timer(_ => _ = RefreshAsync(), null, TimeSpan.Zero, _interval);
    }

    /// <summary>
    /// Re-reads the server's state. Concurrent calls are collapsed to one request, and a failed
    /// request keeps the state already held rather than inventing one.
    /// </summary>
    public async Task RefreshAsync()
    {
        // Exchange returns the previous flag, so only the caller that flips 0 to 1 proceeds; a
        // tick arriving mid-request is dropped, not queued.
        if (Interlocked.Exchange(ref _refreshing, 1) == 1)
            return;
        try
        {
            var status = await _api.GetCapacityStatusAsync();
            if (status is not null)
                Apply(status);
        }
        catch (Exception)
        {
            // A failed poll keeps the last status held.
        }
        finally
        {
            // Cleared in finally so a thrown request cannot leave the flag set and stop every
            // later poll.
            Interlocked.Exchange(ref _refreshing, 0);
        }
    }

    /// <summary>
    /// Applies a status pushed over the streaming hub, which is what corrects a "servers are full"
    /// reading the instant one frees rather than on the next poll.
    /// </summary>
    public void Apply(CapacityStatusDto status)
    {
        // An equal timestamp still applies, so NoteFull's reading, which keeps the held UpdatedAt,
        // is replaced by the next poll carrying that same time.
        if (status.UpdatedAt < Current.UpdatedAt)
            return;
        // A null Reasons is stored as empty so SequenceEqual on Current.Reasons never sees null.
        var reasons = status.Reasons ?? Array.Empty<string>();
        var changed = status.Level != Current.Level
            || status.SimulationAvailable != Current.SimulationAvailable
            || !reasons.SequenceEqual(Current.Reasons);
        // Stored even when nothing visible changed, so a newer UpdatedAt still advances the
        // staleness floor.
        Current = status with { Reasons = reasons };
        if (changed)
            Changed?.Invoke();
    }

    /// <summary>
    /// Enters <c>full</c> locally, the instant a request is refused with a capacity message.
    /// </summary>
    /// <remarks>
    /// Waiting on the poll after a refusal would leave the page offering the button for up to
    /// <see cref="DefaultPollInterval"/> on what the server has just said. The reading keeps the
    /// held <c>UpdatedAt</c>, so the next poll replaces it.
    /// </remarks>
    public void NoteFull()
    {
        // Skipped when already full, so repeated refusals raise Changed at most once.
        if (Current.Level != CapacityLevel.Full)
            Apply(Current with { Level = CapacityLevel.Full, Reasons = ["hub_refusal"] });
    }

    public void Dispose() => _timer?.Dispose();
}
