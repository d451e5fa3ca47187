/*
 * A page that takes a one-use simulator session invite token from the URL fragment and lets a
 * signed-in user join with it. On the first render it reads the token from the fragment, or from
 * sessionStorage when there is no fragment. It then sets ready, so the markup switches from a
 * spinner to either an invalid-invite notice or an AuthorizeView with a join or sign-in prompt.
 * Joining hands the token to ActiveSimulationService. Success or failure clears the stored token,
 * and a failure also leaves the connection and marks the invite invalid. Because the sign-in link
 * returns to the bare page path, the token stored in sessionStorage is what carries the invite
 * across the sign-in round trip.
 */
using System;
using System.Threading.Tasks;
using AtcTrainer.Web.Client.Services;
using AtcTrainer.Web.Client.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace AtcTrainer.Web.Client.Pages;

[Route("/simulator/join-invite")]
[JoinInvite.InteractiveWebAssemblyMode]
public class JoinInvite : ComponentBase
{
    /// <summary>
    /// sessionStorage key for the pending token. It is written when a fragment arrives, read when
    /// the page opens without one, and removed once a join succeeds or is rejected.
    /// </summary>
    private const string StorageKey = "atc.pendingInvite";
    private const string InvalidMessage = "This invite link is not valid any more.";

    [Inject] private IJSRuntime JS { get; set; } = null!;
    [Inject] private NavigationManager Nav { get; set; } = null!;
    [Inject] private ActiveSimulationService Sim { get; set; } = null!;
    [Inject] private CapacityService Capacity { get; set; } = null!;

    /// <summary>
    /// Stays null until the first-render lookup finds a non-blank value. It is set back to null
    /// when nothing usable was found.
    /// </summary>
    private string? token;
    /// <summary>
    /// False until OnAfterRenderAsync has finished its lookups; while false, only the spinner
    /// renders.
    /// </summary>
    private bool ready;
    /// <summary>
    /// Set only by a rejected join, after which the invalid view replaces the prompt.
    /// </summary>
    private bool failed;
    /// <summary>
    /// Guards JoinAsync against a second click while a join is in flight.
    /// </summary>
    private bool busy;
    /// <summary>
    /// Text for the polite live region, so screen readers hear "Joining…" and then the failure
    /// message.
    /// </summary>
    private string status = "";

