// Stand-in server: the administration routes (api/admin/*, each behind its permission) and the public
// and member routes that read the same data. A stand-in, not the product's server: answers are
// computed in memory from what it is sent; phone numbers are checked by libphonenumber.
using System.Security.Claims;
using System.Text.Json;
using AtcTrainer.Contracts;
using AtcTrainer.Contracts.Admin;
using AtcTrainer.Contracts.Enums;
using AtcTrainer.Contracts.Feedback;
using AtcTrainer.Contracts.Notices;
using AtcTrainer.Contracts.Organizations;
using AtcTrainer.Contracts.RuleSets;
using AtcTrainer.Contracts.Tiers;
using AtcTrainer.Contracts.Voices;
using PhoneNumbers;

namespace AtcTrainer.Stubs;

public static class AdminRoutes
{
    private static readonly PhoneNumberUtil Phones = PhoneNumberUtil.GetInstance();

    public static void MapAdmin(this WebApplication app, RouteGroupBuilder api, RouteGroupBuilder open)
    {
        MapUsers(api.MapGroup("admin/users").Need("users.manage"));
        MapRoles(api.MapGroup("admin/roles").Need("roles.manage"));
        MapOrganizations(api.MapGroup("admin/organizations").Need("organizations.manage"));
        MapNotices(api.MapGroup("admin/notices").Need("notices.manage"));
        MapFeedback(api.MapGroup("admin").Need("feedback.manage"), api, open);
        MapTiers(api.MapGroup("admin/tiers").Need("tiers.manage"));
        MapVoices(api.MapGroup("admin/voices").Need("voices.manage"), open);
        MapRuleSets(api.MapGroup("admin/rulesets").Need("rulesets.manage"), api);
        MapPhraseology(api.MapGroup("admin/phraseology").Need("phraseology.manage"), open);
        MapSettingsAndLogs(api.MapGroup("admin").Need("site_settings.manage"), api.MapGroup("admin").Need("logs.view"));
    }

    /// <summary>Refuses (403) a signed-in user whose roles lack the permission.</summary>
    private static RouteGroupBuilder Need(this RouteGroupBuilder group, string permission) =>
        group.AddEndpointFilter(async (ctx, next) =>
        {
            var store = ctx.HttpContext.RequestServices.GetRequiredService<StubStore>();
            return store.CurrentUser(ctx.HttpContext.User) is { } u && store.PermissionsOf(u).Contains(permission)
                ? await next(ctx)
                : Results.Problem(statusCode: 403, detail: $"You need the {permission} permission.");
        });

    /// <summary>A 400 with an errors map when any check failed, else null.</summary>
    private static IResult? Invalid(params (string Field, string? Error)[] checks)
    {
        var errors = checks.Where(c => c.Error is not null).GroupBy(c => c.Field).ToDictionary(g => g.Key, g => g.Select(c => c.Error!).ToArray());
        return errors.Count == 0 ? null : Results.ValidationProblem(errors);
    }

    private static string? Required(string? value, string label) => string.IsNullOrWhiteSpace(value) ? $"{label} is required." : null;

    private static IResult Bad(string detail) => Results.Problem(statusCode: 400, detail: detail);

    private static UserSummaryDto Summary(StubStore s, StubUser u) =>
        new(u.Id, u.Email, u.DisplayName, [.. u.Roles], u.TierId, s.Tiers.FirstOrDefault(t => t.Id == u.TierId)?.Name,
            u.OrganizationId, s.Organizations.FirstOrDefault(o => o.Id == u.OrganizationId)?.Name, AuthProvider.Local,
            SubscriptionStatus: null!); // billing stand-in: nobody has a subscription

    private static bool PhoneValid(string? region, string? number)
    {
        try
        {
            return !string.IsNullOrWhiteSpace(region) && !string.IsNullOrWhiteSpace(number)
                && Phones.IsValidNumberForRegion(Phones.Parse(number, region.ToUpperInvariant()), region.ToUpperInvariant());
        }
        catch (NumberParseException)
        {
            return false;
        }
    }

