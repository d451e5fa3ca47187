using AtcTrainer.Contracts.Capacity;

namespace AtcTrainer.Web.Client.Services;

/// <summary>
/// The exact words the site shows a visitor about capacity.
/// </summary>
/// <remarks>
/// One constant per condition, so the page, its bell and its screen reader never diverge, and so
/// a test can reference the wording rather than retyping it where a render asserts it.
/// </remarks>
public static class CapacityText
{
    /// <summary>
    /// Voice and speech are off; the simulation is otherwise unchanged.
    /// </summary>
    public const string ButtonOnly =
        "Our servers are busy right now. You can still run the simulation using the buttons only "
        + "(voice and speech are switched off), or come back a little later.";

    /// <summary>No new session can start.</summary>
    public const string Full =
        "Our servers are full. Please come back in a few minutes; sessions already running are not affected.";

    /// <summary>
    /// The simulator itself is unavailable, as distinct from capacity being full; the rest of
    /// the site still works.
    /// </summary>
    public const string SimulationUnavailable =
        "The simulator is temporarily unavailable. The rest of the site still works.";

    /// <summary>
    /// Shown when voice is switched off because the servers are busy.
    /// </summary>
    public const string VoiceOff = "Voice is switched off while our servers are busy. Use the numpad and the buttons instead.";

    /// <summary>
    /// The words for a status, or <c>null</c> when there is nothing to say.
    /// </summary>
    public static string? For(CapacityStatusDto status)
    {
        // Unavailability is checked first and outranks every level, so a Full site with the
        // simulator down shows the unavailable text.
        if (!status.SimulationAvailable)
            return SimulationUnavailable;
        // Normal, and any level not named here, has nothing to say.
        return status.Level switch
        {
            CapacityLevel.ButtonOnly => ButtonOnly,
            CapacityLevel.Full => Full,
            _ => null,
        };
    }

    /// <summary>
    /// Whether a failure message is the server refusing a *new* session because it is full,
    /// recognised by the <c>capacity_full</c> code it carries.
    /// </summary>
    public static bool IsFullRefusal(string? message) =>
        message?.Contains("capacity_full", StringComparison.Ordinal) ?? false;
}
