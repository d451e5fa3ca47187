using AtcTrainer.Contracts.Enums;
using AtcTrainer.Contracts.Tiers;

namespace AtcTrainer.Web.Client.Shared;

/// <summary>
/// Human-readable formatting for the perks of an access tier. Every place that
/// describes a tier uses it, so they all describe a tier the same way.
/// </summary>
public static class TierPerkFormatter
{
    /// <summary>The order resources appear in within a tier's description.</summary>
    public static readonly ResourceKind[] ResourceOrder =
    [
        ResourceKind.Area,
        ResourceKind.Airport,
        ResourceKind.AircraftType,
        ResourceKind.Airline,
        ResourceKind.Waypoint,
        ResourceKind.Route,
        ResourceKind.Region,
        ResourceKind.Scenario,
    ];

    /// <summary>Pluralised label for the per-user resource cap.</summary>
    public static string ResourceLabel(ResourceKind kind) => kind switch
    {
        ResourceKind.Area => "Areas",
        ResourceKind.Airport => "Airports",
        ResourceKind.AircraftType => "Aircraft Types",
        ResourceKind.Airline => "Airlines",
        ResourceKind.Waypoint => "Waypoints",
        ResourceKind.Route => "Routes",
        ResourceKind.Region => "Regions",
        ResourceKind.Scenario => "Scenarios",
        _ => kind.ToString(),
    };

    /// <summary>The tier's cap for a resource, or "Unlimited" when it has none.</summary>
    public static string LimitText(TierDto tier, ResourceKind kind)
    {
        // Limits is keyed by the enum member's name, so renaming a ResourceKind member makes that
        // resource read as unlimited. A missing key and an explicit JSON null both mean no cap.
        if (!tier.Limits.TryGetProperty(kind.ToString(), out var value) || value.ValueKind == System.Text.Json.JsonValueKind.Null)
            return "Unlimited";
        // A present value must be a JSON number that fits an int; GetInt32 throws on anything
        // else.
        return value.GetInt32().ToString();
    }

    /// <summary>The tier's voice entitlement: how many real voices its pool may use.</summary>
    public static string VoiceText(int enabledVoiceCount, int realVoiceCount) =>
        realVoiceCount == 0 ? "Standard voice"
        : enabledVoiceCount == 1 ? "High Quality voice"
        : $"{enabledVoiceCount}-voice pool";

    /// <summary>Whether GPU-accelerated speech-to-text is a perk the tier grants.</summary>
    public static string SttText(bool useGpuSidecar) =>
        useGpuSidecar ? "GPU-accelerated (fast)" : "Standard";

    /// <summary>Friendly label for the tier's ATIS capability.</summary>
    public static string AtisText(AtisCapability capability) => capability switch
    {
        AtisCapability.Fixed => "Static",
        AtisCapability.Rotating => "Rotating",
        AtisCapability.RotatingOrReal => "Live weather (real METAR)",
        _ => capability.ToString(),
    };

    /// <summary>"$12.99/mo" / "€20/yr" for a paid tier, or null when it carries no price.</summary>
    public static string? PriceText(TierDto t)
    {
        // Both an amount and a currency are needed; a free tier or one with an empty currency gets
        // no price line at all.
        if (t.PriceAmount is not { } amount || string.IsNullOrEmpty(t.Currency))
            return null;
        var prefix = CurrencySymbol(t.Currency);
        // Known intervals get short forms; any other value is shown as given after a slash, and a
        // null interval adds nothing, giving a one-off price such as "$12.99".
        var interval = t.BillingInterval switch
        {
            "month" => "/mo",
            "year" => "/yr",
            "week" => "/wk",
            "day" => "/day",
            null => "",
            _ => "/" + t.BillingInterval,
        };
        // The "0.##" format keeps at most two decimals and drops trailing zeros, so 20.00 prints
        // as "€20" and 12.99 as "$12.99".
        return $"{prefix}{amount:0.##}{interval}";
    }

    /// <summary>
    /// Matching ignores case. An unknown code becomes an upper-cased prefix with a space, e.g.
    /// "cad" gives "CAD 15/mo".
    /// </summary>
    private static string CurrencySymbol(string currency) => currency.ToLowerInvariant() switch
    {
        "usd" => "$",
        "eur" => "€",
        "gbp" => "£",
        _ => currency.ToUpperInvariant() + " ",
    };
}
