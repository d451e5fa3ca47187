namespace AtcTrainer.Web.Client.Services;

/// <summary>The waiting phase of an outstanding ask, and its terminal outcome.</summary>
public enum AskPhase
{
    /// <summary>
    /// Waiting is the only non-terminal phase after None; the rest are outcomes.
    /// </summary>
    None,
    Waiting,
    Denied,
    Banned,
    Expired,
    Failed,
}
