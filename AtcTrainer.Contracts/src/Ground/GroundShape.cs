/*
 * Record for one named ground shape: an outer vertex list, optional hole lists and optional
 * styling values. MaxLength attributes on the generated properties bound the list sizes when
 * validation runs.
 */
using System.ComponentModel.DataAnnotations;

namespace AtcTrainer.Contracts.Ground;

public record GroundShape(
    GroundShapeKind Kind,
    string Name,
    string RunwayName,
    string ColorHex,
    int? FillOpacityPercent,
    [property: MaxLength(GroundShape.MaxVertices)] List<GroundVertex> Vertices,
    double? HeadingDeg = null,
    string? StandType = null,
    string? AircraftClasses = null,
    [property: MaxLength(GroundShape.MaxHoles)] List<List<GroundVertex>>? Holes = null,
    GroundSurface? Surface = null,
    double? WidthM = null,
    int? LineType = null,
    string? WidthClass = null,
    GroundShapeOrigin? Origin = null)
{
    /// <summary>
    /// The MaxLength attribute on Vertices reads this limit, so attribute validation rejects an
    /// outer list longer than 20000 vertices.
    /// </summary>
    public const int MaxVertices = 20000;
    /// <summary>
    /// Counts only the hole lists, not the vertices inside each hole, because MaxLength checks the
    /// outer list's Count.
    /// </summary>
    public const int MaxHoles = 1000;
}
