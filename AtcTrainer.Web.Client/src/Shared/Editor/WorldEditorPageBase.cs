using System.Net.Http.Json;
using AtcTrainer.Contracts;
using AtcTrainer.Web.Client.Services;
using AtcTrainer.Web.Client.Services.Api;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace AtcTrainer.Web.Client.Shared.Editor;

/// <summary>
///     Shared behaviour for the admin world-editor list pages — load state, filters,
///     paging, client-side pagination and the modal CRUD flow — so each page keeps only its own
///     form fields, payload mapping and entity-specific extension points.
/// </summary>
public abstract class WorldEditorPageBase<TDto> : ComponentBase, IDisposable where TDto : class
{
    private readonly CancellationTokenSource disposed = new();

    /// <summary>
    /// Set only by an unfiltered load that came back truncated; while false the whole list is in
    /// memory and filtering stays local.
    /// </summary>
    private bool capHit;

    /// <summary>
    /// Replaced on every keystroke once the cap is hit, so only the last keystroke within the delay
    /// triggers a fetch.
    /// </summary>
    private CancellationTokenSource? searchDebounce;
    private const int SearchDebounceMs = 250;

    /// <summary>
    ///     Cancels its source on <see cref="Dispose" />, so an API call still in flight when
    ///     the admin navigates away is cancelled rather than completing against a discarded component.
    /// </summary>
    protected CancellationToken DisposalToken => disposed.Token;

    protected List<FilterPopout.Group> filterGroups = new();

    protected string filterText = "";

    protected bool hasConflict;

    /// <summary>
    ///     Delete confirmation modal shows whenever this holds a record; null keeps it closed.
    /// </summary>
    protected TDto? pendingDelete;
    protected int page = 1;

    protected int pageSize = 25;

    /// <summary>
    ///     Controls the Built-in/User source filter on the primary list. This is a list-filter
    ///     concern, separate from an entity's own Builtin flag. On by default.
    /// </summary>
    protected bool showBuiltIns = true;

    private Microsoft.AspNetCore.Components.PersistingComponentStateSubscription persistingSubscription;

    /// <summary>
    ///     Total entity count from the API's <c>X-Total-Count</c> header, or the loaded list's
    ///     count when the header is absent.
    /// </summary>
    protected int TotalCount { get; private set; }

    protected bool IsTruncated { get; private set; }

    protected string? loadError;

    protected Guid? editingId;

    protected string? editingVersion;

    protected bool isAdmin, isCurator;

    protected string? saveError;

    protected bool showForm;

    [Inject] protected IWorldEditorApi WorldClient { get; set; } = null!;

    [Inject] protected IAccountApi AccountClient { get; set; } = null!;

    [Inject] protected IJSRuntime JS { get; set; } = null!;

    /// <summary>
    ///     Carries a user-facing "saved"/"deleted" confirmation out to the app-level
    ///     <c>ToastContainer</c>.
    /// </summary>
    [Inject] protected IToastService Toasts { get; set; } = null!;

    [Inject] protected PersistentComponentState ApplicationState { get; set; } = null!;

    protected override async Task OnInitializedAsync()
    {
        // Registered before the restore check so the page's state is persisted whether or not
        // it was restored this time.
        this.persistingSubscription = this.ApplicationState.RegisterOnPersisting(this.PersistLoadedState);

        // A restored page already holds its list and permissions, so fetching again would only
        // repeat the prerender's work.
        if (this.TryRestoreFromPersistedState())
        {
            return;
        }

        // Permissions and the list load in parallel; a permissions failure does not block the
        // list.
        await Task.WhenAll(this.LoadPermissionsAsync(), this.LoadAsync());
    }

