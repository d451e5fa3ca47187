/*
 * Code-behind for a library browsing page that splits its work between a browse model and a clone
 * model. The clone model is built on top of the browse model. The page restores the browse model's
 * state, loads it, and re-renders whenever the model raises Changed. Dispose removes the Changed
 * handler and the persisting subscription.
 */
using AtcTrainer.Web.Client.Services;
using AtcTrainer.Web.Client.Services.Api;
using AtcTrainer.Web.Client.Shared.Editor;
using Microsoft.AspNetCore.Components;

namespace AtcTrainer.Web.Client.Pages.WorldEditor;

public partial class Library : IDisposable
{
    [Inject]
    private PersistentComponentState ApplicationState { get; set; } = default!;

    [Inject]
    private IToastService Toasts { get; set; } = default!;

    [Inject]
    private IWorldEditorApi WorldClient { get; set; } = default!;

    [Inject]
    private ILibraryApi LibraryClient { get; set; } = default!;

    PersistingComponentStateSubscription persistingSubscription;
    LibraryBrowseModel browse = null!;
    LibraryCloneModel clone = null!;

    /// <summary>
    /// This rebuilds the view on each access, and the paging callbacks are bound to this component
    /// so it re-renders after they complete.
    /// </summary>
    LibraryBrowseView Browse => browse.BrowseView(
        EventCallback.Factory.Create<int>(this, browse.OnPageChangedAsync),
        EventCallback.Factory.Create<int>(this, browse.OnPageSizeChangedAsync));

    protected override async Task OnInitializedAsync()
    {
        browse = new LibraryBrowseModel(LibraryClient, WorldClient, ApplicationState, Toasts);
        // The browse model must exist first because the clone model takes it.
        clone = new LibraryCloneModel(LibraryClient, browse, Toasts);
        browse.Changed += OnModelChanged;

        persistingSubscription = ApplicationState.RegisterOnPersisting(() =>
        {
            browse.Persist();
            return Task.CompletedTask;
        });

        // Restore runs before loading, so restored data is shown first; a server-paged list still asks the
        // server again.
        browse.Restore();
        await browse.EnsureLoadedAsync();
    }

    /// <summary>
    /// InvokeAsync runs StateHasChanged on the renderer's context whatever thread raised Changed.
    /// </summary>
    void OnModelChanged() => InvokeAsync(StateHasChanged);

    public void Dispose()
    {
        // Unhooking here stops the longer-lived model from calling into a disposed component.
        browse.Changed -= OnModelChanged;
        persistingSubscription.Dispose();
    }
}
