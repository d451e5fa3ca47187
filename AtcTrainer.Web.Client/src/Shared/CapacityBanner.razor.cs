using AtcTrainer.Web.Client.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace AtcTrainer.Web.Client.Shared;

/// <summary>
/// Process-wide capacity notice. A dismissal is remembered in session storage for the
/// current capacity state only, so a changed state shows the notice again.
/// </summary>
public class CapacityBanner : ComponentBase, IDisposable
{
    /// <summary>
    /// Session-storage key; its value is the StateKey that was dismissed.
    /// </summary>
    private const string StorageKey = "capacity-banner-dismissed";
    private const string Scope = "b-25z8ubb614";

    [Inject] private IJSRuntime JS { get; set; } = null!;
    [Inject] private NavigationManager Nav { get; set; } = null!;
    [Inject] private CapacityService Capacity { get; set; } = null!;

    private string? dismissedKey;
    private bool storageRead;

    /// <summary>
    /// Pairs the numeric level with simulation availability, e.g. "2:False"; any change to either
    /// produces a new key and shows the notice again.
    /// </summary>
    private string? StateKey => $"{(int)Capacity.Current.Level}:{Capacity.Current.SimulationAvailable}";

    /// <summary>
    /// True on the site's landing page, where the banner is suppressed.
    /// </summary>
    private bool IsLandingPage => string.IsNullOrEmpty(Nav.ToBaseRelativePath(Nav.Uri)
                                                        .Split(['?', '#'])[0]
                                                        .Trim('/'));

    protected override void OnInitialized()
    {
        Capacity.Changed += HandleChanged;
        Nav.LocationChanged += HandleLocationChanged;
        // Subscribe before starting so the first Changed from the service is not missed.
        Capacity.EnsureStarted();
    }

    /// <summary>
    /// JS interop is only called after the first render; until storage is read the banner stays
    /// hidden, so a dismissed notice doesn't flash.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender) return;
        try
        {
            dismissedKey = await JS.InvokeAsync<string?>("sessionStorage.getItem", StorageKey);
        }
        catch (Exception)
        {
            // Storage can be unavailable (private mode, disabled). The notice still shows;
            // only its dismissal fails to persist.
        }
        // Set even when storage fails, otherwise the banner would never render.
        storageRead = true;
        StateHasChanged();
    }

    private async Task DismissAsync()
    {
        // Set before the storage write so the banner hides on the next render even if the write
        // fails.
        dismissedKey = StateKey;
        try
        {
            await JS.InvokeVoidAsync("sessionStorage.setItem", StorageKey, dismissedKey);
        }
        catch (Exception)
        {
            // Dismissal is cosmetic and session-scoped. The banner remains closed for this
            // page instance; nothing else depends on storing it durably.
        }
    }

    private void HandleChanged()
    {
        InvokeAsync(async () =>
        {
            // When the message clears, the stored dismissal is dropped so a later capacity problem
            // shows the notice again, even in a state that matches an earlier dismissal.
            if (Capacity.Message is null && dismissedKey is not null)
            {
                dismissedKey = null;
                try
                {
                    await JS.InvokeVoidAsync("sessionStorage.removeItem", StorageKey);
                }
                catch (Exception)
                {
                    // Local UI state is already reset. A storage write failure must not
                    // disturb the service's live status refresh.
                }
            }
            StateHasChanged();
        });
    }

    /// <summary>
    /// Re-render on navigation because visibility depends on whether the landing page is open.
    /// </summary>
    private void HandleLocationChanged(object? sender, LocationChangedEventArgs e)
        => InvokeAsync(StateHasChanged);

    public void Dispose()
    {
        Capacity.Changed -= HandleChanged;
        Nav.LocationChanged -= HandleLocationChanged;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (!storageRead || IsLandingPage)
            return;

        var message = Capacity.Message;
        // Hidden when the dismissal matches the current state exactly.
        if (message is null || StateKey == dismissedKey)
            return;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "alert alert-workspace alert-workspace-organization capacity-banner");
        builder.AddAttribute(2, "role", "status");
        builder.AddAttribute(3, "aria-live", "polite");
        // Exposes the level for CSS or tests; it is written as the enum value as rendered.
        builder.AddAttribute(4, "data-capacity-level", Capacity.Current.Level);
        builder.AddAttribute(5, Scope);

        builder.OpenElement(6, "span");
        builder.AddAttribute(7, Scope);
        builder.AddContent(8, message);
        builder.CloseElement();
        builder.AddContent(9, " ");

        builder.OpenElement(10, "button");
        builder.AddAttribute(11, "type", "button");
        builder.AddAttribute(12, "class", "alert-dismiss");
        builder.AddAttribute(13, "aria-label", "Dismiss");
        builder.AddAttribute(14, "title", "Dismiss");
        builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DismissAsync));
        builder.AddAttribute(16, Scope);
        builder.AddContent(17, "×");
        builder.CloseElement();

        builder.CloseElement();
    }
}
