// Stand-in server: the member part of the store — collaborator choices and over-quota clocks —
// and the lookups the member routes compute their answers from (blocks live in the simulation part).
using AtcTrainer.Contracts.Enums;
using AtcTrainer.Contracts.Me;

namespace AtcTrainer.Stubs;

public sealed partial class StubStore
{
    /// <summary>Collaborators a user lets into their private sessions without asking.</summary>
    public HashSet<(Guid OwnerId, Guid PeerId)> AutoAdmits { get; } = [];

    /// <summary>When a user last forgot a collaborator; only sessions after it count again.</summary>
    public Dictionary<(Guid OwnerId, Guid PeerId), DateTimeOffset> Forgotten { get; } = [];

    /// <summary>Since when a user has been over a kind's limit, for the 3-day grace period.</summary>
    public Dictionary<(Guid UserId, ResourceKind Kind), DateTimeOffset> OverQuotaSince { get; } = [];

    public const int QuotaGraceDays = 3;

    /// <summary>Per kind: the user's count against the limit in their tier's Limits (missing or null = no limit).</summary>
    public List<QuotaUsageDto> QuotaOf(StubUser u)
    {
        lock (Gate)
        {
            var now = DateTimeOffset.UtcNow;
            return Enum.GetValues<ResourceKind>().Select(kind =>
            {
                int? limit = LimitOf(u, kind);
                int used = CountOwned(kind, u.Id);
                if (limit is not { } max || used <= max)
                {
                    OverQuotaSince.Remove((u.Id, kind));
                    return new QuotaUsageDto(kind, used, limit, false, null);
                }
                var since = OverQuotaSince.TryGetValue((u.Id, kind), out var s) ? s : OverQuotaSince[(u.Id, kind)] = now;
                int left = QuotaGraceDays - (int)(now - since).TotalDays;
                return new QuotaUsageDto(kind, used, limit, left <= 0, left <= 0 ? null : left);
            }).ToList();
        }
    }

    /// <summary>
    /// The people the user hosted private sessions with (assignment sessions excluded), counted from
    /// the sessions the hub recorded since the user last forgot them; blocked people and entries
    /// not refreshed for 180 days are left out.
    /// </summary>
    public List<CollaboratorDto> CollaboratorsOf(Guid ownerId)
    {
        lock (Gate)
        {
            var cutoff = DateTimeOffset.UtcNow.AddDays(-180);
            return Sessions.Where(s => s.OwnerId == ownerId && s.AssignmentScenarioId is null)
                .SelectMany(s => s.ParticipantIds.Where(p => p != ownerId).Distinct().Select(p => (Peer: p, s.StartedAt)))
                .Where(x => !Forgotten.TryGetValue((ownerId, x.Peer), out var at) || x.StartedAt > at)
                .Where(x => !Blocks.Any(b => b.BlockerId == ownerId && b.BlockedId == x.Peer))
                .GroupBy(x => x.Peer)
                .Select(g => new CollaboratorDto(g.Key, Users.FirstOrDefault(u => u.Id == g.Key)?.DisplayName ?? "Unknown",
                    g.Max(x => x.StartedAt), g.Count(), AutoAdmits.Contains((ownerId, g.Key))))
                .Where(c => c.LastSessionAt >= cutoff)
                .OrderByDescending(c => c.LastSessionAt)
                .ToList();
        }
    }

    /// <summary>Drops a collaborator from the owner's list (and their Always admit) until they play together again.</summary>
    public void Forget(Guid ownerId, Guid peerId)
    {
        lock (Gate)
        {
            Forgotten[(ownerId, peerId)] = DateTimeOffset.UtcNow;
            AutoAdmits.Remove((ownerId, peerId));
        }
    }
}
