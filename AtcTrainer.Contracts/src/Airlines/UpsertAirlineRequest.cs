/*
 * Carries airline details as request input, with data-annotation rules on its four text fields.
 */
using System.ComponentModel.DataAnnotations;

using AtcTrainer.Contracts.Enums;

namespace AtcTrainer.Contracts.Airlines;

/// <summary>
/// IcaoCode must be 2 to 4 characters long, and the aliases default to null rather than an empty
/// list.
/// </summary>
public record UpsertAirlineRequest(
    [property: Required][property: StringLength(4, MinimumLength = 2)] string IcaoCode,
    [property: Required][property: StringLength(100)] string AirlineName,
    [property: Required][property: StringLength(50)] string TelephonyName,
    [property: Required][property: StringLength(100)] string Country,
    bool MakeBuiltIn,
    bool MakeCurated = false,
    List<string>? AdditionalTelephonyAliases = null,
    AirlineCategory Category = AirlineCategory.Civil);
