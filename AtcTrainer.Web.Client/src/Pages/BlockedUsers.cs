using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

using AtcTrainer.Contracts.Me;
using AtcTrainer.Web.Client.Services;
using AtcTrainer.Web.Client.Services.Api;
using AtcTrainer.Web.Client.Shared;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace AtcTrainer.Web.Client.Pages;

/// <summary>
/// Lists the people the signed-in user blocked permanently, each with an Unblock action.
/// </summary>
[Authorize]
[Route("/simulation/blocked-users")]
[BlockedUsers.InteractiveWebAssemblyRenderMode]
public class BlockedUsers : ComponentBase, IDisposable
{

  /// <summary>
  /// Loaded blocked users. Null while loading.
  /// </summary>
  private System.Collections.Generic.List<BlockedUserDto>? users;

  /// <summary>
  /// Set when the list failed to load. Drives the error state.
  /// </summary>
  private string? loadError;

  /// <summary>
  /// The blocked user pending an unblock confirmation.
  /// </summary>
  private BlockedUserDto? pending;

  /// <summary>
  /// True while an unblock call is in flight.
  /// </summary>
  private bool busy;

  /// <summary>
  /// Component-scoped token, cancelled on dispose so a slow load cannot toast after the page is gone.
  /// </summary>
  private readonly CancellationTokenSource cts = new();

