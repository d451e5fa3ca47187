using System.Net.Http;
using AtcTrainer.Web.Client.Shared;
using Microsoft.AspNetCore.Components;

namespace AtcTrainer.Web.Client.Pages.Admin;

/// <summary>
/// An administration page that lists one kind of item with a filter box, a create / edit form and
/// a delete confirmation.
/// </summary>
public abstract class AdminListPageBase<TItem> : AdminPageBase where TItem : class
{
    /// <summary>The full list.</summary>
    protected List<TItem>? items;

    /// <summary>The filter box's current text.</summary>
    protected string filterText = "";

    /// <summary>Whether the create / edit form is showing.</summary>
    protected bool showForm;

    /// <summary>The item being edited, or <see langword="null"/> while creating a new one.</summary>
    protected Guid? editingId;

    /// <summary>Why the last save failed, or <see langword="null"/> when it did not.</summary>
    protected string? formError;

    /// <summary>Whether a save is in flight.</summary>
    protected bool saving;

    /// <summary>Fetches the list from the server.</summary>
    protected abstract Task<List<TItem>> FetchItemsAsync();

    /// <summary>Deletes one item on the server.</summary>
    protected abstract Task<HttpResponseMessage> DeleteItemAsync(TItem item);

    /// <summary>The message shown once an item has been deleted, naming that item.</summary>
    protected abstract string DeletedMessage(TItem item);

    /// <summary>The item a delete confirmation is open for, or <see langword="null"/> when none is.</summary>
    protected TItem? PendingDelete { get; private set; }

    /// <summary>The state key this page's loaded items are prerendered under.</summary>
    protected virtual string ItemsKey => "items";

    /// <summary>Runs after the list is loaded, to prepare anything derived from it.</summary>
    protected virtual void OnItemsLoaded()
    {
    }

    /// <inheritdoc />
    protected override Task LoadAsync() =>
        TryLoadAsync(async () =>
        {
            // The list is replaced only when the fetch succeeds; on failure the earlier list stays
            // and LoadError is set.
            items = await FetchItemsAsync();
            // Runs after both fetching and restoring, so derived data is rebuilt the same way on
            // either path.
            OnItemsLoaded();
        });

    /// <inheritdoc />
    protected override bool TryRestoreState()
    {
        // A missing key means no prerendered list, so the caller falls back to a normal load.
        if (!TryTake<List<TItem>>(ItemsKey, out var restored))
        {
            return false;
        }

        items = restored;
        OnItemsLoaded();

        return true;
    }

    /// <inheritdoc />
    protected override void PersistState() => Persist(ItemsKey, items);

    /// <summary>Opens the delete confirmation for an item.</summary>
    protected void RequestDelete(TItem item) => PendingDelete = item;

    /// <summary>Closes the delete confirmation without deleting anything.</summary>
    protected void CancelDelete() => PendingDelete = null;

    /// <summary>Closes the create / edit form without saving, whatever had been typed into it.</summary>
    protected void CloseForm()
    {
        showForm = false;
        formError = null;
    }

    /// <summary>Acts on the confirmation the member gave in answer to <see cref="PendingDelete"/>.</summary>
    protected async Task ConfirmDeleteAsync()
    {
        if (PendingDelete is not { } item)
        {
            return;
        }

        // Cleared before the server call, so the confirmation closes straight away and a second
        // confirm during the call finds nothing pending and returns.
        PendingDelete = null;

        if (await RunActionAsync(() => DeleteItemAsync(item), DeletedMessage(item)))
        {
            // The list is reloaded only after a delete the server accepted; a refused delete
            // leaves it as it was.
            await LoadAsync();
        }
    }

    /// <summary>
    /// Performs a save and reports its outcome, closing the form and reloading the list when the
    /// server accepts it.
    /// </summary>
    protected async Task SubmitFormAsync(Func<Task<HttpResponseMessage>> call, string successMessage)
    {
        // The previous error is cleared first so a retry does not keep showing an outdated
        // message.
        formError = null;
        saving = true;

        try
        {
            var response = await call();
            if (response.IsSuccessStatusCode)
            {
                // The form closes only on success; on failure it stays open with the typed values
                // and an error beside it.
                showForm = false;
                Toasts.Success(successMessage);
                await LoadAsync();
            }
            else
            {
                formError = await ApiProblem.ReadMessageAsync(response);
            }
        }
        catch (HttpRequestException)
        {
            formError = "Could not reach the server. Your changes are still here; try again.";
        }
        finally
        {
            // Always reset, so the save button is enabled again after success, refusal or an
            // exception.
            saving = false;
        }
    }
}
