using AtcTrainer.Web.Client.Services;

namespace AtcTrainer.Web.Client.Tutorial;

public record TutorialStep(
    string Key,
    string Title,
    string Body,
    string? PageUrl = null,
    string? TargetSelector = null,
    Func<ActiveSimulationService, bool>? LiveCondition = null,
    double? OffsetXPercent = null,
    double? OffsetYPercent = null)
{
    /// <summary>
    /// When TargetSelector equals this value, the step highlights the first aircraft in the latest
    /// simulation snapshot instead of a page element.
    /// </summary>
    public const string AircraftHighlightSentinel = "__tutorial_aircraft__";
}
