/*
 * Holds URN identifiers for problem responses, here for a concurrency conflict.
 */
namespace AtcTrainer.Contracts;

public static class ProblemTypes
{
    public const string ConcurrencyConflict = "urn:atc-trainer:problem:concurrency-conflict";
}
