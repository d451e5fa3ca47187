/*
 * A Blazor dialog for cloning a library item into a chosen target. It passes a body and a footer
 * to the shared Dialog component. The body shows an optional source label, an optional target
 * picker, the preview or a loading spinner, any clone error, and a progress bar. Clone calls the
 * caller's OnConfirmClone. A returned message stays in the dialog; a null result raises
 * OnCloneSucceeded. The private isCloning flag is shared by the renderers and the handlers, and it
 * locks cancel, dismissal, the picker and both buttons until the clone finishes.
 */
namespace AtcTrainer.Web.Client.Shared;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

/// <summary>
/// Card class <c>library-clone-dialog-card</c> so <c>.library-clone-dialog-card .library-clone-source</c> styling applies.
/// Picker selects a target; preview is <see cref="ChildContent"/>; required <see cref="OnConfirmClone"/>
/// runs the clone (<see cref="CloneError"/> shown when the task returns a non-null message).
/// </summary>
public partial class LibraryCloneDialog : ComponentBase
{
    /// <summary>
    /// Id is written as each option's value and parsed back by OnTargetChangedAsync, so it must
    /// round-trip through its string form.
    /// </summary>
    public record TargetOption(Guid Id, string Name);

    /// <summary>
    /// True only while ConfirmAsync is running. Rendering reads it to disable inputs, and the
    /// handlers check it again so that events arriving mid-clone do nothing.
    /// </summary>
    private bool isCloning;

    /// <summary>A clone can start once the preview has loaded and, where there is a target picker, a
    /// target is chosen.</summary>
    private bool CanClone => !IsLoadingPreview && (TargetOptions is null || SelectedTargetId != null);

    /// <summary>
    /// Minimum time the busy state stays on screen. A clone that finishes in 200 ms still shows
    /// "Cloning…" for about 900 ms.
    /// </summary>
    private const int MinVisibleMs = 900;

    [Parameter]
    [EditorRequired]
    public required string Title { get; set; }

    [Parameter]
    public string? SourceAreaLabel { get; set; }

    /// <summary>Target pickers: <see cref="TargetLabel"/> <c>&lt;select&gt;</c> plus
    /// <see cref="EmptyTargetMessage"/> when the list is empty. Labels are caller-supplied so the same
    /// component serves teams, positions, and org-wide copies.</summary>
    [Parameter]
    public List<TargetOption>? TargetOptions { get; set; }

    [Parameter]
    public Guid? SelectedTargetId { get; set; }

    [Parameter]
    public EventCallback<Guid?> SelectedTargetIdChanged { get; set; }

    [Parameter]
    public bool IsLoadingPreview { get; set; }

    /// <summary>Preview body (typically a <c>library-clone-preview</c> table).</summary>
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    [Parameter]
    public string TargetLabel { get; set; } = "Clone into";

    [Parameter]
    public string EmptyTargetMessage { get; set; } = "Nowhere to clone this into yet.";

    [Parameter]
    [EditorRequired]
    public required EventCallback OnCancel { get; set; }

    /// <summary>Invoked only after <see cref="OnConfirmClone"/> returns <c>null</c>.</summary>
    [Parameter]
    [EditorRequired]
    public required EventCallback OnCloneSucceeded { get; set; }

    /// <summary>Returns <c>null</c> on success; non-null message stays in the dialog.</summary>
    [Parameter]
    [EditorRequired]
    public required Func<Task<string?>> OnConfirmClone { get; set; }

    [Parameter]
    public string? CloneError { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Dialog>(0);
        builder.AddComponentParameter(1, "Title", Title);
        // Closing goes through CancelIfNotBusy, so a close raised by Dialog during a clone is
        // ignored.
        builder.AddComponentParameter(2, "OnClose", EventCallback.Factory.Create(this, CancelIfNotBusy));
        builder.AddComponentParameter(3, "Dismissible", !isCloning);
        builder.AddComponentParameter(4, "CardClass", "library-clone-dialog-card");
        // The method groups become fragments that Dialog renders, and they read this component's
        // current state on each render.
        builder.AddComponentParameter(5, "ChildContent", (RenderFragment)RenderBody);
        builder.AddComponentParameter(6, "Footer", (RenderFragment)RenderFooter);
        builder.CloseComponent();
    }

