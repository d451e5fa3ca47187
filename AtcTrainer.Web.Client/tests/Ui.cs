using Bunit;

namespace AtcTrainer.Web.Client.Tests;

/// <summary>Page actions for pages that render again as their loads come in.</summary>
internal static class Ui
{
    /// <summary>
    /// Runs a page action (awaiting its event handler) once it can be done: an element may not be there
    /// yet, or a found one may already have been replaced (its event not sent), or what is asserted may
    /// not have arrived yet; each of those is tried again until the wait is over.
    /// </summary>
    public static async Task Act(Func<Task> action, int seconds = 10)
    {
        for (var until = DateTime.UtcNow.AddSeconds(seconds); ; await Task.Delay(50))
        {
            try { await action(); return; }
            catch (Exception e) when (e is ElementNotFoundException or Bunit.Rendering.UnknownEventHandlerIdException or MissingEventHandlerException
                or InvalidOperationException or ArgumentOutOfRangeException or Xunit.Sdk.XunitException && DateTime.UtcNow < until) { }
        }
    }
}