    private static void MapUsers(RouteGroupBuilder g)
    {
        g.MapGet("", (StubStore s) => { lock (s.Gate) { return s.Users.OrderBy(u => u.CreatedAt).Select(u => Summary(s, u)).ToList(); } });
        g.MapGet("phone-calling-codes", () => Phones.GetSupportedRegions().ToDictionary(r => r, r => Phones.GetCountryCodeForRegion(r)));
        g.MapPost("phone-validate", (PhoneValidateRequest r) => new PhoneValidateResponse(PhoneValid(r.RegionCode, r.NationalNumber)));
        g.MapPost("", (CreateUserRequest r, StubStore s) =>
        {
            lock (s.Gate)
            {
                bool phoneGiven = !string.IsNullOrWhiteSpace(r.PhoneNationalNumber);
                if (Invalid(
                        ("DisplayName", Required(r.DisplayName, "Display name")),
                        ("Email", Required(r.Email, "Email") ?? (s.Users.Any(u => string.Equals(u.Email, r.Email.Trim(), StringComparison.OrdinalIgnoreCase)) ? "That email is already registered." : null)),
                        ("Password", Required(r.Password, "Password")),
                        ("ConfirmPassword", r.Password != r.ConfirmPassword ? "The passwords don't match." : null),
                        ("Role", s.Roles.Any(x => x.Name == r.Role) ? null : $"There is no role '{r.Role}'."),
                        ("TierId", r.TierId is { } t && s.Tiers.All(x => x.Id != t) ? "That tier doesn't exist." : null),
                        ("PhoneNationalNumber", phoneGiven && !PhoneValid(r.PhoneRegionCode, r.PhoneNationalNumber) ? "Not a valid phone number for that country." : null)) is { } bad)
                {
                    return bad;
                }
                var user = new StubUser
                {
                    Email = r.Email.Trim(), DisplayName = r.DisplayName.Trim(), Password = r.Password, Roles = [r.Role],
                    TierId = r.TierId ?? s.Tiers.FirstOrDefault(x => x.IsDefault)?.Id,
                    PhoneNumber = phoneGiven ? Phones.Format(Phones.Parse(r.PhoneNationalNumber, r.PhoneRegionCode.ToUpperInvariant()), PhoneNumberFormat.E164) : null,
                };
                s.Users.Add(user);
                return Results.Created($"/api/admin/users/{user.Id}", Summary(s, user));
            }
        });
        g.MapPut("{id:guid}/role", (Guid id, UpdateUserRoleRequest r, StubStore s) => Change(s, id, u =>
        {
            if (s.Roles.All(x => x.Name != r.Role)) return Bad($"There is no role '{r.Role}'.");
            if (r.Grant && !u.Roles.Contains(r.Role)) u.Roles.Add(r.Role);
            if (!r.Grant) u.Roles.Remove(r.Role);
            return null;
        }));
        g.MapPut("{id:guid}/tier", (Guid id, UpdateUserTierRequest r, StubStore s) => Change(s, id, u =>
        {
            if (r.TierId is { } t && s.Tiers.All(x => x.Id != t)) return Bad("That tier doesn't exist.");
            u.TierId = r.TierId;
            return null;
        }));
        g.MapPut("{id:guid}/organization", (Guid id, UpdateUserOrganizationRequest r, StubStore s) => Change(s, id, u =>
        {
            if (r.OrganizationId is { } o && s.Organizations.All(x => x.Id != o)) return Bad("That organization doesn't exist.");
            u.OrganizationId = r.OrganizationId;
            return null;
        }));
        g.MapDelete("{id:guid}", (Guid id, ClaimsPrincipal p, StubStore s) => Change(s, id, u =>
        {
            if (u.Id == s.CurrentUser(p)?.Id) return Bad("You can't delete your own account.");
            s.Users.Remove(u);
            return null;
        }));
    }

    /// <summary>Applies a change to one user under the store's lock; the change returns a refusal or null.</summary>
    private static IResult Change(StubStore s, Guid id, Func<StubUser, IResult?> change)
    {
        lock (s.Gate)
        {
            var user = s.Users.FirstOrDefault(u => u.Id == id);
            return user is null ? Results.NotFound() : change(user) ?? Results.NoContent();
        }
    }

