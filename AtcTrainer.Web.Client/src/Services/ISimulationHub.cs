using AtcTrainer.Contracts.Simulation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;

namespace AtcTrainer.Web.Client.Services;

/// <summary>
/// The slice of <see cref="HubConnection"/> the simulation UI actually uses, so components
/// can be driven against a test double without opening a real connection.
/// </summary>
public interface ISimulationHub : IAsyncDisposable
{
    HubConnectionState State { get; }

    /// <summary>Registers a handler for a hub message. Returns a subscription to cancel it.</summary>
    IDisposable On<T>(string method, Action<T> handler);

    Task StartAsync(CancellationToken cancellationToken = default);

    /// <summary>Invokes a hub method and waits for it to return.</summary>
    /// <remarks>
    /// The params overload cannot also take a cancellation token, so callers that need to cancel
    /// pass the arguments as an explicit array to the overload below.
    /// </remarks>
    Task InvokeAsync(string method, params object?[] args);

    /// <summary>Invokes a hub method and waits for its value.</summary>
    Task<T> InvokeAsync<T>(string method, params object?[] args);

    /// <summary>
    /// Invokes a hub method that can be cancelled, so a server that has stopped answering
    /// surfaces as an <see cref="OperationCanceledException"/>.
    /// </summary>
    Task<T> InvokeAsync<T>(string method, object?[] args, CancellationToken cancellationToken);

    /// <summary>
    /// Raised when the connection re-establishes after a drop, with the new connection id.
    /// </summary>
    event Func<string?, Task>? Reconnected;

    /// <summary>Raised when the connection drops and automatic reconnect begins.</summary>
    event Func<Exception?, Task>? Reconnecting;

    /// <summary>Raised when the connection closes for good, after reconnect is exhausted.</summary>
    event Func<Exception?, Task>? Closed;
}

public interface ISimulationHubFactory
{
    /// <summary>
    /// Each call returns a new, unstarted connection that the caller owns and must dispose.
    /// </summary>
    ISimulationHub Create();
}

/// <summary>
/// Forwards to <see cref="HubConnection"/>, re-raising its connection events as its own.
/// </summary>
public sealed class SignalRSimulationHub : ISimulationHub
{
    private readonly HubConnection _connection;

    public SignalRSimulationHub(HubConnection connection)
    {
        _connection = connection;
        // Forwarders are attached once here; with no subscriber each returns a completed task so
        // the connection is not handed null.
        connection.Reconnected += id => Reconnected?.Invoke(id) ?? Task.CompletedTask;
        connection.Reconnecting += ex => Reconnecting?.Invoke(ex) ?? Task.CompletedTask;
        connection.Closed += ex => Closed?.Invoke(ex) ?? Task.CompletedTask;
    }

    public HubConnectionState State => _connection.State;

    public event Func<string?, Task>? Reconnected;

    public event Func<Exception?, Task>? Reconnecting;

    public event Func<Exception?, Task>? Closed;

    public IDisposable On<T>(string method, Action<T> handler) =>
        _connection.On(method, handler);

    public Task StartAsync(CancellationToken cancellationToken = default) =>
        _connection.StartAsync(cancellationToken);

    public Task InvokeAsync(string method, params object?[] args) =>
        _connection.InvokeCoreAsync(method, args);

    public Task<T> InvokeAsync<T>(string method, params object?[] args) =>
        _connection.InvokeCoreAsync<T>(method, args);

    public Task<T> InvokeAsync<T>(string method, object?[] args, CancellationToken cancellationToken) =>
        _connection.InvokeCoreAsync<T>(method, args, cancellationToken);

    public ValueTask DisposeAsync() => _connection.DisposeAsync();
}

/// <summary>
/// Builds a hub connection pointed at this site, speaking MessagePack rather than JSON.
/// </summary>
public sealed class SignalRSimulationHubFactory(NavigationManager nav) : ISimulationHubFactory
{
    public ISimulationHub Create() => new SignalRSimulationHub(
        new HubConnectionBuilder()
            // The protocol version rides on the hub URL (ADR 0022).
            .WithUrl(nav.ToAbsoluteUri("/hubs/simulation?protocol=6"))
            .AddMessagePackProtocol(options =>
                // MessagePack's default serializer ignores [JsonPropertyName], so the shared
                // options keep the wire shape in step with the contracts.
                options.SerializerOptions = SimulationMessagePack.Options)
            .WithAutomaticReconnect()
            .Build());
}
