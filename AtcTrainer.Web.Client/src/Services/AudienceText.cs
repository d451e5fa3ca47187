using AtcTrainer.Contracts.Enums;

namespace AtcTrainer.Web.Client.Services;

/// <summary>
/// The words that say who a join code admits — one place, so the explanation
/// under the audience picker can never drift from the labels other hosts' people read.
/// </summary>
public static class AudienceText
{
    /// <summary>
    /// Why an assignment's host sees the code admitting members of the class specifically
    /// rather than picking the audience.
    /// </summary>
    public const string AssignmentReason = "Limited to this assignment's class";

    /// <summary>
    /// Says who a Simulation code admits for a live simulation.
    /// </summary>
    /// <param name="isAssignment">
    /// An assignment's host, whose code admits the members of the class whatever the audience.
    /// </param>
    public static string Label(JoinAudience audience, bool isAssignment = false) =>
        isAssignment ? "Members of the class" : audience switch
        {
            JoinAudience.Organization => "Members of the host's organization",
            JoinAudience.Class => "People in the host's classes",
            _ => "Anyone with the code",
        };

    /// <summary>
    /// The picker's own words, which name the options rather than describing a code.
    /// </summary>
    public static string Option(JoinAudience audience) => audience switch
    {
        JoinAudience.Organization => "My organization",
        JoinAudience.Class => "My classes",
        _ => "Anyone with the code",
    };

    /// <summary>
    /// What the picker tells a host about the option they are choosing.
    /// </summary>
    public static string Hint(JoinAudience audience) => audience switch
    {
        JoinAudience.Organization => "Only members of your organization can join.",
        JoinAudience.Class => "Only people who share an active class with you can join.",
        _ => "Anyone who has the code can join.",
    };
}
