// Stand-in server: the in-memory store that every stand-in route shares. Each area of routes keeps
// its own collections in its own part of this partial class.
using System.Collections.Concurrent;
using System.Security.Claims;
using System.Text.Json;
using AtcTrainer.Contracts;
using AtcTrainer.Contracts.Admin;
using AtcTrainer.Contracts.Capacity;
using AtcTrainer.Contracts.Enums;
using AtcTrainer.Contracts.Me;
using AtcTrainer.Contracts.Notices;
using AtcTrainer.Contracts.Organizations;
using AtcTrainer.Contracts.Tiers;

namespace AtcTrainer.Stubs;

public sealed class StubUser
{
    public Guid Id { get; init; } = Guid.NewGuid();
    public required string Email { get; set; }
    public required string DisplayName { get; set; }
    public required string Password { get; set; }
    public List<string> Roles { get; set; } = ["Trainee"];
    public Guid? TierId { get; set; }
    public Guid? OrganizationId { get; set; }
    public bool HasSeenTutorial { get; set; }
    public bool PreferOrganizationMode { get; set; }
    public bool ModeSwitchNoticePending { get; set; }
    public string? PhoneNumber { get; set; }
    public DateTimeOffset CreatedAt { get; init; } = DateTimeOffset.UtcNow;
}

public sealed partial class StubStore
{
    public const string AdminRole = "Administrator", OrgAdminRole = "OrgAdmin", TraineeRole = "Trainee";

    /// <summary>Every permission slug the client's pages and api/me use.</summary>
    public static readonly string[] AllPermissions =
    [
        "users.manage", "roles.manage", "organizations.manage", "notices.manage", "feedback.manage",
        "tiers.manage", "voices.manage", "rulesets.manage", "phraseology.manage", "logs.view",
        "site_settings.manage", "classes.manage", "world_editor.make_builtin", "world_editor.manage_curated",
    ];

    public object Gate { get; } = new();

    /// <summary>The version after the given one ("1" for a new item).</summary>
    public string NextVersion(string? version = null) => ((int.TryParse(version, out var v) ? v : 0) + 1).ToString();

    /// <summary>A 409 concurrency problem when the request's If-Match names another version than the stored one; else null.</summary>
    public static IResult? Conflict(HttpRequest request, string? version) =>
        request.Headers.IfMatch.ToString() is { Length: > 0 } tag && tag.Trim().Trim('"') != version
            ? Results.Problem(statusCode: StatusCodes.Status409Conflict, type: ProblemTypes.ConcurrencyConflict, title: "Concurrency conflict",
                detail: "Someone else changed this since you loaded it. Reload the latest version and try again.")
            : null;

    public List<StubUser> Users { get; } = [];
    public List<RoleDto> Roles { get; } = [];
    public List<TierDto> Tiers { get; } = [];
    public List<OrganizationDto> Organizations { get; } = [];
    public List<NoticeDto> Notices { get; } = [];
    public SiteSettingsDto SiteSettings { get; set; } = new(true, true, true, true, null, Version: "1");
    public ConcurrentQueue<LogEntryDto> Logs { get; } = new();
    private long logId;

    public StubStore()
    {
        Roles.Add(new(Guid.NewGuid(), AdminRole, true, [.. AllPermissions]));
        Roles.Add(new(Guid.NewGuid(), OrgAdminRole, true, ["classes.manage"]));
        Roles.Add(new(Guid.NewGuid(), TraineeRole, true, []));
        Tiers.Add(Tier("Free", "Try the simulator", 0, true, 0m, 2));
        Tiers.Add(Tier("Pro", "For serious trainees", 1, false, 9m, 20) with { AtisCapability = AtisCapability.Rotating });
        Tiers.Add(Tier("School", "For training organizations", 2, false, 49m, null) with { AtisCapability = AtisCapability.Rotating });
        var org = new OrganizationDto(Guid.NewGuid(), "Demo Flight School", 0, DateTimeOffset.UtcNow);
        Organizations.Add(org);
        Users.Add(new() { Email = "admin@example.test", DisplayName = "Admin", Password = "admin", Roles = [AdminRole], TierId = Tiers[2].Id });
        Users.Add(new() { Email = "orgadmin@example.test", DisplayName = "Org Admin", Password = "orgadmin", Roles = [OrgAdminRole], TierId = Tiers[2].Id, OrganizationId = org.Id, PreferOrganizationMode = true });
        Users.Add(new() { Email = "trainee@example.test", DisplayName = "Trainee", Password = "trainee", TierId = Tiers[0].Id, OrganizationId = org.Id });
        SeedAreas();
    }

    private static TierDto Tier(string name, string tagline, int order, bool isDefault, decimal price, int? limit) =>
        new(Guid.NewGuid(), name, order > 0, true, isDefault, tagline, order,
            JsonSerializer.SerializeToElement(Enum.GetValues<ResourceKind>().ToDictionary(k => k.ToString(), _ => limit)),
            [], $"price_{name.ToLowerInvariant()}", price, "USD", "month");

    /// <summary>Seeding hook for the other parts of the store; each part adds its own seed.</summary>
    partial void SeedAreas();

    public StubUser? CurrentUser(ClaimsPrincipal principal)
    {
        var id = principal.FindFirstValue(ClaimTypes.NameIdentifier);
        lock (Gate)
        {
            return id is null ? null : Users.FirstOrDefault(u => u.Id.ToString() == id);
        }
    }

    public List<string> PermissionsOf(StubUser user)
    {
        lock (Gate)
        {
            return Roles.Where(r => user.Roles.Contains(r.Name)).SelectMany(r => r.Permissions).Distinct().ToList();
        }
    }

    public MeDto MeOf(StubUser u)
    {
        lock (Gate)
        {
            var tier = Tiers.FirstOrDefault(t => t.Id == u.TierId);
            var org = Organizations.FirstOrDefault(o => o.Id == u.OrganizationId);
            return new MeDto(u.Id, u.Email, u.DisplayName, tier?.Id, tier?.Name, org?.Id, org?.Name,
                u.HasSeenTutorial, ShowBuiltIns: true, u.PreferOrganizationMode,
                CanManageOrganizationContent: u.OrganizationId is not null && u.Roles.Contains(OrgAdminRole),
                HasStripeCustomerId: false);
        }
    }

    public void Log(string level, string category, string message) =>
        Logs.Enqueue(new LogEntryDto(Interlocked.Increment(ref logId), DateTimeOffset.UtcNow, level, category, message, null));
}
