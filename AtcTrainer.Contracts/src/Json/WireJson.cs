using System.Text.Json;
using System.Text.Json.Serialization;

namespace AtcTrainer.Contracts.Json;

/// <summary>
/// The JSON wire format shared by the client and the server: web defaults (camelCase names,
/// case-insensitive reading, numbers from strings) with enums as their names.
/// </summary>
public static class WireJson
{
    public static JsonSerializerOptions Create() => Apply(new JsonSerializerOptions(JsonSerializerDefaults.Web));

    /// <summary>Applies the wire format to options the caller already holds (e.g. a server's).</summary>
    public static JsonSerializerOptions Apply(JsonSerializerOptions options)
    {
        options.Converters.Add(new JsonStringEnumConverter());
        return options;
    }
}
