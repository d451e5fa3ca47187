using AtcTrainer.Contracts.Enums;
using AtcTrainer.Contracts.Me;
using AtcTrainer.Web.Client.Services.Api;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace AtcTrainer.Web.Client.Shared;

/// <summary>
/// Banner for a list page, per the upgrade+lock requirement: while a
/// resource kind is over plan but still within the 3-day grace period,
/// renders a warning naming the days left; once the window has passed,
/// renders a LOCKED banner naming what to do (delete or upgrade).
/// Fetches usage by kind, so pages only need to name the kind they
/// manage.
/// </summary>
public class QuotaLockBanner : ComponentBase
{
    /// <summary>
    /// Scope attribute matching this component's scoped stylesheet and the one inside
    /// UpgradeLinkMarkup.
    /// </summary>
    private const string ScopeId = "b-eoyss8fxne";

    private const string UpgradeLinkMarkup = "<a href=\"/upgrade\" b-eoyss8fxne>upgrade your plan</a>.";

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
            // Both requests are started before either is awaited, so they run concurrently.
            var meTask = AccountClient.GetMeAsync();
            var all = await AccountClient.GetQuotaAsync();
            var me = await meTask;
            // Inside an organization workspace, or when the profile is null, nothing is shown;
            // otherwise a kind missing from the list also leaves usage null.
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
    /// Kinds without an explicit name get a plain "s" suffix on the enum name.
    /// </summary>
    private static string ResourceKindName(ResourceKind kind) => kind switch
    {
        ResourceKind.AircraftType => "Aircraft Types",
        ResourceKind.GroundLayout => "Ground Layouts",
        _ => kind + "s",
    };

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Locked takes precedence: the grace warning is never shown alongside it.
        if (usage != null && usage.IsLocked)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "alert alert-danger quota-lock-banner");
            builder.AddAttribute(2, ScopeId);

            builder.OpenElement(3, "strong");
            builder.AddAttribute(4, ScopeId);
            builder.AddContent(5, ResourceKindName(usage.Kind));
            builder.AddContent(6, " locked for editing.");
            builder.CloseElement();

            builder.AddMarkupContent(7, " You're over your tier's ");
            builder.AddContent(8, ResourceKindName(usage.Kind).ToLowerInvariant());
            builder.AddMarkupContent(9, " limit (");
            builder.AddContent(10, usage.Used);
            // An unlimited quota shows just the used count with no "/limit" part.
            builder.AddContent(11, usage.Limit is null ? "" : $"/{usage.Limit}");
            builder.AddMarkupContent(12, ") and the 3-day grace period has passed. Delete some to unlock editing again, or ");
            builder.AddMarkupContent(13, UpgradeLinkMarkup);
            builder.CloseElement();
            return;
        }

        // A null GraceDaysRemaining means no grace period is running, so no warning is rendered.
        if (usage != null && usage.GraceDaysRemaining is int daysLeft)
        {
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "alert alert-warning quota-lock-banner");
            builder.AddAttribute(16, ScopeId);

            builder.OpenElement(17, "strong");
            builder.AddAttribute(18, ScopeId);
            builder.AddContent(19, ResourceKindName(usage.Kind));
            builder.AddContent(20, " over quota.");
            builder.CloseElement();

            builder.AddMarkupContent(21, " You have ");
            builder.AddContent(22, daysLeft);
            builder.AddContent(23, " day");
            // Singular only for exactly one day; zero reads "0 days".
            builder.AddContent(24, daysLeft == 1 ? "" : "s");
            builder.AddMarkupContent(25, " left to delete down to your limit (");
            builder.AddContent(26, usage.Used);
            builder.AddContent(27, usage.Limit is null ? "" : $"/{usage.Limit}");
            builder.AddMarkupContent(28, ") before editing locks, or ");
            builder.AddMarkupContent(29, UpgradeLinkMarkup);
            builder.CloseElement();
        }
    }
}
