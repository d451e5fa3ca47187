using System.ComponentModel.DataAnnotations;
using AtcTrainer.Contracts.Enums;

namespace AtcTrainer.Contracts.Notices;

/// <summary>
/// POST/PUT body for creating or editing a notice.
/// </summary>
public record UpsertNoticeRequest(
    [property: StringLength(200)] string Title,
    [property: StringLength(4000)] string Body,
    NoticeType Type,
    bool IsPublished);