    /// <summary>
    ///     When the server's prerender finished loading this page, <c>PersistLoadedState</c> wrote
    ///     that result out to <c>PersistentComponentState</c> — pick it back up here so the initial
    ///     interactive load skips re-fetching (and its brief loading flash).
    /// </summary>
    private bool TryRestoreFromPersistedState()
    {
        // All three flags and the entity list must restore together; if any is missing the page
        // loads fresh rather than showing a half-restored state.
        if (!this.ApplicationState.TryTakeFromJson<bool>("isAdmin", out var isAdmin) ||
            !this.ApplicationState.TryTakeFromJson<bool>("isCurator", out var isCurator) ||
            !this.ApplicationState.TryTakeFromJson<bool>("showBuiltIns", out var showBuiltIns) ||
            !this.TryRestoreEntities())
        {
            return false;
        }

        this.isAdmin = isAdmin;
        this.isCurator = isCurator;
        this.showBuiltIns = showBuiltIns;

        // The paging pair is optional; without it the counts stay at zero and capHit stays false
        // until the next unfiltered load.
        if (this.ApplicationState.TryTakeFromJson<int>("TotalCount", out var totalCount) &&
            this.ApplicationState.TryTakeFromJson<bool>("IsTruncated", out var isTruncated))
        {
            this.TotalCount = totalCount;
            this.IsTruncated = isTruncated;
            // Restoring capHit with IsTruncated keeps the first keystroke after restore searching
            // the server, as it would have after a live load.
            this.capHit = isTruncated;
        }

        this.BuildFilterGroups();
        return true;
    }

    private Task PersistLoadedState()
    {
        this.ApplicationState.PersistAsJson("TotalCount", this.TotalCount);
        this.ApplicationState.PersistAsJson("IsTruncated", this.IsTruncated);
        this.ApplicationState.PersistAsJson("isAdmin", this.isAdmin);
        this.ApplicationState.PersistAsJson("isCurator", this.isCurator);
        this.ApplicationState.PersistAsJson("showBuiltIns", this.showBuiltIns);
        this.PersistEntities();
        return Task.CompletedTask;
    }

    /// <summary>
    ///     Restores the entity list this page loaded (and anything derived from it) from
    ///     <c>PersistentComponentState</c>; false when nothing could be restored.
    /// </summary>
    protected abstract bool TryRestoreEntities();

    /// <summary>
    ///     Persists the loaded entity list so <see cref="TryRestoreEntities" /> can restore it on
    ///     the interactive load.
    /// </summary>
    protected abstract void PersistEntities();

    protected bool TryTake<T>(string key, out T value)
    {
        if (this.ApplicationState.TryTakeFromJson<T>(key, out var taken))
        {
            // The null-forgiving operator passes a persisted null through as the value; callers
            // receive it with a true result.
            value = taken!;
            return true;
        }

        value = default!;
        return false;
    }

    protected virtual void BuildFilterGroups()
    {
    }

    /// <summary>
    /// The debounce is cancelled before the disposal token so a pending search wakes, sees
    /// cancellation and returns without loading.
    /// </summary>
    public virtual void Dispose()
    {
        this.persistingSubscription.Dispose();
        this.searchDebounce?.Cancel();
        this.searchDebounce?.Dispose();
        this.disposed.Cancel();
        this.disposed.Dispose();
    }

    /// <summary>
    ///     Fetches the primary list and reads the response's pagination headers into
    ///     <see cref="TotalCount" /> and <see cref="IsTruncated" />. The filter text is sent as the
    ///     search only once an unfiltered load has come back truncated (<see cref="capHit" />); an
    ///     unfiltered load sets <see cref="capHit" /> again from its own result. The response is
    ///     disposed here so the caller doesn't have to remember.
    /// </summary>
    protected async Task<List<TDto>> FetchPrimaryListAsync()
    {
        // Before the cap is hit the filter text is not sent, so the full list comes back and local
        // filtering covers it.
        var search = this.capHit ? this.filterText.Trim() : "";
        using var response = await this.WorldClient.ListAsync(this.ApiPath, search, this.DisposalToken);
        response.EnsureSuccessStatusCode();
        var result = await response.Content.ReadFromJsonAsync<List<TDto>>(this.DisposalToken);
        // Any header value equal to "true", ignoring case, marks the result truncated; a missing
        // header means not truncated.
        this.IsTruncated = response.Headers.TryGetValues("X-Result-Truncated", out var truncatedValues) &&
                           truncatedValues.Any(v =>
                               string.Equals(v, "true", StringComparison.OrdinalIgnoreCase));
        // Falls back to the returned row count, and to 0 when the body is null, so a missing or
        // unparsable header still gives a usable total.
        this.TotalCount = response.Headers.TryGetValues("X-Total-Count", out var countValues) &&
                          int.TryParse(countValues.FirstOrDefault(), out var parsedCount)
            ? parsedCount
            : result?.Count ?? 0;
        // A searched result is truncated against the search, not the full list, so only an
        // unfiltered load may reset capHit.
        if (search.Length == 0)
        {
            this.capHit = this.IsTruncated;
        }

        return result;
    }

