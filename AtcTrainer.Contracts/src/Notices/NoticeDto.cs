using AtcTrainer.Contracts.Enums;

namespace AtcTrainer.Contracts.Notices;

/// <summary>
/// A single notice/news entry as returned to clients. <see cref="IsPublished"/> tells
/// published entries apart from drafts.
/// </summary>
public record NoticeDto(
    Guid Id,
    string Title,
    string Body,
    NoticeType Type,
    string AuthorDisplayName,
    DateTimeOffset CreatedAt,
    bool IsPublished);
