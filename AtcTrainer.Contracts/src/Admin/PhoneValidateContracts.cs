/*
 * Request pairs a region code with a national number; response holds a validity flag.
 */
namespace AtcTrainer.Contracts.Admin;

public record PhoneValidateRequest(string RegionCode, string NationalNumber);

public record PhoneValidateResponse(bool Valid);