    protected async Task LoadPermissionsAsync()
    {
        try
        {
            // A null permission list is treated as empty, leaving both flags false.
            var perms = await this.AccountClient.GetPermissionsAsync(this.DisposalToken) ?? [];
            this.isAdmin = perms.Contains("world_editor.make_builtin");
            this.isCurator = perms.Contains("world_editor.manage_curated");
        }
        catch (Exception)
        {
            this.isAdmin = false;
            this.isCurator = false;
        }
    }

    /// <summary>
    ///     Shared text-filter callback for every world editor page's toolbar. Until a load has
    ///     come back <see cref="IsTruncated" /> (see <see cref="capHit" />), everything's already in
    ///     memory, so typing just re-filters it locally — no re-fetch. Once the cap has been hit,
    ///     searching re-fetches from the server (debounced by <see cref="SearchDebounceMs" />) so a
    ///     name filter can still find entities past the cap.
    /// </summary>
    protected async Task OnFilterTextChanged(ChangeEventArgs e)
    {
        this.filterText = e.Value?.ToString() ?? "";
        // Filtering can shrink the list below the current page, so paging restarts at the first
        // page.
        this.page = 1;
        if (!this.capHit)
        {
            return;
        }

        this.searchDebounce?.Cancel();
        this.searchDebounce?.Dispose();
        // The local copy keeps this call awaiting its own source even after a later keystroke
        // replaces the field.
        var cts = this.searchDebounce = new CancellationTokenSource();
        try
        {
            await Task.Delay(SearchDebounceMs, cts.Token);
        }
        catch (TaskCanceledException)
        {
            return;
        }

        await this.LoadAsync();
        this.StateHasChanged();
    }

    protected void OnFilterGroupsChanged()
    {
        this.page = 1;
        this.StateHasChanged();
    }

    /// <summary>
    ///     Whether the row's value for this group passes the group's current state — always true if
    ///     the group hasn't been toggled away from its default (nothing selected) at all.
    /// </summary>
    protected bool GroupAllows(int groupIndex, string key) =>
        this.filterGroups.Count == 0 || this.filterGroups[groupIndex].Selected.Count == 0 ||
        this.filterGroups[groupIndex].Selected.Contains(key);

