// Stand-in server: the signed-in member's routes — quota, tutorial and notice flags, blocked users,
// collaborators, class assignments — and billing, which is not rebuilt here: every billing call
// answers unpaid, and nothing in this stand-in changes a tier.
using System.Security.Claims;
using AtcTrainer.Contracts.Me;

namespace AtcTrainer.Stubs;

public static class MemberRoutes
{
    public static void MapMember(this WebApplication app, RouteGroupBuilder api, RouteGroupBuilder open)
    {
        api.MapGet("me/quota", (ClaimsPrincipal p, StubStore s) => s.CurrentUser(p) is { } u ? Results.Ok(s.QuotaOf(u)) : Results.Unauthorized());
        api.MapPost("me/tutorial-seen", (ClaimsPrincipal p, StubStore s) => Change(p, s, u => u.HasSeenTutorial = true));
        api.MapPut("me/mode", (SetModeRequest body, ClaimsPrincipal p, StubStore s) => Change(p, s, u =>
        {
            // A switch leaves a one-time notice, which the world editor's workspace banner consumes.
            u.ModeSwitchNoticePending |= u.PreferOrganizationMode != body.PreferOrganizationMode;
            u.PreferOrganizationMode = body.PreferOrganizationMode;
        }));
        api.MapPost("me/mode-switch-notice/consume", (ClaimsPrincipal p, StubStore s) =>
        {
            if (s.CurrentUser(p) is not { } u) return Results.Unauthorized();
            lock (s.Gate)
            {
                var pending = u.ModeSwitchNoticePending;
                u.ModeSwitchNoticePending = false;
                return Results.Ok(pending);
            }
        });
        api.MapGet("me/assignments", (ClaimsPrincipal p, StubStore s) => s.CurrentUser(p) is { } u ? Results.Ok(s.AssignmentsFor(u.Id)) : Results.Unauthorized());

        api.MapGet("me/blocked-users", (ClaimsPrincipal p, StubStore s) =>
        {
            if (s.CurrentUser(p) is not { } u) return Results.Unauthorized();
            lock (s.Gate)
            {
                return Results.Ok(s.Blocks.Where(b => b.BlockerId == u.Id).OrderByDescending(b => b.At)
                    .Select(b => new BlockedUserDto(b.BlockedId, s.Users.FirstOrDefault(x => x.Id == b.BlockedId)?.DisplayName ?? "Unknown", b.At))
                    .ToList());
            }
        });
        api.MapDelete("me/blocked-users/{userId:guid}", (Guid userId, ClaimsPrincipal p, StubStore s) =>
        {
            if (s.CurrentUser(p) is not { } u) return Results.Unauthorized();
            lock (s.Gate)
            {
                return s.Blocks.RemoveAll(b => b.BlockerId == u.Id && b.BlockedId == userId) > 0 ? Results.NoContent() : Results.NotFound();
            }
        });

        api.MapGet("me/collaborators", (ClaimsPrincipal p, StubStore s) => s.CurrentUser(p) is { } u ? Results.Ok(s.CollaboratorsOf(u.Id)) : Results.Unauthorized());
        api.MapPut("me/collaborators/{userId:guid}/auto-admit", (Guid userId, SetAutoAdmitRequest body, ClaimsPrincipal p, StubStore s) =>
            WithCollaborator(p, s, userId, me =>
            {
                if (body.AutoAdmit) s.AutoAdmits.Add((me, userId));
                else s.AutoAdmits.Remove((me, userId));
            }));
        api.MapPost("me/collaborators/{userId:guid}/block", (Guid userId, ClaimsPrincipal p, StubStore s) =>
            WithCollaborator(p, s, userId, me =>
            {
                s.Forget(me, userId);
                s.Blocks.Add((me, userId, DateTimeOffset.UtcNow));
            }));
        api.MapDelete("me/collaborators/{userId:guid}", (Guid userId, ClaimsPrincipal p, StubStore s) =>
            WithCollaborator(p, s, userId, me => s.Forget(me, userId)));
        api.MapDelete("me/collaborators", (ClaimsPrincipal p, StubStore s) =>
        {
            if (s.CurrentUser(p) is not { } u) return Results.Unauthorized();
            lock (s.Gate)
            {
                foreach (var c in s.CollaboratorsOf(u.Id)) s.Forget(u.Id, c.UserId);
            }
            return Results.NoContent();
        });

        api.MapPost("billing/checkout", Unpaid);
        api.MapGet("billing/checkout-session/{sessionId}", Unpaid);
        api.MapPost("billing/portal", Unpaid);
    }

    /// <summary>Billing is the product server's work; this stand-in never takes a payment.</summary>
    private static IResult Unpaid() =>
        Results.Problem("Payments are not available on this server: nothing was charged and your plan is unchanged.",
            statusCode: StatusCodes.Status402PaymentRequired, title: "Unpaid");

    private static IResult Change(ClaimsPrincipal p, StubStore s, Action<StubUser> change)
    {
        if (s.CurrentUser(p) is not { } u) return Results.Unauthorized();
        lock (s.Gate) change(u);
        return Results.NoContent();
    }

    /// <summary>Runs the change when the user is on the caller's collaborator list, else answers 404.</summary>
    private static IResult WithCollaborator(ClaimsPrincipal p, StubStore s, Guid userId, Action<Guid> change)
    {
        if (s.CurrentUser(p) is not { } u) return Results.Unauthorized();
        lock (s.Gate)
        {
            if (!s.CollaboratorsOf(u.Id).Any(c => c.UserId == userId)) return Results.NotFound();
            change(u.Id);
        }
        return Results.NoContent();
    }
}
