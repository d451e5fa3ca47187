using System.Net.Http.Json;
using AtcTrainer.Contracts.Me;
using AtcTrainer.Web.Client.Services.Api;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace AtcTrainer.Web.Client.Shared;

/// <summary>
/// Dismissible banner that sits above editor content and tells an organization admin which
/// workspace they're now editing. Colour distinguishes Personal from Organization so the
/// active mode is obvious.
/// It is shown exactly once, immediately after a server-side personal/organization switch.
/// The notice is self-clearing and has no role outside that reload transition, so ordinary
/// navigation never shows stale workspace guidance.
/// </summary>
public class WorldEditorWorkspace : ComponentBase
{
    [Inject] private NavigationManager Nav { get; set; } = null!;
    [Inject] private IAccountApi AccountClient { get; set; } = null!;

    private MeDto? me;
    private bool showBanner;

    protected override async Task OnInitializedAsync()
    {
        try
        {
            // If this call fails, me stays null and the render below returns early, so nothing is
            // shown.
            me = await AccountClient.GetMeAsync();
        }
        catch (Exception)
        {
            // Missing editor data is handled by the page's main content. This banner owns
            // no redirect and must never spin forever behind a slow backend.
            return;
        }

        // A user in organization mode who can't manage organization content is sent to
        // their assignments instead.
        if (me?.OrganizationId is not null && me.PreferOrganizationMode && !me.CanManageOrganizationContent)
        {
            // Soft navigation only: forceLoad is false, so the client app keeps running and the
            // banner renders nothing for this user.
            Nav.NavigateTo("/assignments", forceLoad: false, replace: false);
            return;
        }

        // Only admins consume the switch notice; for anyone else it is left untouched and the
        // banner stays hidden.
        if (me?.CanManageOrganizationContent == true)
        {
            try
            {
                // Consuming the notice clears it server-side, which is why the banner appears
                // once, right after a switch, and not on later visits.
                var notice = await AccountClient.ConsumeModeSwitchNoticeAsync();
                // A non-success status counts as no notice rather than as an error.
                showBanner = notice.IsSuccessStatusCode
                             && await notice.Content.ReadFromJsonAsync<bool>();
            }
            catch (Exception)
            {
                // The notice is optional context; without it the banner stays hidden.
                showBanner = false;
            }
        }
    }

    /// <summary>
    /// Local only: the notice was already consumed, so a reload will not bring the banner back.
    /// </summary>
    private void Dismiss() => showBanner = false;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Re-checks the admin and organization conditions because me may be null after a failed
        // fetch.
        if (!showBanner || me is not { CanManageOrganizationContent: true, OrganizationId: not null })
            return;

        if (me.InOrganizationWorkspace)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "alert alert-workspace alert-workspace-organization");
            builder.OpenElement(2, "span");
            builder.OpenElement(3, "strong");
            builder.AddContent(4, "Organization workspace — ");
            builder.AddContent(5, me.OrganizationName);
            builder.AddContent(6, ".");
            builder.CloseElement();
            builder.AddContent(7, " Everything here is shared with your organization's admins. Switch to Personal mode for your own content.");
            builder.CloseElement();
            builder.AddContent(8, " ");
            RenderDismissButton(builder);
            builder.CloseElement();
            return;
        }

        // Sequence numbers start at 10 so they never overlap the organization branch above.
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "alert alert-workspace alert-workspace-personal");
        builder.OpenElement(12, "span");
        builder.AddMarkupContent(13, "<strong>Personal workspace.</strong> Only your own content is shown. Switch to Organization mode to work on ");
        builder.AddContent(14, me.OrganizationName);
        builder.AddContent(15, "'s shared content.");
        builder.CloseElement();
        builder.AddContent(16, " ");
        RenderDismissButton(builder);
        builder.CloseElement();
    }

    private void RenderDismissButton(RenderTreeBuilder builder)
    {
        // The region isolates the button's sequence numbers, so both branches can reuse it without
        // clashing with their own 0–16 range.
        builder.OpenRegion(20);
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        builder.AddAttribute(2, "class", "alert-dismiss");
        builder.AddAttribute(3, "aria-label", "Dismiss");
        builder.AddAttribute(4, "title", "Dismiss");
        builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Dismiss));
        builder.AddContent(6, "×");
        builder.CloseElement();
        builder.CloseRegion();
    }
}
