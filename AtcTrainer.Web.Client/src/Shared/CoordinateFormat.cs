using System.Globalization;
using System.Text.RegularExpressions;

namespace AtcTrainer.Web.Client.Shared;

// Coordinate formatting and tolerant parsing for the admin coordinate fields
// (waypoints, airports, areas). The data model stores decimal degrees.
//
//   Format     : absolute value to three places plus hemisphere, 45.510 N.
//   Hemisphere : optional suffix, N/S for latitude and E/W for longitude
//                (45.5100 N); without one a leading minus means S or W.
//   DMS        : 45°30'36.00" N · 45d 30m 36s N.
//   Decimal    : 45.51 (parsed values are rounded to six places, about 0.1 m).
public static class CoordinateFormat
{
    /// <summary>
    /// The degree mark is required, so a bare number falls through to the decimal branch; minutes
    /// need a seconds-free tail only in that order, so "30m" without degrees never matches.
    /// </summary>
    private static readonly Regex DmsPattern = new(
        @"^(?<deg>-?\d+(?:\.\d+)?)\s*[°d]\s*(?:(?<min>\d+(?:\.\d+)?)\s*['m]\s*(?:(?<sec>\d+(?:\.\d+)?)\s*[""s]?)?)?$",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);

    public static string Format(double value, CoordinateAxis axis)
    {
        char hemisphere = HemisphereFor(value, axis);
        // Only three places are shown (about 100 m), while parsing keeps six, so reformatting a
        // typed 45.5104 displays 45.510 N but the model keeps 45.5104.
        return $"{Math.Abs(value).ToString("F3", CultureInfo.InvariantCulture)} {hemisphere}";
    }

    private static char HemisphereFor(double value, CoordinateAxis axis) =>
        axis == CoordinateAxis.Latitude
            ? value < 0 ? 'S' : 'N'
            : value < 0 ? 'W' : 'E';

    public static bool TryParse(string? input, CoordinateAxis axis, out double result)
    {
        result = 0;
        string text = input?.Trim() ?? string.Empty;
        if (text.Length == 0)
        {
            return false;
        }

        char? hemisphere = null;
        // A trailing hemisphere letter must belong to the axis.
        string numeric = text;
        // A trailing letter is checked before any number parsing, so "45.5 E" on a latitude field
        // fails outright rather than parsing as 45.5.
        char last = char.ToUpperInvariant(text[^1]);
        // An s written straight after the seconds digits is the seconds mark, not South.
        bool secondsMark = last == 'S' && text.Length > 1 && char.IsDigit(text[^2])
            && DmsPattern.Match(text).Groups["sec"].Success;
        if (!secondsMark && last is 'N' or 'S' or 'E' or 'W')
        {
            string valid = axis == CoordinateAxis.Latitude ? "NS" : "EW";
            if (!valid.Contains(last))
            {
                return false;
            }
            hemisphere = last;
            // The letter is cut before the DMS match, so the pattern itself never sees a
            // hemisphere.
            numeric = text[..^1].Trim();
        }

        double magnitude;
        bool negativeInSign;
        Match dms = DmsPattern.Match(numeric);
        if (dms.Success)
        {
            double deg = ParseInvariant(dms.Groups["deg"].Value);
            double min = dms.Groups["min"].Success ? ParseInvariant(dms.Groups["min"].Value) : 0;
            double sec = dms.Groups["sec"].Success ? ParseInvariant(dms.Groups["sec"].Value) : 0;
            // Worked example: 45°30'36" gives 45 + 30/60 + 36/3600 = 45.51. Minutes and seconds
            // are not range checked, so 75' simply adds 1.25 degrees.
            magnitude = Math.Abs(deg) + (min / 60) + (sec / 3600);
            // Only the degrees part can carry a sign; the pattern has no minus on minutes or
            // seconds.
            negativeInSign = dms.Groups["deg"].Value.StartsWith('-');
        }
        else if (double.TryParse(numeric, NumberStyles.Float, CultureInfo.InvariantCulture, out double decimalDegrees))
        {
            magnitude = Math.Abs(decimalDegrees);
            negativeInSign = decimalDegrees < 0;
        }
        else
        {
            return false;
        }

        // An explicit hemisphere overrides the sign, so "-45.5 N" parses as +45.5 and "-45.5 S" as
        // -45.5.
        bool southOrWest = hemisphere is 'S' or 'W' || (hemisphere is null && negativeInSign);
        // Six decimal places is about 0.1 m: any finer is spurious float noise.
        result = Math.Round(magnitude * (southOrWest ? -1 : 1), 6, MidpointRounding.AwayFromZero);
        return true;
    }

    private static double ParseInvariant(string s) =>
        double.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);
}
