/*
 * Signed-in visitors are redirected to /home with the current query string kept. Anonymous
 * visitors instead get the public plan list, fetched once at initialization, or an error message
 * if that fetch fails.
 */
using AtcTrainer.Contracts.Tiers;
using AtcTrainer.Web.Client.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;

namespace AtcTrainer.Web.Client.Pages;

public partial class Landing : ComponentBase
{
    private const string OrgContactEmail = "info@flightdesk.example";
    /// <summary>
    /// The subject and body are percent-escaped so their spaces and line breaks survive inside the
    /// mailto URI.
    /// </summary>
    private static string OrgContactMailto =>
        $"mailto:{OrgContactEmail}?subject={Uri.EscapeDataString("ATC Trainer for Organizations")}" +
        $"&body={Uri.EscapeDataString("Hi ATC Trainer team,\n\nI'd like to learn more about ATC Trainer for my organization/school.\n\n")}";

    private List<TierDto>? tiers;
    private string? loadError;

    [CascadingParameter]
    private Task<AuthenticationState>? AuthStateTask { get; set; }

    protected override async Task OnInitializedAsync()
    {
        if (AuthStateTask is not null && (await AuthStateTask).User.Identity?.IsAuthenticated == true)
        {
            // forceLoad does a full page load instead of client-side routing, and the return skips
            // fetching tiers.
            Nav.NavigateTo("/home" + new Uri(Nav.Uri).Query, forceLoad: true);
            return;
        }

        try
        {
            tiers = await PublicClient.GetTiersAsync();
        }
        catch (Exception)
        {
            // Any exception ends up as this message, and tiers stays null.
            loadError = "Failed to load plans.";
        }
    }
}
