using MessagePack;

namespace AtcTrainer.Contracts.Simulation;

/// <summary>
/// Binary MessagePack serialization for the live-simulation protocol. The contracts carry no <c>MessagePackObject</c>
/// attributes, so the contractless resolver serializes them from their public members and constructors.
/// </summary>
public static class SimulationMessagePack
{
    /// <summary>
    /// Contractless serialization is positional by constructor order, so members may only be
    /// appended; reordering or inserting shifts every later field on the wire.
    /// </summary>
    public static MessagePackSerializerOptions Options { get; } =
        MessagePackSerializerOptions.Standard
            .WithResolver(MessagePack.Resolvers.ContractlessStandardResolver.Instance)
            // Incoming payloads are untrusted, so the UntrustedData depth/size ceilings apply.
            .WithSecurity(MessagePack.MessagePackSecurity.UntrustedData);
}