    private static void MapRoles(RouteGroupBuilder g)
    {
        g.MapGet("", (StubStore s) => { lock (s.Gate) { return s.Roles.ToList(); } });
        g.MapGet("permissions", () => StubStore.AllPermissions);
        IResult? Check(StubStore s, Guid? id, string? name, List<string>? keys) => Invalid(
            ("Name", name is null ? null : Required(name, "Name")
                ?? (!System.Text.RegularExpressions.Regex.IsMatch(name.Trim(), "^[A-Za-z0-9_-]+$") ? "Use letters, numbers, hyphens and underscores only." : null)
                ?? (s.Roles.Any(r => r.Id != id && string.Equals(r.Name, name.Trim(), StringComparison.OrdinalIgnoreCase)) ? "A role with that name exists." : null)),
            ("PermissionKeys", keys?.FirstOrDefault(k => !StubStore.AllPermissions.Contains(k)) is { } unknown ? $"Unknown permission '{unknown}'." : null));
        g.MapPost("", (CreateRoleRequest r, StubStore s) =>
        {
            lock (s.Gate)
            {
                if (Check(s, null, r.Name, r.PermissionKeys) is { } bad) return bad;
                var role = new RoleDto(Guid.NewGuid(), r.Name.Trim(), false, r.PermissionKeys.Distinct().ToList());
                s.Roles.Add(role);
                return Results.Created($"/api/admin/roles/{role.Id}", role);
            }
        });
        g.MapPut("{id:guid}", (Guid id, RenameRoleRequest r, StubStore s) => ChangeRole(s, id, role =>
            role.IsBuiltIn ? Bad("Built-in roles keep their names.")
            : Check(s, id, r.Name, null) ?? Rename(s, role, r.Name.Trim())));
        g.MapPut("{id:guid}/permissions", (Guid id, SetRolePermissionsRequest r, StubStore s) => ChangeRole(s, id, role =>
            role.Name == StubStore.AdminRole ? Bad("Administrator always holds every permission.")
            : Check(s, id, null, r.PermissionKeys) ?? Replace(s.Roles, role, role with { Permissions = r.PermissionKeys.Distinct().ToList() })));
        g.MapDelete("{id:guid}", (Guid id, StubStore s) => ChangeRole(s, id, role =>
        {
            if (role.IsBuiltIn) return Bad("Built-in roles can't be deleted.");
            s.Roles.Remove(role);
            s.Users.ForEach(u => u.Roles.Remove(role.Name));
            return null;
        }));
    }

    private static IResult? Rename(StubStore s, RoleDto role, string name)
    {
        s.Users.ForEach(u => { if (u.Roles.Remove(role.Name)) u.Roles.Add(name); });
        return Replace(s.Roles, role, role with { Name = name });
    }

    private static IResult ChangeRole(StubStore s, Guid id, Func<RoleDto, IResult?> change)
    {
        lock (s.Gate)
        {
            var role = s.Roles.FirstOrDefault(r => r.Id == id);
            return role is null ? Results.NotFound() : change(role) ?? Results.NoContent();
        }
    }

    private static IResult? Replace<T>(List<T> list, T old, T updated)
    {
        list[list.IndexOf(old)] = updated;
        return null;
    }

