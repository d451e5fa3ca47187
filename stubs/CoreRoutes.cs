// Stand-in server: sign-in (Account/*), the signed-in user (api/me), and the public routes the
// start and the landing page call.
using System.Security.Claims;
using System.Text.Encodings.Web;
using AtcTrainer.Contracts.Capacity;
using AtcTrainer.Contracts.Admin;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;

namespace AtcTrainer.Stubs;

public static class CoreRoutes
{
    public static void MapAccount(this WebApplication app)
    {
        app.MapGet("/Account/Login", (string? returnUrl, string? error) =>
            Form("Sign in", "/Account/Login", returnUrl, error, """
                <label>Email <input name="email" type="email" autocomplete="username" required></label>
                <label>Password <input name="password" type="password" autocomplete="current-password" required></label>
                """));
        app.MapPost("/Account/Login", async (HttpContext ctx, StubStore store) =>
        {
            var f = await ctx.Request.ReadFormAsync();
            StubUser? user;
            lock (store.Gate)
            {
                user = store.Users.FirstOrDefault(u =>
                    string.Equals(u.Email, f["email"], StringComparison.OrdinalIgnoreCase) && u.Password == f["password"]);
            }
            if (user is null || !store.SiteSettings.LoginsEnabled && !user.Roles.Contains(StubStore.AdminRole))
            {
                store.Log("Warning", "Account", $"Sign-in refused for {f["email"]}");
                return Results.Redirect($"/Account/Login?error={Uri.EscapeDataString("Wrong email or password.")}&returnUrl={Uri.EscapeDataString(f["returnUrl"].ToString())}");
            }
            await SignIn(ctx, user);
            return Results.Redirect(LocalOr(f["returnUrl"], "/home"));
        });
        app.MapGet("/Account/Register", (string? returnUrl, string? error) =>
            Form("Register", "/Account/Register", returnUrl, error, """
                <label>Display name <input name="displayName" required></label>
                <label>Email <input name="email" type="email" required></label>
                <label>Password <input name="password" type="password" required></label>
                """));
        app.MapPost("/Account/Register", async (HttpContext ctx, StubStore store) =>
        {
            var f = await ctx.Request.ReadFormAsync();
            string email = f["email"].ToString().Trim(), name = f["displayName"].ToString().Trim(), password = f["password"].ToString();
            StubUser user;
            lock (store.Gate)
            {
                string? error = !store.SiteSettings.SignupsEnabled ? "Sign-ups are closed."
                    : email.Length == 0 || name.Length == 0 || password.Length == 0 ? "Every field is required."
                    : store.Users.Any(u => string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase)) ? "That email is already registered."
                    : null;
                if (error is not null)
                {
                    store.Log("Warning", "Account", $"Registration refused for {email}: {error}");
                    return Results.Redirect($"/Account/Register?error={Uri.EscapeDataString(error)}");
                }
                user = new StubUser { Email = email, DisplayName = name, Password = password, TierId = store.Tiers.FirstOrDefault(t => t.IsDefault)?.Id };
                store.Users.Add(user);
            }
            await SignIn(ctx, user);
            return Results.Redirect(LocalOr(f["returnUrl"], "/home"));
        });
        app.MapMethods("/Account/Logout", ["GET", "POST"], async (HttpContext ctx) =>
        {
            await ctx.SignOutAsync(CookieAuthenticationDefaults.AuthenticationScheme);
            return Results.Redirect("/");
        });
    }

    public static void MapCore(this WebApplication app, RouteGroupBuilder api, RouteGroupBuilder open)
    {
        api.MapGet("me", (ClaimsPrincipal p, StubStore s) => s.CurrentUser(p) is { } u ? Results.Ok(s.MeOf(u)) : Results.Unauthorized());
        api.MapGet("me/permissions", (ClaimsPrincipal p, StubStore s) => s.CurrentUser(p) is { } u ? Results.Ok(s.PermissionsOf(u)) : Results.Unauthorized());
        open.MapGet("tiers", (StubStore s) => { lock (s.Gate) { return s.Tiers.Where(t => t.IsActive).OrderBy(t => t.SortOrder).ToList(); } });
        open.MapGet("site-settings", (StubStore s) =>
        {
            var x = s.SiteSettings;
            return new PublicSiteSettingsDto(x.SignupsEnabled, x.PaymentsEnabled, x.ShowPrices, x.LoginsEnabled, x.SignOffAtUtc);
        });
        open.MapGet("notices/published", (StubStore s) => { lock (s.Gate) { return s.Notices.Where(n => n.IsPublished).OrderByDescending(n => n.CreatedAt).ToList(); } });
        open.MapGet("capacity", (StubStore s) => s.Capacity());
    }

    /// <summary>The load level follows the site setting's override, else the number of live sessions.</summary>
    public static CapacityStatusDto Capacity(this StubStore s)
    {
        var settings = s.SiteSettings;
        int live = s.LiveSessionCount;
        var level = settings.CapacityOverride switch
        {
            CapacityOverride.ForceButtonOnly => CapacityLevel.ButtonOnly,
            CapacityOverride.ForceFull => CapacityLevel.Full,
            _ => settings.MaxActiveSessions is { } max && live >= max ? CapacityLevel.Full : CapacityLevel.Normal,
        };
        return new CapacityStatusDto(level, level == CapacityLevel.Normal ? [] : ["sessions"], DateTimeOffset.UtcNow, level != CapacityLevel.Full);
    }

    /// <summary>Records each request the stand-in refused (4xx) as a warning for the logs page.</summary>
    public static void UseRefusalLog(this WebApplication app) => app.Use(async (ctx, next) =>
    {
        await next();
        if (ctx.Response.StatusCode >= 400 && ctx.Request.Path.StartsWithSegments("/api"))
        {
            ctx.RequestServices.GetRequiredService<StubStore>().Log(ctx.Response.StatusCode >= 500 ? "Error" : "Warning",
                "Request", $"{ctx.Request.Method} {ctx.Request.Path} answered {ctx.Response.StatusCode}");
        }
    });

    private static async Task SignIn(HttpContext ctx, StubUser user)
    {
        var identity = new ClaimsIdentity([new Claim(ClaimTypes.NameIdentifier, user.Id.ToString()), new Claim(ClaimTypes.Name, user.DisplayName)],
            CookieAuthenticationDefaults.AuthenticationScheme);
        await ctx.SignInAsync(CookieAuthenticationDefaults.AuthenticationScheme, new ClaimsPrincipal(identity));
    }

    private static string LocalOr(string? url, string fallback) =>
        !string.IsNullOrEmpty(url) && Uri.TryCreate(url, UriKind.Absolute, out var abs) ? abs.PathAndQuery + abs.Fragment
        : !string.IsNullOrEmpty(url) && url.StartsWith('/') && !url.StartsWith("//") ? url : fallback;

    private static IResult Form(string title, string action, string? returnUrl, string? error, string fields)
    {
        var enc = HtmlEncoder.Default;
        var other = action.EndsWith("Login") ? """<a href="/Account/Register">Register</a>""" : """<a href="/Account/Login">Sign in</a>""";
        return Results.Content($"""
            <!DOCTYPE html><html><head><meta charset="utf-8"><title>{title}</title><link rel="stylesheet" href="/css/app.css"></head>
            <body><main class="account"><h1>{title}</h1>{(error is null ? "" : $"<p class=\"error\" role=\"alert\">{enc.Encode(error)}</p>")}
            <form method="post" action="{action}"><input type="hidden" name="returnUrl" value="{enc.Encode(returnUrl ?? "")}">
            {fields}<button type="submit">{title}</button></form>{other}</main></body></html>
            """, "text/html");
    }
}
