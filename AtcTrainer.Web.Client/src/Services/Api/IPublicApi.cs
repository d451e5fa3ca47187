/*
 * Declares read-only public calls. None takes a request body or returns a raw response; each
 * returns either a list or a nullable DTO.
 */
using AtcTrainer.Contracts.Admin;
using AtcTrainer.Contracts.Capacity;
using AtcTrainer.Contracts.Feedback;
using AtcTrainer.Contracts.Notices;
using AtcTrainer.Contracts.Tiers;
using AtcTrainer.Contracts.Voices;

namespace AtcTrainer.Web.Client.Services.Api;

/// <summary>Anonymous-friendly public reads: tiers, site settings, published notices/roadmap,
/// phraseology cheatsheet, capacity, and voices.</summary>
public interface IPublicApi
{
    /// <summary>
    /// Returns the same TierDto list type as the admin tier read.
    /// </summary>
    Task<List<TierDto>> GetTiersAsync(CancellationToken ct = default);

    /// <summary>
    /// Returns PublicSiteSettingsDto, a type separate from the admin SiteSettingsDto.
    /// </summary>
    Task<PublicSiteSettingsDto?> GetSiteSettingsAsync(CancellationToken ct = default);

    Task<List<NoticeDto>> GetPublishedNoticesAsync(CancellationToken ct = default);

    Task<List<RoadmapItemDto>> GetPublishedRoadmapAsync(CancellationToken ct = default);

    /// <summary>
    /// The result is nullable, so callers handle a null cheatsheet.
    /// </summary>
    Task<PhraseologyCheatsheetDto?> GetPhraseologyCheatsheetAsync(CancellationToken ct = default);

    /// <summary>
    /// The result is nullable, so callers handle a null status.
    /// </summary>
    Task<CapacityStatusDto?> GetCapacityStatusAsync(CancellationToken ct = default);

    Task<List<VoiceDto>> GetVoicesAsync(CancellationToken ct = default);
}
