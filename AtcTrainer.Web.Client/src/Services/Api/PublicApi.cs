/*
 * Maps each public read onto a fixed relative path under "api/" and passes it, with the caller's
 * cancellation token, to the inherited GetAsync, which returns the decoded body typed as nullable.
 * No method here builds a query string or takes an identifier, so every path is constant. The
 * class keeps no state beyond the HttpClient it hands to the base constructor.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

using AtcTrainer.Contracts.Admin;
using AtcTrainer.Contracts.Capacity;
using AtcTrainer.Contracts.Feedback;
using AtcTrainer.Contracts.Notices;
using AtcTrainer.Contracts.Tiers;
using AtcTrainer.Contracts.Voices;

namespace AtcTrainer.Web.Client.Services.Api;

/// <summary>Public, anonymous reads: tiers, site settings, notices, roadmap, cheat sheet, capacity.</summary>
public sealed class PublicApi : ApiClientBase, IPublicApi
{

  /// <summary>Creates the public API client.</summary>
  public PublicApi(HttpClient http) : base(http) { }

  /// <summary>Active tiers.</summary>
  public Task<List<TierDto>?> GetTiersAsync(CancellationToken ct = default)
    => GetAsync<List<TierDto>>("api/tiers", ct);

  /// <summary>Public site settings.</summary>
  public Task<PublicSiteSettingsDto?> GetSiteSettingsAsync(CancellationToken ct = default)
    => GetAsync<PublicSiteSettingsDto>("api/site-settings", ct);

  /// <summary>Published notices.</summary>
  public Task<List<NoticeDto>?> GetPublishedNoticesAsync(CancellationToken ct = default)
    => GetAsync<List<NoticeDto>>("api/notices/published", ct);

  /// <summary>Published roadmap items.</summary>
  public Task<List<RoadmapItemDto>?> GetPublishedRoadmapAsync(CancellationToken ct = default)
    => GetAsync<List<RoadmapItemDto>>("api/roadmap/published", ct);

  /// <summary>The phraseology cheat sheet content.</summary>
  public Task<PhraseologyCheatsheetDto?> GetPhraseologyCheatsheetAsync(CancellationToken ct = default)
    => GetAsync<PhraseologyCheatsheetDto>("api/phraseology-config/cheatsheet", ct);

  /// <summary>The current capacity status.</summary>
  public Task<CapacityStatusDto?> GetCapacityStatusAsync(CancellationToken ct = default)
    => GetAsync<CapacityStatusDto>("api/capacity", ct);

  /// <summary>
  /// Reads the voice list from "api/voices". As with the other reads here, the result is nullable,
  /// so callers must decide what a missing body means, for example treating it as an empty list.
  /// </summary>
  public Task<List<VoiceDto>?> GetVoicesAsync(CancellationToken ct = default)
    => GetAsync<List<VoiceDto>>("api/voices", ct);
}
