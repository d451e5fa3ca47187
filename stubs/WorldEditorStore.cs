// Stand-in server: the world-editor part of the store (filled in by the world-editor work).
using AtcTrainer.Contracts.Enums;

namespace AtcTrainer.Stubs;

public sealed partial class StubStore
{
    partial void SeedAreas()
    {
    }

    /// <summary>How many items of a kind the user owns, for the quota.</summary>
    public int CountOwned(ResourceKind kind, Guid ownerId) => 0;
}
