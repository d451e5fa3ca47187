namespace AtcTrainer.Contracts.Simulation;

/// <summary>
/// Client → Sim during a session: report current P2P voice transport
/// (direct vs relay links, relay bytes received).
/// </summary>
public record PeerVoiceReportDto(
    int DirectLinks,
    int RelayLinks,
    long RelayBytesReceived);
