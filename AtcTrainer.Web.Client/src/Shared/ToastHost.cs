using AtcTrainer.Web.Client.Services;
using Microsoft.AspNetCore.Components;

namespace AtcTrainer.Web.Client.Shared;

/// <summary>
/// Renders the global toast container that <see cref="IToastService"/>
/// pushes messages into. Drop <c>&lt;ToastHost /&gt;</c> once near the
/// top-level of <see cref="MainLayout"/>; the component subscribes to
/// the service on mount and unsubscribes on dispose.
/// </summary>
public partial class ToastHost : IDisposable
{
    [Inject] private IToastService Toasts { get; set; } = default!;

    protected override void OnInitialized()
    {
        Toasts.Changed += OnChanged;
    }

    private void OnChanged()
    {
        // The service may raise Changed outside the renderer's sync context, so the re-render is
        // marshalled through InvokeAsync.
        InvokeAsync(StateHasChanged);
    }

    public void Dispose()
    {
        // Unsubscribing keeps the service from holding this component alive and re-rendering it
        // after removal.
        Toasts.Changed -= OnChanged;
    }
}
