using System.Net.Http;
using AtcTrainer.Web.Client.Services;
using AtcTrainer.Web.Client.Services.Api;
using AtcTrainer.Web.Client.Shared;
using Microsoft.AspNetCore.Components;

namespace AtcTrainer.Web.Client.Pages.Admin;

/// <summary>
/// <para>
/// Shared plumbing for a client-only administration page. Gates the page on the member holding
/// <see cref="Permission"/> on their assigned roles, loads its data once that holds, and gives
/// every action the same toast and error handling.
/// </para>
/// <para>
/// Every admin page is prerendered and then initialised again in the interactive runtime, so the
/// same data-reading code would otherwise run twice. Derived pages keep what they have loaded into
/// the state the host prerenders and hands across, and reuse it instead of asking again. The
/// permission result is persisted too, keeping the prerender markup aligned with what the client
/// produces when the page mounts.
/// </para>
/// </summary>
public abstract class AdminPageBase : ComponentBase, IDisposable
{
    private const string AccessKey = "hasAccess";

    private PersistingComponentStateSubscription persistingSubscription;

    /// <summary>The permission a member must hold to view this page.</summary>
    protected abstract string Permission { get; }

    /// <summary>Loads the page's initial data. Runs only when the member may view the page.</summary>
    protected abstract Task LoadAsync();

    /// <summary>Asks the server what the member may do.</summary>
    [Inject] protected IAccountApi AccountClient { get; set; } = default!;

    /// <summary>The administration API.</summary>
    [Inject] protected IAdminApi AdminClient { get; set; } = default!;

    /// <summary>
    /// The state the host prerenders and carries across, which this page registers itself with.
    /// </summary>
    [Inject] protected PersistentComponentState ApplicationState { get; set; } = default!;

    /// <summary>Shows feedback after an action.</summary>
    [Inject] protected IToastService Toasts { get; set; } = default!;

    /// <summary>Whether the signed-in member holds <see cref="Permission"/>.</summary>
    protected bool HasAccess { get; private set; }

    /// <summary>Why the last load failed, or <see langword="null"/> when it did not fail.</summary>
    protected string? LoadError { get; set; }

    /// <summary>
    /// Tries to restore this page's previously loaded data from the state the host prerendered.
    /// </summary>
    /// <returns><see langword="true"/> when the data was restored and needs no further fetching.</returns>
    protected virtual bool TryRestoreState() => false;

    /// <summary>Adds this page's loaded data to the state carried to the interactive runtime.</summary>
    protected virtual void PersistState()
    {
    }

    /// <inheritdoc />
    protected override async Task OnInitializedAsync()
    {
        // Registered before any early return, so a page that restores its state still persists it
        // again if this render is itself prerendered.
        persistingSubscription = ApplicationState.RegisterOnPersisting(PersistLoadedState);

        if (TryRestoreFromPersistedState())
        {
            return;
        }

        try
        {
            // A null permission list counts as empty, so the member is denied rather than the page
            // failing.
            var permissions = await AccountClient.GetPermissionsAsync() ?? [];
            HasAccess = permissions.Contains(Permission);
        }
        catch (Exception)
        {
            HasAccess = false;
        }

        // Data is fetched only after access is confirmed, so a member without the permission never
        // triggers the admin API.
        if (HasAccess)
        {
            await LoadAsync();
        }
    }

    /// <summary>
    /// Uses the permission result and loaded data the host prerenders, so the interactive runtime
    /// does not ask for either of them again.
    /// </summary>
    /// <returns>
    /// <see langword="true"/> when a permission result was restored and no further fetching is
    /// needed; <see langword="false"/> to have the page run its usual load.
    /// </returns>
    private bool TryRestoreFromPersistedState()
    {
        if (!ApplicationState.TryTakeFromJson<bool>(AccessKey, out var allowed))
        {
            return false;
        }

        HasAccess = allowed;

        // A restored denial needs no data, so it ends here; a restored grant with no restored data
        // returns false and falls through to ask for permissions again.
        return !HasAccess || TryRestoreState();
    }

    private Task PersistLoadedState()
    {
        // The access result is always written, even when false, so the interactive runtime
        // reproduces a denial without asking the server.
        ApplicationState.PersistAsJson(AccessKey, HasAccess);

        // Page data is carried only for a member with access; a denied page never writes its data
        // keys.
        if (HasAccess)
        {
            PersistState();
        }

        return Task.CompletedTask;
    }

    /// <summary>Registers a value to carry to the interactive runtime, under <paramref name="key"/>.</summary>
    protected void Persist<T>(string key, T value) => ApplicationState.PersistAsJson(key, value);

    /// <summary>Takes the value registered under <paramref name="key"/>, when one was prerendered.</summary>
    protected bool TryTake<T>(string key, out T value) => ApplicationState.TryTakeFromJson(key, out value);

    /// <summary>
    /// Runs a data load, leaving any earlier data in place when it fails and clearing a previous
    /// failure when it succeeds.
    /// </summary>
    protected async Task TryLoadAsync(Func<Task> fetch)
    {
        try
        {
            await fetch();
            // Cleared only after the fetch completes, so a failed reload keeps both the earlier
            // data and the new error.
            LoadError = null;
        }
        catch (Exception ex)
        {
            LoadError = ApiProblem.Describe(ex);
        }
    }

    /// <summary>
    /// Performs an action the user triggered or confirmed. Returns whether the server accepted it,
    /// so callers that open a dialog first know whether to close it.
    /// </summary>
    protected async Task<bool> RunActionAsync(Func<Task<HttpResponseMessage>> call, string successMessage)
    {
        try
        {
            var response = await call();
            if (response.IsSuccessStatusCode)
            {
                Toasts.Success(successMessage);
                return true;
            }

            // A refused request reports the server's message and returns false, leaving any open
            // dialog in place.
            Toasts.Error(await ApiProblem.ReadMessageAsync(response));
        }
        catch (HttpRequestException)
        {
            Toasts.Error("Could not reach the server. Nothing was changed; try again.");
        }

        return false;
    }

    /// <inheritdoc />
    public virtual void Dispose()
    {
        // Stops the persist callback from running for a page that has left the tree.
        persistingSubscription.Dispose();

        GC.SuppressFinalize(this);
    }
}