    /// <summary>Create, update and delete over one list of records, each change under the store's lock.</summary>
    private static void MapCrud<TDto, TRequest>(RouteGroupBuilder g, Func<StubStore, List<TDto>> list, Func<TDto, Guid> idOf,
        Func<StubStore, TRequest, Guid?, IResult?> check, Func<StubStore, TRequest, HttpContext, TDto>? create,
        Func<StubStore, TDto, TRequest, TDto> update, Func<StubStore, TDto, IResult?>? onDelete = null)
    {
        if (create is not null) g.MapPost("", (TRequest r, StubStore s, HttpContext ctx) =>
        {
            lock (s.Gate)
            {
                if (check(s, r, null) is { } bad) return bad;
                var item = create(s, r, ctx);
                list(s).Add(item);
                return Results.Created($"{ctx.Request.Path}/{idOf(item)}", item);
            }
        });
        g.MapPut("{id:guid}", (Guid id, TRequest r, StubStore s) =>
        {
            lock (s.Gate)
            {
                var item = list(s).FirstOrDefault(x => idOf(x) == id);
                if (item is null) return Results.NotFound();
                if (check(s, r, id) is { } bad) return bad;
                var updated = update(s, item, r);
                Replace(list(s), item, updated);
                return Results.Ok(updated);
            }
        });
        g.MapDelete("{id:guid}", (Guid id, StubStore s) =>
        {
            lock (s.Gate)
            {
                var item = list(s).FirstOrDefault(x => idOf(x) == id);
                if (item is null) return Results.NotFound();
                // onDelete refuses the delete, or tidies what pointed at the item.
                if (onDelete?.Invoke(s, item) is { } refused) return refused;
                list(s).Remove(item);
                return Results.NoContent();
            }
        });
    }

    private static void MapOrganizations(RouteGroupBuilder g)
    {
        g.MapGet("", (StubStore s) =>
        {
            lock (s.Gate) { return s.Organizations.Select(o => o with { MemberCount = s.Users.Count(u => u.OrganizationId == o.Id) }).OrderBy(o => o.Name).ToList(); }
        });
        MapCrud<OrganizationDto, UpsertOrganizationRequest>(g, s => s.Organizations, o => o.Id,
            (s, r, id) => Invalid(("Name", Required(r.Name, "Name") ?? (s.Organizations.Any(o => o.Id != id && string.Equals(o.Name, r.Name.Trim(), StringComparison.OrdinalIgnoreCase)) ? "An organization with that name exists." : null))),
            (s, r, _) => new(Guid.NewGuid(), r.Name.Trim(), 0, DateTimeOffset.UtcNow),
            (s, o, r) => o with { Name = r.Name.Trim() },
            (s, o) => s.Users.Any(u => u.OrganizationId == o.Id) || s.ClassOrganization.ContainsValue(o.Id)
                || s.Curricula.Any(c => c.OrganizationId == o.Id) || s.Assignments.Any(a => a.OrganizationId == o.Id)
                ? Bad($"{o.Name} still has members, classes, curricula or assignments; remove those first.") : null);
    }

    private static void MapNotices(RouteGroupBuilder g)
    {
        g.MapGet("", (StubStore s) => { lock (s.Gate) { return s.Notices.OrderByDescending(n => n.CreatedAt).ToList(); } });
        MapCrud<NoticeDto, UpsertNoticeRequest>(g, s => s.Notices, n => n.Id,
            (s, r, _) => Invalid(("Title", Required(r.Title, "Title")), ("Body", Required(r.Body, "Body"))),
            (s, r, ctx) => new(Guid.NewGuid(), r.Title.Trim(), r.Body, r.Type, s.CurrentUser(ctx.User)?.DisplayName ?? "", DateTimeOffset.UtcNow, r.IsPublished),
            (s, n, r) => n with { Title = r.Title.Trim(), Body = r.Body, Type = r.Type, IsPublished = r.IsPublished });
    }

