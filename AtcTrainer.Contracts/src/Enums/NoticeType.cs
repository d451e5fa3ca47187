using System.Text.Json.Serialization;

namespace AtcTrainer.Contracts.Enums;

/// <summary>The styling/semantics of a sitewide-notice banner (<see cref="Models.Notice"/>): plain information, planned maintenance,
/// a warning, or a disruption to the service.</summary>
[JsonConverter(typeof(JsonStringEnumConverter<NoticeType>))]
public enum NoticeType
{
    /// <summary>
    /// Serialized by name; renaming a member breaks existing notices.
    /// </summary>
    Information,
    Maintenance,
    Warning,
    Disruption
}