    /// <summary>
    ///     Whether the row's own free-text fields pass the toolbar filter.
    /// </summary>
    protected bool TextMatches(params string[] fields) =>
        string.IsNullOrWhiteSpace(this.filterText) ||
        fields.Any(f => f.Contains(this.filterText, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    ///     Prompts before discarding the currently-open (un-saved) create/edit form, if there is
    ///     one — clicking "+ New Airport" (or any other list page's New button) while the form is
    ///     already showing would otherwise silently wipe out whatever the user had filled in so far,
    ///     with no way to get it back.
    /// </summary>
    protected async Task StartCreateAsync()
    {
        // The confirm prompt only appears when a form is already open; a closed form opens
        // straight away.
        if (this.showForm && !await this.JS.InvokeAsync<bool>("confirm",
                "Are you sure you want to clear the create form? You'll lose all already filled in information."))
        {
            return;
        }

        this.StartCreate();
    }

    protected void OpenForm(Guid? id = null, string? version = null)
    {
        this.editingId = id;
        // The version is sent with an update so the server can reject a save made against a stale
        // copy.
        this.editingVersion = version;
        this.saveError = null;
        this.hasConflict = false;
        this.showForm = true;
    }

    /// <summary>
    ///     Re-fetches the list (not necessarily the same record — "Reload latest" doesn't re-open
    ///     the form on any particular entity, just gets the conflict out of the way so it can be
    ///     retried) and puts the page back to ready state.
    /// </summary>
    protected async Task ReloadLatestAsync()
    {
        this.hasConflict = false;
        this.saveError = null;
        this.showForm = false;
        await this.LoadAsync();
    }

    protected void CancelForm() => this.showForm = false;

    /// <summary>
    ///     Runs the Create/Update round trip and common save-error/conflict-reload handling,
    ///     returning true (and closing the form + toasting "Saved") only on a real success — so a
    ///     failed save never leaves the just-clicked "New" looking like it worked. A 400 or 409
    ///     goes to the caller's optional <paramref name="onBadRequest" /> hook when one is given;
    ///     every other HTTP outcome is handled right here.
    /// </summary>
    protected async Task<bool> SubmitAsync<TRequest>(TRequest request,
        Func<HttpResponseMessage, Task>? onBadRequest = null)
    {
        // Saves use no cancellation token, so navigating away mid-save does not abort a write the
        // server may already have applied.
        var response = this.editingId == null
            ? await this.WorldClient.CreateAsync(this.ApiPath, request, CancellationToken.None)
            : await this.WorldClient.UpdateAsync(this.ApiPath, this.editingId.Value, request, CancellationToken.None,
                this.editingVersion);
        // Checked before the status code tests, so a concurrency conflict shows "Reload latest"
        // instead of falling into the generic 409 branch.
        if (await ApiProblem.IsConcurrencyConflictAsync(response))
        {
            this.saveError = await ApiProblem.ReadMessageAsync(response);
            this.hasConflict = true;
            return false;
        }

        if (response.StatusCode == System.Net.HttpStatusCode.Forbidden)
        {
            // A 403 on create is read as a quota limit and on edit as a missing permission.
            this.saveError = this.editingId == null
                ? "You've reached your " + this.Noun + " quota for your current tier."
                : "You don't have permission to edit this " + this.Noun + ".";
            return false;
        }

        if (response.StatusCode is System.Net.HttpStatusCode.BadRequest or System.Net.HttpStatusCode.Conflict)
        {
            if (onBadRequest != null)
            {
                await onBadRequest(response);
            }
            else
            {
                this.saveError = await ApiProblem.ReadMessageAsync(response);
            }

            return false;
        }

        if (!response.IsSuccessStatusCode)
        {
            this.saveError = await ApiProblem.ReadMessageAsync(
                response, $"Save failed ({response.StatusCode}).");
            return false;
        }

        // The form closes and the toast shows before the reload, so a failing reload cannot make a
        // completed save look failed.
        this.showForm = false;
        this.Toasts.Success("Saved " + this.Noun + ".");
        await this.LoadAsync();
        return true;
    }

    protected async Task TogglePublishAsync(TDto item, bool publish)
    {
        var response =
            await this.WorldClient.SetPublishedAsync(this.ApiPath, this.IdOf(item), publish, CancellationToken.None);
        if (response.IsSuccessStatusCode)
        {
            await this.LoadAsync();
        }
        else
        {
            // Publish errors go to the list-level error, since no form is open to show them.
            this.loadError = publish
                ? "Couldn't publish — your tier may not include Library sharing."
                : "Couldn't unpublish.";
        }
    }

    protected void RequestDelete(TDto item) => this.pendingDelete = item;

    protected void CancelDelete() => this.pendingDelete = default;

    /// <summary>
    ///     Confirmation modal's "Delete" button — runs the actual DELETE.
    /// </summary>
    protected async Task ConfirmDeleteAsync()
    {
        if (this.pendingDelete is null)
        {
            return;
        }

        var target = this.pendingDelete;
        // Cleared before the request so the modal closes at once and a second click cannot send a
        // second delete.
        this.pendingDelete = default;
        HttpResponseMessage response;
        try
        {
            response = await this.WorldClient.DeleteAsync(this.ApiPath, this.IdOf(target), CancellationToken.None,
                (target as IVersioned)?.Version);
        }
        catch (Exception ex)
        {
            this.loadError = ApiProblem.Describe(ex);
            return;
        }

        if (response.IsSuccessStatusCode)
        {
            await this.AfterDeleteSucceededAsync();
            this.Toasts.Success("Deleted " + this.Noun + ".");
            await this.LoadAsync();
        }
        else if (await ApiProblem.IsConcurrencyConflictAsync(response))
        {
            var message = await ApiProblem.ReadMessageAsync(response);
            // The list reloads first and the message is set after, so the reload does not
            // overwrite the conflict message.
            await this.LoadAsync();
            this.loadError = message;
        }
        else
        {
            await this.AfterDeleteFailedAsync(response);
        }
    }

    protected virtual Task AfterDeleteSucceededAsync() => Task.CompletedTask;

    protected virtual Task AfterDeleteFailedAsync(HttpResponseMessage response) => Task.CompletedTask;

    protected abstract string ApiPath { get; }

    protected abstract string
        Noun { get; }

    protected abstract Guid IdOf(TDto item);

    protected abstract Task LoadAsync();

    protected abstract void StartCreate();
}
