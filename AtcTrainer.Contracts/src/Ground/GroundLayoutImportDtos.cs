/*
 * Defines request records for importing a ground layout from apt.dat text, with length limits,
 * plus a mapper that converts the stored shapes blob to and from GroundShape lists. Parse and
 * Serialize share one options instance, so enums written as strings and camelCase names read back
 * the same way. Parse never throws for bad input and returns an empty list instead.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

// AtcTrainer.Contracts.Ground/GroundLayoutImportDtos — request DTOs for importing ground layouts from apt.dat.

namespace AtcTrainer.Contracts.Ground;

using System.ComponentModel.DataAnnotations;

/// <summary>Import a ground layout for an airport from apt.dat text.</summary>
public record ImportGroundLayoutRequest(
    Guid AirportId,
    [Required, StringLength(4_000_000)] string AptDatText,
    [StringLength(80)] string? Name = null,
    bool MakeCurated = false);

/// <summary>Re-import this airport's layout from apt.dat text.</summary>
public record ReimportGroundLayoutRequest([Required, StringLength(4_000_000)] string AptDatText);

public record ReimportGroundLayoutResult(GroundLayoutDto Layout, int ReplacedCount, int KeptCount);

/// <summary>JSON mapper for the stored ground-layout shapes blob.</summary>
public static class GroundLayoutJsonMapper
{
    private static readonly JsonSerializerOptions Options = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        PropertyNameCaseInsensitive = true,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        Converters = { new JsonStringEnumConverter() }
    };

    public static List<GroundShape> Parse(string? shapesJson)
    {
        if (string.IsNullOrWhiteSpace(shapesJson))
        {
            return new List<GroundShape>();
        }
        try
        {
            var items = JsonSerializer.Deserialize<List<GroundShape>>(shapesJson, Options);
            // The JSON literal null deserializes to a null list.
            if (items is null)
            {
                return new List<GroundShape>();
            }
            // Null entries are dropped and a missing Vertices array becomes an empty list, since
            // null Vertices are omitted when written.
            return items.Where(s => s is not null).Select(s => s with { Vertices = s.Vertices ?? new List<GroundVertex>() }).ToList();
        }
        catch (JsonException)
        {
            // Malformed JSON is read as a layout with no shapes.
            return new List<GroundShape>();
        }
    }

    public static string Serialize(IEnumerable<GroundShape> shapes)
    {
        return JsonSerializer.Serialize(shapes, Options);
    }
}
