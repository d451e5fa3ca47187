using System.Text.Json.Serialization;

namespace AtcTrainer.Contracts.Enums;

/// <summary>
/// Sort of feedback. <see cref="Feature"/> is a suggestion for new or improved functionality, <see cref="Bug"/> reports incorrect
/// behaviour, and <see cref="UserReport"/> reports misbehaviour by another user, with that user identified in the report for
/// administrators.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<FeedbackKind>))]
public enum FeedbackKind
{
    /// <summary>
    /// Serialized by name, so renaming a member breaks stored feedback and clients that send it.
    /// </summary>
    Feature,
    Bug,
    UserReport
}