    private void RenderBody(RenderTreeBuilder body)
    {
        if (SourceAreaLabel is not null)
        {
            body.OpenElement(0, "p");
            body.AddAttribute(1, "class", "library-clone-source");
            body.AddContent(2, SourceAreaLabel);
            body.CloseElement();
        }

        if (TargetOptions is not null)
        {
            body.OpenElement(3, "label");
            body.AddAttribute(4, "class", "auth-checkbox-row library-clone-target-row");
            body.AddContent(5, TargetLabel);
            body.AddMarkupContent(6, " ");
            body.OpenElement(7, "select");
            body.AddAttribute(8, "class", "filter-input");
            // The shown value comes from SelectedTargetId. Changes flow back through the onchange
            // handler below rather than through two-way binding.
            body.AddAttribute(9, "value", (object?)SelectedTargetId);
            body.AddAttribute(10, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnTargetChangedAsync));
            // With an empty list, only the placeholder could be picked, so the select is disabled
            // too.
            body.AddAttribute(11, "disabled", isCloning || TargetOptions.Count == 0);

            body.OpenElement(12, "option");
            // The placeholder has an empty value, which OnTargetChangedAsync turns into null. That
            // leaves CanClone false while a picker is present.
            body.AddAttribute(13, "value");
            body.AddMarkupContent(14, "— choose —");
            body.CloseElement();

            foreach (var option in TargetOptions)
            {
                body.OpenElement(15, "option");
                body.AddAttribute(16, "value", (object)option.Id);
                body.AddContent(17, option.Name);
                body.CloseElement();
            }

            body.CloseElement();
            body.CloseElement();

            if (TargetOptions.Count == 0)
            {
                body.OpenElement(18, "p");
                body.AddAttribute(19, "class", "empty-state");
                body.AddContent(20, EmptyTargetMessage);
                body.CloseElement();
            }
        }

        if (IsLoadingPreview)
        {
            body.OpenComponent<LoadingSpinner>(21);
            body.AddComponentParameter(22, "Label", "Loading preview…");
            body.CloseComponent();
        }
        else
        {
            // The preview is hidden while loading, and CanClone also stays false during loading.
            body.AddContent(23, ChildContent);
        }

        if (CloneError is not null)
        {
            body.OpenElement(24, "div");
            body.AddAttribute(25, "class", "alert alert-error");
            body.AddAttribute(26, "role", "alert");
            body.AddContent(27, CloneError);
            body.CloseElement();
        }

        if (isCloning)
        {
            // The progress bar is static markup that appears only while isCloning is set.
            body.AddMarkupContent(28,
                "<div class=\"library-clone-progress\" title=\"Importing…\"><div class=\"library-clone-progress-fill\"></div></div>");
        }
    }

    private void RenderFooter(RenderTreeBuilder footer)
    {
        footer.OpenElement(0, "button");
        footer.AddAttribute(1, "type", "button");
        footer.AddAttribute(2, "class", "btn");
        footer.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelIfNotBusy));
        footer.AddAttribute(4, "disabled", isCloning);
        footer.AddContent(5, "Cancel");
        footer.CloseElement();

        footer.AddMarkupContent(6, " ");

        footer.OpenElement(7, "button");
        footer.AddAttribute(8, "type", "button");
        footer.AddAttribute(9, "class", "btn btn-primary");
        footer.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ConfirmAsync));
        // Clone stays disabled until the preview has loaded and, where there is a picker, a target
        // is chosen.
        footer.AddAttribute(11, "disabled", isCloning || !CanClone);
        footer.AddContent(12, isCloning ? "Cloning…" : "Clone");
        footer.CloseElement();
    }

    private async Task OnTargetChangedAsync(ChangeEventArgs e)
    {
        // An empty or null value fails TryParse and yields null. A Guid string yields that Guid.
        var newValue = Guid.TryParse(e.Value?.ToString(), out var g) ? g : (Guid?)null;
        // The local copy is updated first so this component's next render uses the new choice, and
        // then the parent is told.
        SelectedTargetId = newValue;
        await SelectedTargetIdChanged.InvokeAsync(newValue);
    }

    private Task CancelIfNotBusy() => isCloning ? Task.CompletedTask : OnCancel.InvokeAsync();

    private async Task ConfirmAsync()
    {
        // This check repeats the button's disabled state and guards against double clicks or calls
        // that arrive before a re-render.
        if (isCloning || !CanClone) return;
        isCloning = true;
        // Clears the last attempt's message so it does not linger during a retry.
        CloneError = null;
        try
        {
            var cloneTask = OnConfirmClone();
            // The clone starts before the delay, so both run together and the wait lasts as long
            // as the slower of the two. If the clone throws, WhenAll rethrows and the exception
            // leaves this method.
            await Task.WhenAll(cloneTask, Task.Delay(MinVisibleMs));
            // The task has already completed here, so this await only reads its result.
            var error = await cloneTask;
            if (error is not null)
                CloneError = error;
            else
                await OnCloneSucceeded.InvokeAsync();
        }
        finally
        {
            // Reset in finally so the dialog unlocks even when the clone throws.
            isCloning = false;
        }
    }
}
