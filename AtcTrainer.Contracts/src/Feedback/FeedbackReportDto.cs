/*
 * Immutable record for one feedback report. ReportedUserId, ReportedUserDisplayName and SessionId
 * default to null when a caller omits them.
 */
namespace AtcTrainer.Contracts.Feedback;

public record FeedbackReportDto(
    Guid Id,
    AtcTrainer.Contracts.Enums.FeedbackKind Kind,
    string Title,
    string Body,
    bool IsAnonymous,
    string SubmittedByDisplayName,
    DateTimeOffset CreatedAt,
    Guid? ReportedUserId = null,
    string? ReportedUserDisplayName = null,
    Guid? SessionId = null);
