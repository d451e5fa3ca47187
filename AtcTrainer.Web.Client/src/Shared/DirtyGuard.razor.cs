using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;

namespace AtcTrainer.Web.Client.Shared;

/// <summary>
/// Intercepts navigation away from the page while <see cref="Active"/> is true,
/// so the user confirms they know their unsaved changes will be lost.
///
/// Renders the framework's <see cref="NavigationLock"/> — internal navigation is
/// held back and confirmed with this guard's own <see cref="ConfirmDialog"/>,
/// while external navigation gets the browser's confirmation. Render it once
/// per page, alongside the editor. While <see cref="Active"/> is false it lets
/// every navigation through, so a clean page keeps every link working as normal.
/// </summary>
public class DirtyGuard : ComponentBase
{
    /// <summary>True while the page holds changes that have not been saved.</summary>
    [Parameter] public bool Active { get; set; }
    /// <summary>The confirmation's body text.</summary>
    [Parameter] public string Message { get; set; } =
        "You have changes that are not saved. If you leave this page they will be lost.";

    [Inject] private NavigationManager Nav { get; set; } = default!;

    /// <summary>Internal URI of the navigation held back, while the dialog is open.</summary>
    private string? pendingTarget;
    /// <summary>Set after the user chose to leave, so their navigation goes through.</summary>
    private bool bypass;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // The lock is always rendered so the internal-navigation callback stays attached; Active
        // alone decides whether it does anything.
        __builder.OpenComponent<NavigationLock>(0);
        __builder.AddComponentParameter(1, "OnBeforeInternalNavigation", EventCallback.Factory.Create<LocationChangingContext>(this, OnBeforeNavigation));
        // The browser's own prompt for external navigation or reload is only asked for while
        // changes are unsaved.
        __builder.AddComponentParameter(2, "ConfirmExternalNavigation", Active);
        __builder.CloseComponent();
        // The dialog shows while a held-back target exists; clearing pendingTarget closes it.
        if (pendingTarget is not null)
        {
            __builder.OpenComponent<ConfirmDialog>(3);
            __builder.AddComponentParameter(4, "Title", "Discard unsaved changes?");
            __builder.AddComponentParameter(5, "Message", Message);
            __builder.AddComponentParameter(6, "ConfirmLabel", "Discard and leave");
            __builder.AddComponentParameter(7, "CancelLabel", "Keep editing");
            __builder.AddComponentParameter(8, "OnConfirm", EventCallback.Factory.Create(this, LeaveAsync));
            __builder.AddComponentParameter(9, "OnCancel", EventCallback.Factory.Create(this, StayAsync));
            __builder.CloseComponent();
        }
    }

    private Task OnBeforeNavigation(LocationChangingContext context)
    {
        // The bypass flag lets the re-issued navigation through this handler without prompting
        // again.
        if (bypass || !Active) return Task.CompletedTask;
        context.PreventNavigation();
        // A second navigation while the dialog is open replaces the held target, so only the
        // latest one is re-issued.
        pendingTarget = context.TargetLocation;
        return Task.CompletedTask;
    }

    /// <summary>"Keep editing": drop the held-back navigation and close the dialog.</summary>
    private Task StayAsync() { pendingTarget = null; return Task.CompletedTask; }

    /// <summary>
    /// "Discard and leave": re-issue the held-back navigation with the guard
    /// bypassed, so it goes through.
    /// </summary>
    private Task LeaveAsync()
    {
        var target = pendingTarget;
        pendingTarget = null;
        // The bypass is set before NavigateTo, because NavigateTo triggers this guard's handler
        // again. The flag is never reset, so this instance allows every navigation after that.
        bypass = true;
        if (target is not null)
            Nav.NavigateTo(target, forceLoad: false, replace: false);
        return Task.CompletedTask;
    }
}
