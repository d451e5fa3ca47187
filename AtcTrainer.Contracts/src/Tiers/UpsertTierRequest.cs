/*
 * Tier input record that lacks TierDto's Id, IsDefault, pricing fields and RealVoiceCount.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json;
using AtcTrainer.Contracts.Enums;

namespace AtcTrainer.Contracts.Tiers;

/// <summary>
/// Caps of 100 and 500 characters, 500 voice ids and 100 characters apply only when a validator
/// checks these attributes.
/// </summary>
public record UpsertTierRequest(
    [property: StringLength(100)] string Name,
    bool CanShare,
    bool IsActive,
    [property: StringLength(500)] string Tagline,
    int SortOrder,
    JsonElement Limits,
    [property: MaxLength(500)] List<Guid> EnabledVoiceIds,
    [property: StringLength(100)] string StripePriceId,
    AtisCapability AtisCapability = AtisCapability.Fixed,
    bool SttUseGpuSidecar = false);