    private static void MapFeedback(RouteGroupBuilder g, RouteGroupBuilder api, RouteGroupBuilder open)
    {
        g.MapGet("roadmap", (StubStore s) => { lock (s.Gate) { return s.Roadmap.OrderByDescending(i => i.CreatedAt).ToList(); } });
        open.MapGet("roadmap/published", (StubStore s) => { lock (s.Gate) { return s.Roadmap.Where(i => i.IsPublished).OrderByDescending(i => i.CreatedAt).ToList(); } });
        MapCrud<RoadmapItemDto, UpsertRoadmapItemRequest>(g.MapGroup("roadmap"), s => s.Roadmap, i => i.Id,
            (s, r, _) => Invalid(("Title", Required(r.Title, "Title"))),
            (s, r, _) => new(Guid.NewGuid(), r.Kind, r.Title.Trim(), r.Description ?? "", r.IsPublished, r.Status, DateTimeOffset.UtcNow),
            (s, i, r) => i with { Kind = r.Kind, Title = r.Title.Trim(), Description = r.Description ?? "", IsPublished = r.IsPublished, Status = r.Status });

        g.MapGet("feedback-reports", (StubStore s) => { lock (s.Gate) { return s.FeedbackReports.OrderByDescending(f => f.CreatedAt).ToList(); } });
        api.MapPost("feedback-reports", (SubmitFeedbackReportRequest r, ClaimsPrincipal p, StubStore s) =>
        {
            if (Invalid(("Title", Required(r.Title, "Title")), ("Body", Required(r.Body, "Body"))) is { } bad) return bad;
            var user = s.CurrentUser(p);
            var report = new FeedbackReportDto(Guid.NewGuid(), r.Kind, r.Title.Trim(), r.Body, r.IsAnonymous,
                r.IsAnonymous ? "Anonymous" : user?.DisplayName ?? "", DateTimeOffset.UtcNow);
            lock (s.Gate) { s.FeedbackReports.Add(report); }
            return Results.Created($"/api/admin/feedback-reports/{report.Id}", report);
        });
        MapCrud<FeedbackReportDto, UpdateFeedbackReportRequest>(g.MapGroup("feedback-reports"), s => s.FeedbackReports, f => f.Id,
            (s, r, _) => Invalid(("Title", Required(r.Title, "Title"))),
            null, // reports come from members (api/feedback-reports)
            (s, f, r) => f with { Kind = r.Kind, Title = r.Title.Trim(), Body = r.Body });
    }

    private static int RealVoices(StubStore s, IEnumerable<Guid> ids) => s.Voices.Count(v => !v.IsBuiltIn && ids.Contains(v.Id));

    private static void MapTiers(RouteGroupBuilder g)
    {
        g.MapGet("", (StubStore s) => { lock (s.Gate) { return s.Tiers.OrderBy(t => t.SortOrder).ToList(); } });
        MapCrud<TierDto, UpsertTierRequest>(g, s => s.Tiers, t => t.Id,
            (s, r, id) => Invalid(
                ("Name", Required(r.Name, "Name") ?? (s.Tiers.Any(t => t.Id != id && string.Equals(t.Name, r.Name.Trim(), StringComparison.OrdinalIgnoreCase)) ? "A tier with that name exists." : null)),
                ("Limits", r.Limits.ValueKind != JsonValueKind.Object ? "Limits must be a JSON object." : null),
                ("EnabledVoiceIds", r.EnabledVoiceIds.Any(v => s.Voices.All(x => x.Id != v)) ? "An enabled voice doesn't exist." : null)),
            (s, r, _) => new(Guid.NewGuid(), r.Name.Trim(), r.CanShare, r.IsActive, false, r.Tagline ?? "", r.SortOrder, r.Limits.Clone(),
                [.. r.EnabledVoiceIds], r.StripePriceId ?? "", null, null, null, r.AtisCapability, r.SttUseGpuSidecar, RealVoices(s, r.EnabledVoiceIds)),
            (s, t, r) => t with
            {
                Name = r.Name.Trim(), CanShare = r.CanShare, IsActive = r.IsActive, Tagline = r.Tagline ?? "", SortOrder = r.SortOrder,
                Limits = r.Limits.Clone(), EnabledVoiceIds = [.. r.EnabledVoiceIds], StripePriceId = r.StripePriceId ?? "",
                AtisCapability = r.AtisCapability, SttUseGpuSidecar = r.SttUseGpuSidecar, RealVoiceCount = RealVoices(s, r.EnabledVoiceIds),
            },
            (s, t) =>
            {
                // The default tier is where new members land, so it can't go; members of a deleted tier move to it.
                if (t.IsDefault) return Bad("The default tier can't be deleted; make another tier the default first.");
                s.Users.Where(u => u.TierId == t.Id).ToList().ForEach(u => u.TierId = s.Tiers.FirstOrDefault(x => x.IsDefault)?.Id);
                return null;
            });
        g.MapPost("{id:guid}/make-default", (Guid id, StubStore s) =>
        {
            lock (s.Gate)
            {
                if (s.Tiers.All(t => t.Id != id)) return Results.NotFound();
                for (int i = 0; i < s.Tiers.Count; i++) s.Tiers[i] = s.Tiers[i] with { IsDefault = s.Tiers[i].Id == id };
                return Results.NoContent();
            }
        });
    }

