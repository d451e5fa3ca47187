/*
 * Carries six doubles: top, left, width, height, plus viewport width and height.
 */
namespace AtcTrainer.Web.Client.Tutorial;

public record TutorialHighlightResult(double Top, double Left, double Width, double Height,
    double ViewportWidth, double ViewportHeight);
