// AtcTrainer.Contracts.Ground/GroundLayoutDtos — request DTOs for ground layout CRUD.

namespace AtcTrainer.Contracts.Ground;

using System.ComponentModel.DataAnnotations;

/// <summary>Create or update a ground layout.</summary>
public record UpsertGroundLayoutRequest(
    Guid AirportId,
    [Required, StringLength(80)] string Name,
    [MaxLength(UpsertGroundLayoutRequest.MaxShapes)] List<GroundShape> Shapes,
    bool MakeBuiltIn,
    bool MakeCurated = false)
{
    /// <summary>
    /// Upper bound on shapes in one layout, checked by the MaxLength attribute on Shapes; a list of
    /// 20,001 fails validation.
    /// </summary>
    public const int MaxShapes = 20000;
}
