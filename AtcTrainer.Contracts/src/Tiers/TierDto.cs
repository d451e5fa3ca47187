/*
 * Carries one tier as an immutable record; Limits stays raw JSON, so this type fixes no schema for
 * it.
 */
using System.Text.Json;
using AtcTrainer.Contracts.Enums;

namespace AtcTrainer.Contracts.Tiers;

/// <summary>
/// Trailing parameters have defaults: omitted pricing is null, capability Fixed, sidecar off, voice
/// count 0.
/// </summary>
public record TierDto(
    Guid Id,
    string Name,
    bool CanShare,
    bool IsActive,
    bool IsDefault,
    string Tagline,
    int SortOrder,
    JsonElement Limits,
    List<Guid> EnabledVoiceIds,
    string StripePriceId,
    decimal? PriceAmount = null,
    string? Currency = null,
    string? BillingInterval = null,
    AtisCapability AtisCapability = AtisCapability.Fixed,
    bool SttUseGpuSidecar = false,
    int RealVoiceCount = 0);
