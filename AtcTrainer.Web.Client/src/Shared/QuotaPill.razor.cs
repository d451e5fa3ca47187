/*
 * Shows how much of one resource kind the user has used against their tier limit, as a count and a
 * coloured badge. On initialization it starts the account request and the quota request together,
 * then keeps the quota entry whose Kind matches. That entry is dropped when the account is in an
 * organization workspace. Until loading finishes, or if it fails with an HTTP error or finds no
 * match, usage stays null and nothing renders. BadgeClass and BadgeText both branch on UsageRatio,
 * so the colour and the label always agree.
 */
using AtcTrainer.Contracts.Enums;
using AtcTrainer.Contracts.Me;
using AtcTrainer.Web.Client.Services.Api;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace AtcTrainer.Web.Client.Shared;

/// <summary>
/// Quota indicator for a list page's title row: "N/limit" plus a
/// badge — green (quota not reached), amber (75%+ used), red (quota
/// reached or over) — per the upgrade+lock requirement. Fetches usage
/// by kind, so pages only need to name the kind they manage.
/// </summary>
public class QuotaPill : ComponentBase
{
    private const string ScopeId = "b-fwzlel0bwq";

    /// <summary>The resource kind this page manages.</summary>
    [Parameter, EditorRequired]
    public ResourceKind Kind { get; set; }

    [Inject]
    private IAccountApi AccountClient { get; set; } = default!;

    private QuotaUsageDto? usage;

    /// <inheritdoc />
    protected override async Task OnInitializedAsync()
    {
        try
        {
            // GetMeAsync is started but not awaited, so both requests are in flight at once. It is
            // awaited only after the quota list returns.
            var meTask = AccountClient.GetMeAsync();
            var all = await AccountClient.GetQuotaAsync();
            var me = await meTask;
            // Usage is cleared only when the account is returned and InOrganizationWorkspace is
            // true. A null account still shows the matching quota.
            usage = me?.InOrganizationWorkspace != true
                ? all?.FirstOrDefault(q => q.Kind == Kind)
                : null;
        }
        catch (HttpRequestException)
        {
            // Quota display is cosmetic — never block the page.
        }
    }

    /// <summary>
    /// Kinds not listed are pluralised by appending "s" to the enum name. The two listed kinds are
    /// spelled out with spaces.
    /// </summary>
    private static string ResourceKindName(ResourceKind kind) => kind switch
    {
        ResourceKind.AircraftType => "Aircraft Types",
        ResourceKind.GroundLayout => "Ground Layouts",
        _ => kind + "s",
    };

    /// <summary>
    /// A null limit means unlimited and gives a ratio of 0. A zero limit counts as reached (ratio
    /// 1) and avoids dividing by zero. For example, 8 used of 10 gives 0.8, which shows the warning
    /// badge.
    /// </summary>
    private static double UsageRatio(QuotaUsageDto q)
        => q.Limit is null ? 0 : q.Limit == 0 ? 1 : (double)q.Used / q.Limit.Value;

    private static string BadgeClass(QuotaUsageDto q) => q.Limit is null
        ? "badge-success"
        : UsageRatio(q) switch
        {
            >= 1.0 => "badge-danger",
            >= 0.75 => "badge-warning",
            _ => "badge-success",
        };

    /// <summary>
    /// For example, 10 used of 10 gives 1.0 and 12 of 10 gives 1.2. Both show "Quota reached".
    /// </summary>
    private static string BadgeText(QuotaUsageDto q) => q.Limit is null
        ? "Unlimited"
        : UsageRatio(q) switch
        {
            >= 1.0 => "Quota reached",
            >= 0.75 => "Quota almost reached",
            _ => "Quota not reached",
        };

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Nothing renders while loading, after a failed request, in an organization workspace, or
        // when no entry matches Kind.
        if (usage is null)
        {
            return;
        }

        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "quota-pill");
        builder.AddAttribute(2, "title", ResourceKindName(usage.Kind) + " used against your tier");
        builder.AddAttribute(3, ScopeId);

        builder.OpenElement(4, "span");
        builder.AddAttribute(5, "class", "quota-pill-count");
        builder.AddAttribute(6, ScopeId);
        builder.AddContent(7, usage.Used);
        // With no limit only the used count appears. Otherwise it shows as used/limit.
        builder.AddContent(8, usage.Limit is null ? "" : $"/{usage.Limit}");
        builder.CloseElement();

        builder.AddMarkupContent(9, " ");

        builder.OpenElement(10, "span");
        builder.AddAttribute(11, "class", BadgeClass(usage));
        builder.AddAttribute(12, ScopeId);
        builder.AddContent(13, BadgeText(usage));
        builder.CloseElement();

        builder.CloseElement();
    }
}
