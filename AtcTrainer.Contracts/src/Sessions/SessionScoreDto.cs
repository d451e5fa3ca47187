namespace AtcTrainer.Contracts.Sessions;

/// <summary>
/// Breakdown of a session's score — total plus individual findings.
/// </summary>
public record SessionScoreDto(
    Guid SessionId,
    double TotalScore,
    List<FindingDto> Findings);

/// <summary>
/// A single rule violation or adjustment found during scoring.
/// </summary>
public record FindingDto(
    string RuleId,
    string Description,
    double Points,
    double SimTime,
    string Category = "other",
    string? Callsign = null);
