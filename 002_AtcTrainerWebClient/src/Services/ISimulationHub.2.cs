using Microsoft.AspNetCore.SignalR.Client;

namespace AtcTrainer.Web.Client.Services;

/// <summary>Testable surface over a SignalR hub connection (wraps <see cref="HubConnection"/>).</summary>
public interface ISimulationHub : IAsyncDisposable
{
    HubConnectionState State { get; }
    event Func<string?, Task>? Reconnected;
    event Func<Exception?, Task>? Reconnecting;
    event Func<Exception?, Task>? Closed;

    IDisposable On<T>(string method, Action<T> handler);
    Task StartAsync(CancellationToken cancellationToken = default);
    /// <summary>
    /// The params overload cannot also take a cancellation token, so callers that need to cancel
    /// pass the arguments as an explicit array to the overload below.
    /// </summary>
    Task InvokeAsync(string method, params object?[] args);
    Task<T> InvokeAsync<T>(string method, params object?[] args);
    Task<T> InvokeAsync<T>(string method, object?[] args, CancellationToken cancellationToken);
}

public interface ISimulationHubFactory
{
    /// <summary>
    /// Each call returns a new, unstarted connection that the caller owns and must dispose.
    /// </summary>
    ISimulationHub Create();
}
