// Stand-in server: the simulation part of the store.
namespace AtcTrainer.Stubs;

public sealed partial class StubStore
{
    /// <summary>Live sessions on the stand-in hub, for the capacity level.</summary>
    public int LiveSessionCount => 0;
}
