/*
 * Exposes a read-only Version string; its format is left to implementers.
 */
namespace AtcTrainer.Contracts;

public interface IVersioned
{
    string Version { get; }
}