    private static void MapVoices(RouteGroupBuilder g, RouteGroupBuilder open)
    {
        Func<StubStore, List<VoiceDto>> all = s => { lock (s.Gate) { return s.Voices.Select(v => v.ToDto(DateTimeOffset.UtcNow)).ToList(); } };
        g.MapGet("", all);
        open.MapGet("voices", all);
        g.MapPost("", (CreateVoiceRequest r, StubStore s) =>
        {
            lock (s.Gate)
            {
                if (Invalid(
                        ("Key", Required(r.Key, "Key") ?? (s.Voices.Any(v => string.Equals(v.Key, r.Key.Trim(), StringComparison.OrdinalIgnoreCase)) ? "A voice with that key exists." : null)),
                        ("DisplayName", Required(r.DisplayName, "Display name")),
                        ("ModelUrl", Required(r.ModelUrl, "Model URL")),
                        ("ConfigUrl", Required(r.ConfigUrl, "Config URL"))) is { } bad)
                {
                    return bad;
                }
                var voice = new StubVoice { Key = r.Key.Trim(), DisplayName = r.DisplayName.Trim(), ModelUrl = r.ModelUrl.Trim(), ConfigUrl = r.ConfigUrl.Trim(), RequestedAt = DateTimeOffset.UtcNow };
                s.Voices.Add(voice);
                return Results.Created($"/api/admin/voices/{voice.Id}", voice.ToDto(DateTimeOffset.UtcNow));
            }
        });
        g.MapPost("{id:guid}/retry", (Guid id, StubStore s) =>
        {
            lock (s.Gate)
            {
                var voice = s.Voices.FirstOrDefault(v => v.Id == id);
                if (voice is null) return Results.NotFound();
                if (voice.IsBuiltIn || voice.ToDto(DateTimeOffset.UtcNow).Status is VoiceDownloadStatus.Pending or VoiceDownloadStatus.Downloading)
                    return Bad("That voice has nothing to retry.");
                voice.RequestedAt = DateTimeOffset.UtcNow;
                return Results.NoContent();
            }
        });
        g.MapDelete("{id:guid}", (Guid id, StubStore s) =>
        {
            lock (s.Gate)
            {
                var voice = s.Voices.FirstOrDefault(v => v.Id == id);
                if (voice is null) return Results.NotFound();
                if (voice.IsBuiltIn) return Bad("Built-in voices can't be deleted.");
                s.Voices.Remove(voice);
                for (int i = 0; i < s.Tiers.Count; i++)
                {
                    var ids = s.Tiers[i].EnabledVoiceIds.Where(v => v != id).ToList();
                    s.Tiers[i] = s.Tiers[i] with { EnabledVoiceIds = ids, RealVoiceCount = RealVoices(s, ids) };
                }
                return Results.NoContent();
            }
        });
    }

    private static IResult? CheckRuleSet(StubStore s, UpsertRuleSetRequest r, Guid? id) => Invalid(
        [
            ("Name", Required(r.Name, "Name") ?? (s.RuleSets.Any(x => x.Id != id && string.Equals(x.Name, r.Name.Trim(), StringComparison.OrdinalIgnoreCase)) ? "A ruleset with that name exists." : null)),
            .. (r.Rules ?? []).SelectMany((rule, i) => new (string, string?)[]
            {
                ($"Rules[{i}].Id", Required(rule.Id, "Id") ?? ((r.Rules ?? []).Take(i).Any(o => o.Id == rule.Id) ? $"Id '{rule.Id}' is used twice." : null)),
                ($"Rules[{i}].Scope", rule.Scope is "event" or "window" or "aggregate" ? null : "Scope must be event, window or aggregate."),
            }),
        ]);

