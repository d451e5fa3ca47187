namespace AtcTrainer.Web.Client.Shared;

// Page-scoped coordinator for the popover multiselects: opening one popover
// closes whichever other is open, so only one panel is open at a time.
public sealed class MultiSelectCoordinator
{
    private MultiSelect? openInstance;

    internal void NotifyOpened(MultiSelect instance)
    {
        // Reopening the instance that is already open does not close it.
        if (openInstance is not null && !ReferenceEquals(openInstance, instance))
        {
            openInstance.ForceClose();
        }
        // Nothing here clears the reference when a panel closes on its own, so a later open may
        // ForceClose a panel that is already closed.
        openInstance = instance;
    }
}
