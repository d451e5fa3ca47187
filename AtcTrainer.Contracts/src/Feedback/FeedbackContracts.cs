using System.ComponentModel.DataAnnotations;
using AtcTrainer.Contracts.Enums;

namespace AtcTrainer.Contracts.Feedback;

/// <summary>Admin update of a feedback report's kind, title and body.</summary>
public record UpdateFeedbackReportRequest(
    FeedbackKind Kind,
    [property: StringLength(200)] string Title,
    [property: StringLength(4000)] string Body);

/// <summary>Roadmap item view.</summary>
public record RoadmapItemDto(
    Guid Id,
    FeedbackKind Kind,
    string Title,
    string Description,
    bool IsPublished,
    RoadmapStatus Status,
    DateTimeOffset CreatedAt);

/// <summary>Create-or-update payload for a roadmap item.</summary>
public record UpsertRoadmapItemRequest(
    FeedbackKind Kind,
    [property: StringLength(200)] string Title,
    [property: StringLength(2000)] string Description,
    bool IsPublished,
    RoadmapStatus Status);
