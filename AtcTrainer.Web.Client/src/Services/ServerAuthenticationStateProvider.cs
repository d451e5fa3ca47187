/*
 * Turns the server's answer about the current user into a Blazor authentication state, and falls
 * back to an anonymous principal.
 */
using System.Net;
using System.Security.Claims;
using AtcTrainer.Web.Client.Services.Api;
using Microsoft.AspNetCore.Components.Authorization;

namespace AtcTrainer.Web.Client.Services;

/// <summary>
/// Asks the server who is signed in (api/me, sent with the sign-in cookie); a 401 means anonymous.
/// </summary>
public sealed class ServerAuthenticationStateProvider(IAccountApi account) : AuthenticationStateProvider
{
    public override async Task<AuthenticationState> GetAuthenticationStateAsync()
    {
        try
        {
            var me = await account.GetMeAsync();
            if (me is not null)
            {
                // The id, display name and email become the NameIdentifier, Name and Email claims.
                // The non-empty authentication type "server" is what makes the identity count as
                // authenticated.
                var identity = new ClaimsIdentity(
                    [new Claim(ClaimTypes.NameIdentifier, me.Id.ToString()), new Claim(ClaimTypes.Name, me.DisplayName),
                     new Claim(ClaimTypes.Email, me.Email)], "server");
                return new AuthenticationState(new ClaimsPrincipal(identity));
            }
        }
        catch (HttpRequestException e) when (e.StatusCode == HttpStatusCode.Unauthorized)
        {
        }
        // Reached on a null user or a 401. An identity with no authentication type is anonymous.
        // Other HTTP failures propagate to the caller.
        return new AuthenticationState(new ClaimsPrincipal(new ClaimsIdentity()));
    }
}
