/*
 * Immutable record for one log entry; the exception text may be null.
 */
namespace AtcTrainer.Contracts.Admin;

public record LogEntryDto(
    long Id,
    DateTimeOffset TimestampUtc,
    string Level,
    string Category,
    string Message,
    string? Exception);
