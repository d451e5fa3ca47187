/*
 * Holds the editable state of a region form. From fills it from a RegionDto, turning runway
 * references into the single-string option values RunwayOptionCodec encodes so plain selects can
 * bind them, and ToRequest turns it back into an UpsertRegionRequest. The center and point ids are
 * kept as strings, so an unselected or incomplete choice stays an empty string and is dropped when
 * the request is built. The shape decides which geometry is sent: a circle sends its center and
 * radius, and any other shape sends its ordered points.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq;
using AtcTrainer.Contracts.Enums;
using AtcTrainer.Contracts.Regions;

namespace AtcTrainer.Web.Client.Shared.Editor;

/// <summary>
/// The shared add/edit form state for a region — the geometry, controller properties, and library-placement flags
/// (<see cref="MakeBuiltIn"/> and <see cref="MakeCurated"/>).
/// </summary>
public sealed class RegionFormModel : IOwnershipFlags
{
    [Required]
    public Guid AreaId { get; set; }

    public RegionShape Shape { get; set; }

    public string CenterPointId { get; set; } = "";

    public RegionPointType CenterPointType { get; set; }

    public double? RadiusMeters { get; set; }

    public string ColorHex { get; set; } = "#3fd0e0";

    public int FillOpacityPercent { get; set; } = 16;

    public int LineWidth { get; set; } = 2;

    public RegionLineStyle LineStyle { get; set; }

    public ControllerPositionType OwnerPosition { get; set; } = ControllerPositionType.Approach;

    public string TelephonyName { get; set; } = "";

    public double? StartAltitudeFt { get; set; }

    public double? StopAltitudeFt { get; set; }

    public double? FrequencyMhz { get; set; }

    [Required]
    public string Name { get; set; } = "";

    public List<RegionPointFormModel> Points { get; set; } = [];

    public bool MakeBuiltIn { get; set; }

    public bool MakeCurated { get; set; }

    /// <summary>
    /// A runway center with no recorded end becomes "" and reads as unselected. MakeBuiltIn is set
    /// only for built-in regions that are not curated, so a region with IsBuiltIn and IsCurated
    /// both true loads as MakeBuiltIn false and MakeCurated true. Points are reordered by Sequence
    /// so the form lists them in outline order whatever order the DTO holds them in.
    /// </summary>
    public static RegionFormModel From(RegionDto r) => new()
    {
        AreaId = r.AreaId,
        Name = r.Name,
        Shape = r.Shape,
        CenterPointType = r.CenterPointType.GetValueOrDefault(),
        CenterPointId = r.CenterPointType == RegionPointType.Runway && r.CenterPointId is { } cpId
            ? (r.CenterPointRunwayEnd is { } cpEnd ? RunwayOptionCodec.Encode(cpId, cpEnd) : "")
            : (r.CenterPointId?.ToString() ?? ""),
        RadiusMeters = r.RadiusMeters,
        ColorHex = r.ColorHex,
        FillOpacityPercent = r.FillOpacityPercent,
        LineWidth = r.LineWidth,
        LineStyle = r.LineStyle,
        OwnerPosition = r.OwnerPosition,
        TelephonyName = r.TelephonyName,
        StartAltitudeFt = r.StartAltitudeFt,
        StopAltitudeFt = r.StopAltitudeFt,
        FrequencyMhz = r.FrequencyMhz,
        MakeBuiltIn = r.IsBuiltIn && !r.IsCurated,
        MakeCurated = r.IsCurated,
        Points = r.Points.OrderBy(p => p.Sequence).Select(p => new RegionPointFormModel
        {
            Type = p.Type,
            Id = p.Type == RegionPointType.Runway && p.RunwayEnd is { } regionEnd
                ? RunwayOptionCodec.Encode(p.Id, regionEnd)
                : p.Id.ToString(),
        }).ToList(),
    };

    /// <summary>
    /// Builds the request from the current form values without checking them again, so validation
    /// has to run before this is called.
    /// </summary>
    public UpsertRegionRequest ToRequest()
    {
        var isCircle = Shape == RegionShape.Circle;
        // The center is decoded even for a non-circle shape, but its result is only used when the
        // shape is a circle.
        var (cpId, cpEnd) = RegionPoints.Decode(CenterPointType, CenterPointId);

        return new UpsertRegionRequest(
            AreaId,
            Name,
            Shape,
            // Controls of the shape not selected are left out so a choice in a hidden control
            // cannot leak into the request.
            isCircle && cpId is not null ? CenterPointType : null,
            isCircle ? cpId : null,
            isCircle ? cpEnd : null,
            isCircle ? RadiusMeters : null,
            ColorHex,
            FillOpacityPercent,
            OwnerPosition,
            TelephonyName,
            StartAltitudeFt,
            StopAltitudeFt,
            FrequencyMhz,
            MakeBuiltIn,
            !isCircle
                ? Points.Select(p => (p, t: RegionPoints.Decode(p.Type, p.Id)))
                    .Where(x => x.t.Id is not null)
                    .Select(x => new UpsertRegionPointRequest(x.p.Type, x.t.Id!.Value, x.t.End))
                    .ToList()
                : [],
            MakeCurated,
            LineWidth,
            LineStyle);
    }
}

/// <summary>One point of a region's ordered outline — what <see cref="RegionFormModel"/> carries.</summary>
public sealed class RegionPointFormModel
{
    /// <summary>
    /// Depending on Type, this holds either the point's plain id text or a runway option value of
    /// the form "&lt;guid&gt;|&lt;end&gt;". A point whose Id does not decode to an id is left out
    /// of the request, so Points ["", "&lt;guid&gt;"] sends one point.
    /// </summary>
    public string Id { get; set; } = "";

    public RegionPointType Type { get; set; }
}
