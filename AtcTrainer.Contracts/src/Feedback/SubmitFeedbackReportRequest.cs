/*
 * Request record for submitting feedback. StringLength on the generated properties caps Title at
 * 200 and Body at 4000 characters when the attributes are validated.
 */
using System.ComponentModel.DataAnnotations;
using AtcTrainer.Contracts.Enums;

namespace AtcTrainer.Contracts.Feedback;

public record SubmitFeedbackReportRequest(
    FeedbackKind Kind,
    [property: StringLength(200)] string Title,
    [property: StringLength(4000)] string Body,
    bool IsAnonymous);