  /// <summary>
  /// Renders the header, the error/loading/empty states, the list and the unblock confirmation.
  /// </summary>
  protected override void BuildRenderTree(RenderTreeBuilder builder)
  {
    builder.OpenComponent<PageTitle>(0);
    builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
    {
      title.AddContent(2, "Blocked users — Simulator");
    }));
    builder.CloseComponent();

    builder.OpenComponent<PageHeader>(3);
    builder.AddComponentParameter(4, "Title", "Blocked users");
    builder.AddComponentParameter(5, "Subtitle", "People you blocked permanently from your sessions. They cannot join anything you host until you unblock them.");
    builder.AddComponentParameter(6, "HelpSlug", "simulator");
    builder.AddComponentParameter(7, "Crumbs", NavSections.Simulator.Crumbs("Blocked users"));
    builder.AddAttribute(8, "ChildContent", (RenderFragment)(actions =>
    {
      actions.AddMarkupContent(9, "<a class=\"btn\" href=\"/simulation\">&larr; Back to Play</a>");
    }));
    builder.CloseComponent();

    if (loadError is not null)
    {
      builder.OpenElement(10, "div");
      builder.AddAttribute(11, "class", "alert alert-error");
      builder.AddAttribute(12, "role", "alert");
      builder.AddAttribute(13, "data-testid", "blocked-error");
      builder.AddContent(14, loadError);
      builder.OpenElement(15, "button");
      builder.AddAttribute(16, "type", "button");
      builder.AddAttribute(17, "class", "btn btn-sm");
      builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
      builder.AddContent(19, "Try again");
      builder.CloseElement();
      builder.CloseElement();
    }

    // The skeleton shows only while nothing has loaded and no error is set; once an error is set,
    // only the alert with its retry button is shown.
    if (users is null && loadError is null)
    {
      builder.OpenComponent<ListSkeleton>(20);
      builder.AddComponentParameter(21, "Rows", 4);
      builder.AddComponentParameter(22, "Label", "Loading blocked users…");
      builder.CloseComponent();
    }
    else if (users is { Count: 0 })
    {
      builder.OpenComponent<EmptyState>(23);
      builder.AddComponentParameter(24, "Title", "You have not blocked anyone");
      builder.AddComponentParameter(25, "Body", "When you remove or deny someone in a session you host, tick Block permanently to keep them out of your future sessions too.");
      builder.CloseComponent();
    }
    else if (users is not null)
    {
      builder.OpenElement(26, "div");
      builder.AddAttribute(27, "class", "row-list");
      builder.AddAttribute(28, "data-testid", "blocked-list");
      foreach (BlockedUserDto user in users)
      {
        builder.OpenElement(29, "div");
        builder.AddAttribute(30, "class", "list-row list-row-no-id");
        builder.AddAttribute(31, "data-testid", "blocked-row");
        // Keyed by user id so removing one row after an unblock does not make its neighbours reuse
        // the wrong DOM elements.
        builder.SetKey(user.UserId);

        builder.OpenElement(32, "div");
        builder.OpenElement(33, "div");
        builder.AddAttribute(34, "class", "list-row-title");
        builder.AddContent(35, user.DisplayName);
        builder.CloseElement();
        builder.OpenElement(36, "div");
        builder.AddAttribute(37, "class", "list-row-sub");
        builder.AddContent(38, "Blocked on ");
        builder.AddContent(39, user.BlockedAt.ToLocalTime().ToString("d MMM yyyy"));
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(40, "div");
        builder.AddAttribute(41, "class", "list-row-actions");
        builder.OpenElement(42, "button");
        builder.AddAttribute(43, "type", "button");
        builder.AddAttribute(44, "class", "btn btn-sm");
        builder.AddAttribute(45, "data-testid", "unblock");
        builder.AddAttribute(46, "aria-label", "Unblock " + user.DisplayName);
        // The dialog opens from this field; the click handler re-renders the component so the
        // ConfirmDialog appears.
        builder.AddAttribute(47, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { pending = user; }));
        builder.AddContent(48, "Unblock");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
      }
      builder.CloseElement();
    }

    // Copied to a local so the dialog's title and the confirm handler work from one snapshot of
    // the pending user, even if a click clears the field before the next render.
    BlockedUserDto? confirmTarget = pending;
    if (confirmTarget is not null)
    {
      builder.OpenComponent<ConfirmDialog>(49);
      builder.AddComponentParameter(50, "Title", "Unblock " + confirmTarget.DisplayName + "?");
      builder.AddComponentParameter(51, "Message", "They can join your sessions again with the code, as long as the session's own settings let them in.");
      builder.AddComponentParameter(52, "ConfirmLabel", "Unblock");
      builder.AddComponentParameter(53, "Destructive", false);
      builder.AddComponentParameter(54, "Busy", busy);
      builder.AddComponentParameter(55, "OnConfirm", EventCallback.Factory.Create(this, UnblockAsync));
      builder.AddComponentParameter(56, "OnCancel", EventCallback.Factory.Create(this, () => { pending = null; }));
      builder.CloseComponent();
    }
  }

  /// <summary>
  /// Load the list as soon as the page renders.
  /// </summary>
  protected override async Task OnAfterRenderAsync(bool firstRender)
  {
    if (firstRender)
    {
      await LoadAsync();
    }
  }

  /// <summary>
  /// Load the blocked users, capturing any transport failure into the error state rather than
  /// letting it escape.
  /// </summary>
  private async Task LoadAsync()
  {
    // Cleared first so a retry from the error button drops back to the loading skeleton while
    // users is still null.
    loadError = null;
    try
    {
      // A null body is shown as the empty state rather than leaving users null, which would keep
      // the loading skeleton on screen forever.
      users = await Account.GetBlockedUsersAsync(cts.Token) ?? [];
    }
    catch (OperationCanceledException) when (cts.IsCancellationRequested)
    {
      return;
    }
    catch (Exception ex)
    {
      loadError = "Could not load your blocked users: " + ApiProblem.Describe(ex);
    }
    // Needed because the load starts from OnAfterRenderAsync, which does not trigger a re-render
    // when it completes.
    StateHasChanged();
  }

  /// <summary>
  /// Unblock the person named in <see cref="pending"/> after confirmation.
  /// </summary>
  private async Task UnblockAsync()
  {
    // Read once up front; the finally block clears pending, so the toasts and the list removal
    // below must use this local and not the field.
    BlockedUserDto? target = pending;
    if (target is null)
    {
      return;
    }
    busy = true;
    try
    {
      using HttpResponseMessage response =
          await Account.UnblockUserAsync(target.UserId, cts.Token);
      if (response.IsSuccessStatusCode)
      {
        // Remove locally rather than re-fetching so the row disappears at once.
        users?.Remove(target);
        Toasts.Success("Unblocked " + target.DisplayName + ".");
        return;
      }
      // A 404 means the block is already gone, so the row is dropped just as on success instead of
      // showing an error the user cannot act on.
      if (response.StatusCode == HttpStatusCode.NotFound)
      {
        // Already lifted elsewhere. Treat as done.
        users?.Remove(target);
        Toasts.Info(target.DisplayName + " was no longer blocked.");
        return;
      }
      Toasts.Error(await ApiProblem.ReadMessageAsync(
          response, "Could not unblock that person. Try again."));
    }
    catch (OperationCanceledException) when (cts.IsCancellationRequested)
    {
      // Page was disposed mid-call; no toast.
    }
    catch (Exception ex)
    {
      Toasts.Error("Could not unblock " + target.DisplayName + ": " + ApiProblem.Describe(ex));
    }
    finally
    {
      // Runs on every exit path, including the early returns after success or 404, so the dialog
      // always closes and the confirm button is never left busy.
      busy = false;
      pending = null;
    }
  }

  /// <inheritdoc />
  public void Dispose()
  {
    // Cancelled before disposal so in-flight load or unblock calls stop and skip their toasts and
    // state changes once the page is gone.
    cts.Cancel();
    cts.Dispose();
  }

  /// <summary>Toast service.</summary>
  [Inject] private IToastService Toasts { get; set; } = null!;

  /// <summary>Account (blocks) API.</summary>
  [Inject] private IAccountApi Account { get; set; } = null!;

  /// <summary>Renders this page interactively on WebAssembly.</summary>
  private sealed class InteractiveWebAssemblyRenderModeAttribute : RenderModeAttribute
  {
    /// <inheritdoc />
    public override IComponentRenderMode Mode => RenderMode.InteractiveWebAssembly;
  }
}