    private static void MapRuleSets(RouteGroupBuilder g, RouteGroupBuilder api)
    {
        g.MapGet("", (StubStore s) => { lock (s.Gate) { return s.RuleSets.ToList(); } });
        api.MapGet("rulesets", (StubStore s) => { lock (s.Gate) { return s.RuleSets.Select(r => new RuleSetSummaryDto(r.Id, r.Name, r.IsSystemDefault)).ToList(); } });
        g.MapPost("", (UpsertRuleSetRequest r, StubStore s) =>
        {
            lock (s.Gate)
            {
                if (CheckRuleSet(s, r, null) is { } bad) return bad;
                var set = new RuleSetDto(Guid.NewGuid(), r.Name.Trim(), r.Description, false, r.Rules ?? [], "1");
                s.RuleSets.Add(set);
                return Results.Created($"/api/admin/rulesets/{set.Id}", set);
            }
        });
        g.MapPut("{id:guid}", (Guid id, UpsertRuleSetRequest r, StubStore s, HttpContext ctx) =>
        {
            lock (s.Gate)
            {
                var set = s.RuleSets.FirstOrDefault(x => x.Id == id);
                if (set is null) return Results.NotFound();
                if (StubStore.Conflict(ctx.Request, set.Version) is { } conflict) return conflict;
                if (CheckRuleSet(s, r, id) is { } bad) return bad;
                var updated = set with { Name = r.Name.Trim(), Description = r.Description, Rules = r.Rules ?? [], Version = s.NextVersion(set.Version) };
                Replace(s.RuleSets, set, updated);
                return Results.Ok(updated);
            }
        });
        g.MapDelete("{id:guid}", (Guid id, StubStore s, HttpContext ctx) =>
        {
            lock (s.Gate)
            {
                var set = s.RuleSets.FirstOrDefault(x => x.Id == id);
                if (set is null) return Results.NotFound();
                if (StubStore.Conflict(ctx.Request, set.Version) is { } conflict) return conflict;
                s.RuleSets.Remove(set);
                return Results.NoContent();
            }
        });
    }

    private static void MapPhraseology(RouteGroupBuilder g, RouteGroupBuilder open)
    {
        g.MapGet("", (StubStore s) => s.Phraseology);
        open.MapGet("phraseology-config/cheatsheet", (StubStore s) => { lock (s.Gate) { return s.Cheatsheet(); } });
        g.MapPut("", (UpdatePhraseologyConfigRequest r, StubStore s, HttpContext ctx) =>
        {
            lock (s.Gate)
            {
                if (StubStore.Conflict(ctx.Request, s.Phraseology.Version) is { } conflict) return conflict;
                if (Invalid(("Config", r.Config.ValueKind != JsonValueKind.Object ? "The configuration must be a JSON object." : null)) is { } bad) return bad;
                s.Phraseology = s.Phraseology with { Config = r.Config.Clone(), Version = s.NextVersion(s.Phraseology.Version) };
                return Results.Ok(s.Phraseology);
            }
        });
    }

    private static void MapSettingsAndLogs(RouteGroupBuilder settings, RouteGroupBuilder logs)
    {
        settings.MapGet("site-settings", (StubStore s) => s.SiteSettings);
        settings.MapPut("site-settings", (SiteSettingsDto r, StubStore s, HttpContext ctx) =>
        {
            lock (s.Gate)
            {
                if (StubStore.Conflict(ctx.Request, s.SiteSettings.Version) is { } conflict) return conflict;
                if (Invalid(("MaxActiveSessions", r.MaxActiveSessions is < 1 ? "Maximum active sessions must be at least 1." : null)) is { } bad) return bad;
                s.SiteSettings = r with { Version = s.NextVersion(s.SiteSettings.Version) };
                return Results.Ok(s.SiteSettings);
            }
        });
        logs.MapGet("logs", (int? take, StubStore s) => s.Logs.Reverse().Take(Math.Clamp(take ?? 100, 1, 1000)).ToList());
    }
}
