using AtcTrainer.Contracts.Reports;
using AtcTrainer.Contracts.Sessions;
using Microsoft.AspNetCore.Components;

namespace AtcTrainer.Web.Client.Shared;

/// <summary>
/// Renders one <see cref="ScoreBreakdownDto"/> — the total score, a per-category points +
/// finding-count summary table, the chronological list of every finding across all categories,
/// and a metrics row (command count, route efficiency, conflict rate).
///
/// Fires nothing and navigates nowhere — a pure rendering component.
///
/// The per-category summary table ALWAYS renders fully — it is the page's purpose. Only the
/// verbose per-finding detail list is gated, by <see cref="ShowFindingDetail"/> (default <c>true</c>).
/// </summary>
public partial class ScoreBreakdownView : ComponentBase
{
    /// <summary>The breakdown to render.</summary>
    [Parameter, EditorRequired]
    public required ScoreBreakdownDto Breakdown { get; set; }

    /// <summary>
    /// Whether the verbose per-finding detail list (the "Findings" <c>&lt;ul&gt;</c> below the
    /// summary table) renders. Defaults to <c>true</c>. The summary table is unconditional
    /// regardless of this flag.
    /// </summary>
    [Parameter]
    public bool ShowFindingDetail { get; set; } = true;

    /// <summary>
    /// Recomputed on every access, and the markup reads it twice per render. OrderBy is stable, so
    /// findings with equal SimTime keep their category order.
    /// </summary>
    private List<(string Category, FindingDto Finding)> AllFindings
        => Breakdown.Categories
            .SelectMany(c => c.Findings.Select(f => (c.DisplayName, f)))
            .OrderBy(x => x.f.SimTime)
            .ToList();

    /// <summary>
    /// Negative times clamp to 00:00. The mm format drops hours, so 3725 s shows as 02:05.
    /// </summary>
    private static string FormatSimTime(double simTimeSeconds)
        => TimeSpan.FromSeconds(Math.Max(0, simTimeSeconds)).ToString(@"mm\:ss");
}
