using AtcTrainer.Web.Client.Services;

namespace AtcTrainer.Web.Client.Tutorial;

public record TutorialStep(
    string Key,
    string Title,
    string Body,
    string? Route = null,
    string? Selector = null,
    Func<ActiveSimulationService, bool>? IsComplete = null,
    double? OffsetX = null,
    double? OffsetY = null)
{
    /// <summary>
    /// When Selector equals this value, the step highlights the first aircraft in the latest
    /// simulation snapshot instead of a page element.
    /// </summary>
    public const string AircraftHighlightSentinel = "__tutorial_aircraft__";
}
