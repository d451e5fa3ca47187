using System.Text.Json.Serialization;

namespace AtcTrainer.Contracts.Enums;

/// <summary>Where a ground layout's geometry came from.</summary>
[JsonConverter(typeof(JsonStringEnumConverter<GroundLayoutSource>))]
public enum GroundLayoutSource
{
    /// <summary>
    /// Serialized by name; renaming a member breaks stored layouts.
    /// </summary>
    HandDrawn,
    AptDat,
    OpenStreetMap
}
