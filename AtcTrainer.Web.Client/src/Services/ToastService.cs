namespace AtcTrainer.Web.Client.Services;

/// <summary>An ephemeral notification.</summary>
public sealed record Toast(Guid Id, string Message, ToastKind Kind, string? Title = null);

public interface IToastService
{
    event Action? Changed;

    /// <summary>Live toasts, oldest first. The viewport renders these.</summary>
    IReadOnlyList<Toast> Toasts { get; }

    /// <summary>
    /// Shows a toast. Returns it, so a caller that wants to dismiss it early can.
    /// A non-positive duration means "until dismissed".
    /// </summary>
    Toast Show(string message, ToastKind kind = ToastKind.Info, TimeSpan? duration = null, string? title = null);

    void Dismiss(Guid id);

    Toast Success(string message) => Show(message, ToastKind.Success);
    Toast Error(string message) => Show(message, ToastKind.Error);
    Toast Info(string message) => Show(message, ToastKind.Info);
    Toast Warning(string message) => Show(message, ToastKind.Warning);
}

/// <summary>
/// Singleton rather than scoped: a toast raised from a task continuation after the circuit
/// that spawned it has gone away still needs somewhere to live.
///
/// Bounded by count: once more than <see cref="MaxVisible"/> are live, the oldest goes.
/// </summary>
public sealed class ToastService(TimeProvider time) : IToastService
{
    public const int MaxVisible = 4;

    /// <summary>
    /// Each toast keeps its own timer so dismissal, early or capped, can stop it.
    /// </summary>
    private readonly List<(Toast Toast, ITimer? Timer)> _items = new();
    private readonly object _gate = new();

    public event Action? Changed;

    public IReadOnlyList<Toast> Toasts
    {
        get
        {
            // A copy is returned so the viewport can enumerate while timers remove items on other
            // threads.
            lock (_gate)
                return _items.Select(i => i.Toast).ToList();
        }
    }

    /// <summary>
    /// How long a toast of each kind stays by default. Errors outlast successes because they
    /// are the ones that ask something of the user. Warnings sit between.
    /// </summary>
    public static TimeSpan DefaultDuration(ToastKind kind) => kind switch
    {
        ToastKind.Error => TimeSpan.FromSeconds(12),
        ToastKind.Warning => TimeSpan.FromSeconds(9),
        _ => TimeSpan.FromSeconds(5),
    };

    public Toast Show(string message, ToastKind kind = ToastKind.Info, TimeSpan? duration = null, string? title = null)
    {
        var toast = new Toast(Guid.NewGuid(), message, kind, title);
        var life = duration ?? DefaultDuration(kind);

        // A non-positive duration, Timeout.InfiniteTimeSpan included, keeps the toast until
        // it is dismissed.
        ITimer? timer = null;
        if (life > TimeSpan.Zero)
            timer = time.CreateTimer(_ => Dismiss(toast.Id), null, life, Timeout.InfiniteTimeSpan);

        lock (_gate)
        {
            _items.Add((toast, timer));
            // With MaxVisible 4, a fifth Show evicts the oldest and disposes its timer so it never
            // fires for a gone toast.
            while (_items.Count > MaxVisible)
            {
                _items[0].Timer?.Dispose();
                _items.RemoveAt(0);
            }
        }

        // Raised outside the lock so a handler that reads Toasts cannot deadlock.
        Changed?.Invoke();
        return toast;
    }

    public void Dismiss(Guid id)
    {
        bool removed;
        lock (_gate)
        {
            // A timer firing for an already evicted or dismissed toast finds nothing and raises no
            // Changed.
            var index = _items.FindIndex(i => i.Toast.Id == id);
            removed = index >= 0;
            if (removed)
            {
                _items[index].Timer?.Dispose();
                _items.RemoveAt(index);
            }
        }

        if (removed)
            Changed?.Invoke();
    }
}