    /// <summary>
    /// The path the sign-in page returns to, so an anonymous visitor comes back here
    /// after logging in.
    /// </summary>
    private static string SignInHref =>
        "Account/Login?returnUrl=" + Uri.EscapeDataString("/simulator/join-invite");

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Session invite")));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\n\n");

        builder.OpenComponent<PageHeader>(4);
        builder.AddComponentParameter(5, "Title", "Session invite");
        builder.AddComponentParameter(6, "Subtitle", "Someone invited you to a simulator session.");
        builder.AddComponentParameter(7, "HelpSlug", "simulator");
        builder.AddAttribute(8, "ChildContent", (RenderFragment)(header =>
            header.AddMarkupContent(9, "<a class=\"btn\" href=\"/simulation\">&larr; Back to Play</a>")));
        builder.CloseComponent();
        builder.AddMarkupContent(10, "\n\n");

        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "card join-invite-card");
        builder.AddAttribute(13, "data-testid", "invite-card");

        // Three states: the spinner before the lookup finishes, the error view when no token
        // exists or the join failed, and otherwise a prompt chosen by authentication state.
        if (!ready)
        {
            builder.OpenComponent<LoadingSpinner>(14);
            builder.AddComponentParameter(15, "Label", "Checking your invite…");
            builder.CloseComponent();
        }
        else if (failed || token is null)
        {
            builder.AddMarkupContent(16, "<h2 class=\"detail-title\">Invite not available</h2>\n        ");
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "alert alert-error form-alert");
            builder.AddAttribute(19, "role", "alert");
            builder.AddAttribute(20, "data-testid", "invite-invalid");
            builder.AddContent(21, InvalidMessage);
            builder.CloseElement();
            builder.AddMarkupContent(22, "\n        ");
            builder.AddMarkupContent(23, "<p class=\"detail-sub\">Ask the host for a new invite link, or join with the session code.</p>\n        ");
            builder.AddMarkupContent(24, "<a class=\"btn\" href=\"/simulation\">Go to Play</a>");
        }
        else
        {
            builder.OpenComponent<AuthorizeView>(25);
            builder.AddAttribute(26, "Authorized", (RenderFragment<AuthenticationState>)(_ => RenderJoinPrompt));
            builder.AddAttribute(45, "NotAuthorized", (RenderFragment<AuthenticationState>)(_ => RenderSignInPrompt));
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    private void RenderJoinPrompt(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(27, "<h2 class=\"detail-title\">You were invited to a session</h2>\n                ");
        builder.AddMarkupContent(28, "<p class=\"detail-sub\">Join to find out what is running. The link can be used once and stops working afterwards.</p>\n                ");

        builder.OpenElement(29, "div");
        builder.AddAttribute(30, "class", "visually-hidden");
        builder.AddAttribute(31, "role", "status");
        builder.AddAttribute(32, "aria-live", "polite");
        builder.AddContent(33, status);
        builder.CloseElement();
        builder.AddMarkupContent(34, "\n                ");

        builder.OpenElement(35, "div");
        builder.AddAttribute(36, "class", "detail-actions");
        builder.OpenElement(37, "button");
        builder.AddAttribute(38, "type", "button");
        builder.AddAttribute(39, "class", "btn btn-primary");
        builder.AddAttribute(40, "data-testid", "invite-join");
        // Disabled while joining or while the capacity service reports no session can start. A
        // false value and a null title both leave the attribute out of the markup.
        builder.AddAttribute(41, "disabled", busy || !Capacity.CanStartSession);
        builder.AddAttribute(42, "title", Capacity.CanStartSession ? null : Capacity.Message);
        builder.AddAttribute(43, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, JoinAsync));
        builder.AddContent(44, busy ? "Joining…" : "Join session");
        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderSignInPrompt(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(46, "<h2 class=\"detail-title\">You were invited to a session</h2>\n                ");
        builder.AddMarkupContent(47, "<p class=\"detail-sub\">Sign in to accept the invite. You come straight back to this page afterwards.</p>\n                ");
        builder.OpenElement(48, "a");
        builder.AddAttribute(49, "class", "btn btn-primary");
        builder.AddAttribute(50, "data-testid", "invite-signin");
        builder.AddAttribute(51, "href", SignInHref);
        builder.AddContent(52, "Sign in");
        builder.CloseElement();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The lookup runs once. It uses JS interop, which this page only calls after rendering.
        if (!firstRender)
        {
            return;
        }

        // For example, ".../join-invite#abc123" has the fragment "#abc123", which trims to
        // "abc123". With no hash the result is "" and the stored value is read instead.
        var fragment = new Uri(Nav.Uri).Fragment.TrimStart('#');
        try
        {
            if (fragment.Length > 0)
            {
                token = fragment;
                // The token is stored before the hash is stripped, so a reload or the sign-in
                // redirect back here still finds it.
                await JS.InvokeVoidAsync("sessionStorage.setItem", StorageKey, token);
                // Strip the secret out of the address bar and history.
                Nav.NavigateTo("/simulator/join-invite", forceLoad: false, replace: true);
            }
            else
            {
                // Returns null when the key is absent, which leads to the invalid view.
                token = await JS.InvokeAsync<string?>("sessionStorage.getItem", StorageKey);
            }
        }
        catch (Exception ex)
                    when (ex is JSException or InvalidOperationException or JSDisconnectedException)
        {
            // storage or navigation unavailable: carry on with what was read so far
        }

        // A blank fragment or stored value counts as no token. For example, "#   " gives "   ",
        // which becomes null.
        if (string.IsNullOrWhiteSpace(token))
        {
            token = null;
        }

        // When the invite link is opened again while this page is showing, only the
        // URL hash changes; the helper reloads the page so the new token is picked up.
        try
        {
            // Any interop failure here is swallowed, and the page still becomes ready.
            var module = await JS.InvokeAsync<IJSObjectReference>(
                "import", "./js/invite-landing.js");
            await module.InvokeVoidAsync("reloadOnFragmentChange");
        }
        catch (Exception ex)
            when (ex is JSException or InvalidOperationException or JSDisconnectedException)
        {
            // helper unavailable: the page works without it
        }

        // ready is set even when storage or the helper failed. StateHasChanged is needed because
        // returning from OnAfterRenderAsync does not re-render the page by itself.
        ready = true;
        StateHasChanged();
    }

    private async Task JoinAsync()
    {
        // Ignores repeat clicks, and any click after the token has gone.
        if (busy || token is null)
        {
            return;
        }

        busy = true;
        status = "Joining…";
        try
        {
            // On success the token is cleared before leaving, so coming back to this page shows
            // the invalid view instead of a second join.
            await Sim.EnsureConnectedAsync(null, null, inviteToken: token);
            await ForgetTokenAsync();
            Nav.NavigateTo("/simulator/live");
        }
        catch (Exception)
        {
            // The invite was rejected, so it must not be offered again.
            await ForgetTokenAsync();
            // Only runs after a failed join.
            await DropConnectionAsync();
            // The event callback re-renders when JoinAsync completes, so this flag switches the
            // card to the invalid view.
            failed = true;
            status = InvalidMessage;
        }
        finally
        {
            // Reset in every outcome. After a failure the button is no longer rendered anyway.
            busy = false;
        }
    }

    /// <summary>
    /// The invite has been spent (or rejected), so it must not be presented again - a
    /// stored token is what makes the Join button appear.
    /// </summary>
    private async Task ForgetTokenAsync()
    {
        try
        {
            await JS.InvokeVoidAsync("sessionStorage.removeItem", StorageKey);
        }
        catch (Exception ex)
                    when (ex is JSException or InvalidOperationException or JSDisconnectedException)
        {
            // storage unavailable: nothing to clear
        }
    }

    /// <summary>
    /// Drop a connection that never joined, so the Play page does not inherit a
    /// "connected" state that reads as being mid-session. Best effort.
    /// </summary>
    private async Task DropConnectionAsync()
    {
        try
        {
            // Any exception is swallowed, so a failed leave never hides the invalid-invite
            // message.
            await Sim.LeaveAsync();
        }
        catch (Exception)
        {
            // nothing to undo
        }
    }

    /// <summary>
    /// Gives the page the interactive WebAssembly render mode, so its handlers and JS interop run
    /// in the browser.
    /// </summary>
    private sealed class InteractiveWebAssemblyModeAttribute : RenderModeAttribute
    {
        public override IComponentRenderMode Mode => RenderMode.InteractiveWebAssembly;
    }
}
