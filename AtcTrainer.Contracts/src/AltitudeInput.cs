using System.Globalization;

namespace AtcTrainer.Contracts;

/// <summary>
/// Helpers for interpreting altitude / level figures entered in messages.
///
/// Any value at or above <see cref="FeetThreshold"/> (1000) is treated as feet
/// (e.g. "climb 3000"), anything below it as a flight level
/// (e.g. "maintain 120" = FL120 = 12000 ft). Values above the simulator
/// ceiling of FL600 are rejected.
/// </summary>
public static class AltitudeInput
{
    /// <summary>At/above this, a number is read as feet; below it, as a flight level.</summary>
    public const double FeetThreshold = 1000;

    /// <summary>Simulator ceiling (FL600).</summary>
    public const double MaxFeet = 60000;

    /// <summary>
    /// Minimum for a stop climb/descend instruction: 1000 ft (FL10).
    /// </summary>
    public const double MinStopClimbFeet = 1000;

    /// <summary><c>true</c> when <paramref name="feet"/> is finite and within <c>[0, <see cref="MaxFeet"/>]</c> (FL0–FL600, inclusive).</summary>
    public static bool IsValidFeet(double feet) => double.IsFinite(feet) && feet >= 0 && feet <= MaxFeet;

    /// <summary>
    /// Parses a stop climb/descend level and enforces the
    /// <see cref="MinStopClimbFeet"/> floor on top of the usual <see cref="TryToFeet"/> rules.
    /// </summary>
    public static bool TryToStopClimbFeet(double entry, out double feet, out string error)
    {
        if (!TryToFeet(entry, out feet, out error)) return false;
        // The floor applies after conversion, so an entry of 5 (FL5, 500 ft) fails and 10 (FL10,
        // 1000 ft) passes.
        if (feet < MinStopClimbFeet)
        {
            error = $"A stop climb must be at least {MinStopClimbFeet:0} ft (FL{MinStopClimbFeet/100:0}); '{Format(entry)}' is too low.";
            return false;
        }
        return true;
    }

    /// <summary>
    /// <c>true</c> when <paramref name="value"/> is already a number of feet (flight level = value/100), <c>false</c> when it is a flight level directly. Caller must ensure <c>value &gt;= 0</c> (e.g. via <see cref="IsValidFeet"/> for entered level input).
    /// </summary>
    public static bool IsFeet(double value) => value >= FeetThreshold;

    /// <summary>
    /// Parses a level <paramref name="value"/> (altitude/flight level) into feet per convention:
    /// at/above 1000 is feet (<c>5000</c> → 5000 ft), below 1000 is flight level (<c>80</c> → 8000 ft).
    /// Returns <c>false</c> and fills <paramref name="error"/> for <c>NaN</c>/<c>Infinity</c>, a negative <paramref name="value"/>, or anything above <see cref="MaxFeet"/>.
    /// </summary>
    public static bool TryToFeet(double value, out double feet, out string error)
    {
        // Both early returns leave feet at 0, never at a partly scaled value.
        feet = 0d;
        // This runs before IsFeet, because NaN compares false and would be read as a flight level,
        // and IsFeet requires a non-negative value.
        if (double.IsNaN(value) || double.IsInfinity(value) || value < 0d)
        {
            error = $"'{Format(value)}' is not a valid altitude.";
            return false;
        }
        // Values from 0 up to 999.99 are read as flight levels and scaled by 100, so 120 gives
        // 12000 ft and 12.5 gives 1250 ft; 999 gives 99900 ft and is rejected, while 1000 stays
        // 1000 ft.
        var candidate = IsFeet(value) ? value : value * 100d;
        if (candidate > MaxFeet)
        {
            // The message depends on how the entry was read, so a flight-level entry gets guidance
            // on the feet/level split.
            error = IsFeet(value)
                ? $"Altitude {Format(value)} ft is above the maximum of {MaxFeet:0} ft."
                : $"FL{Format(value)} is above the maximum of FL{(MaxFeet / 100):0}. Enter feet from {FeetThreshold:0} (e.g. 4000) or a flight level below it (e.g. 80).";
            return false;
        }

        feet = candidate;
        error = null;
        return true;
    }

    /// <summary> Like <see cref="TryToFeet"/> but throws <see cref="System.ArgumentOutOfRangeException"/> on error. </summary>
    public static double ToFeet(double value)
    {
        // The error text is always set when TryToFeet fails, so it becomes the exception message.
        if (!TryToFeet(value, out var feet, out var error))
            throw new System.ArgumentOutOfRangeException(nameof(value), value, error);
        return feet;
    }

    /// <summary>
    /// Invariant culture keeps '.' as the decimal separator in messages, with up to two decimals
    /// and no trailing zeros.
    /// </summary>
    private static string Format(double value) => value.ToString("0.##", CultureInfo.InvariantCulture);

}
