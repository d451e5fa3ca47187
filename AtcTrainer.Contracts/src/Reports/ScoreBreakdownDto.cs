using AtcTrainer.Contracts.Sessions;

namespace AtcTrainer.Contracts.Reports;

/// <summary>
/// Per-category breakdown of <see cref="AtcTrainer.Contracts.Sessions.SessionReportDto.TotalScore"/>. Categories mirror the
/// canonical enum (separation, traffic, procedure, efficiency, recovery,
/// command_quality) so consumers can iterate consistently. Each
/// <see cref="CategoryScoreDto"/> carries the findings that drove its points.
/// </summary>
public record ScoreBreakdownDto(
    double TotalScore,
    List<CategoryScoreDto> Categories,
    ReportMetricsDto Metrics
);

/// <summary>
/// Points are in the same units as TotalScore, with Category as the stable key and DisplayName for
/// display.
/// </summary>
public record CategoryScoreDto(
    string Category,
    string DisplayName,
    double Points,
    List<FindingDto> Findings
);

/// <summary>
/// The ratio metrics are nullable and may be null; consumers need to handle null rather than read
/// zero.
/// </summary>
public record ReportMetricsDto(
    int CommandCount,
    double? RouteEfficiencyRatio,
    double? ConflictRatePerAircraftPeak
);
