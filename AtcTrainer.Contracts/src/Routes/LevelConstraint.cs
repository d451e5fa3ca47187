/*
 * Turns the condensed constraint text for an altitude or a speed into a kind plus one or two
 * values, checks it, and can write it back as text. TryParse removes whitespace and uppercases the
 * input. It then tries three forms in order: the B-prefixed between form, the combined ^…v… form,
 * and finally a single-prefix form. Each number goes through TryNumber, and every parsed result
 * passes Validate before it is returned. ToText writes a between constraint as "^lo vhi", and
 * TryParse reads that back through the combined form.
 */
using System.Globalization;
using AtcTrainer.Contracts.Enums;

namespace AtcTrainer.Contracts.Routes;

/// <summary>
/// A level or speed constraint as kind + value(s) — the query/storage form of a constraint.
/// The condensed text form (<c>^5000</c>, <c>v240</c>, <c>=FL100</c>,
/// <c>B3000-5000</c>) is the input syntax.
/// </summary>
public readonly record struct LevelConstraint(LevelConstraintKind Kind, double Value, double? MaxValue = null)
{
    public const double MaxAltitudeFt = 60_000;
    public const double MaxSpeedKt = 999;

    public const string SyntaxHint =
        "Use ^ (at or above), v (at or below), = (at) or B3000-5000 (between), e.g. ^5000";

    /// <summary>Parses the condensed text syntax; blank text is no constraint.</summary>
    public static bool TryParse(string? text, bool isAltitude, out LevelConstraint? constraint, out string? error)
    {
        constraint = null;
        error = null;
        // For example, " ^ fl100 " becomes "^FL100", and a lowercase "v" becomes 'V'. Null or
        // blank text returns true with both the constraint and the error left null.
        var t = new string((text ?? "").Where(c => !char.IsWhiteSpace(c)).ToArray()).ToUpperInvariant();
        if (t.Length == 0)
            return true;

        LevelConstraint parsed;
        if (t[0] == 'B')
        {
            // "B3000-5000" splits into "3000" and "5000". An extra dash gives more than two parts
            // and fails, so the between form cannot carry a negative value.
            var parts = t[1..].Split('-');
            if (parts.Length != 2 || !TryNumber(parts[0], isAltitude, out var lo) ||
                !TryNumber(parts[1], isAltitude, out var hi))
            {
                error = SyntaxHint;
                return false;
            }
            parsed = new LevelConstraint(LevelConstraintKind.Between, lo, hi);
        }
        else if (TryParseCombinedBetween(t, isAltitude, out var between))
        {
            parsed = between;
        }
        else
        {
            var kind = LevelConstraintKind.At;
            var body = t;
            // A first character outside these cases leaves the kind as At with the whole text as
            // the body, so plain "5000" means at 5000. A leading '-' means at or below, which is
            // one reason TryNumber accepts no sign.
            switch (t[0])
            {
                case '+' or '^': kind = LevelConstraintKind.AtOrAbove; body = t[1..]; break;
                case '-' or 'V': kind = LevelConstraintKind.AtOrBelow; body = t[1..]; break;
                case '=' or '@': kind = LevelConstraintKind.At; body = t[1..]; break;
            }
            if (!TryNumber(body, isAltitude, out var value))
            {
                error = SyntaxHint;
                return false;
            }
            parsed = new LevelConstraint(kind, value);
        }

        // The order of the two values is only checked here. "B5000-3000" parses, then fails in
        // Validate.
        error = Validate(parsed.Kind, parsed.Value, parsed.MaxValue, isAltitude);
        if (error is not null)
            return false;

        constraint = parsed;
        return true;
    }

    /// <summary>Range/shape validation (absolute maximum, ordered between); null when valid.</summary>
    public static string? Validate(LevelConstraintKind kind, double value, double? maxValue, bool isAltitude)
    {
        var max = isAltitude ? MaxAltitudeFt : MaxSpeedKt;
        var unit = isAltitude ? "ft" : "kt";
        // Both bounds are inclusive. For speed, 0 and 999 pass and 1000 fails. The upper value is
        // range-checked too.
        if (value < 0 || value > max || (maxValue is { } m && (m < 0 || m > max)))
            return $"Value must be between 0 and {max:0} {unit}.";
        if (kind == LevelConstraintKind.Between)
        {
            // Equal values are rejected, so "B5000-5000" fails.
            if (maxValue is not { } hi || hi <= value)
                return "A 'between' constraint needs a lower value followed by a higher one, e.g. B3000-5000.";
        }
        else if (maxValue is not null)
        {
            return "Only a 'between' constraint has an upper value.";
        }
        return null;
    }

    /// <summary>Kind + optional value parts from the query/route body; null when kind or value is missing.</summary>
    public static LevelConstraint? FromParts(LevelConstraintKind? kind, double? value, double? maxValue) =>
        kind is { } k && value is { } v ? new LevelConstraint(k, v, maxValue) : null;

    /// <summary>Kind as the stable query code.</summary>
    public string Code => Kind switch
    {
        LevelConstraintKind.AtOrAbove => "above",
        LevelConstraintKind.AtOrBelow => "below",
        LevelConstraintKind.Between => "between",
        _ => "at",
    };

    /// <summary>Canonical condensed text form (the TryParse input syntax).</summary>
    public string ToText() => Kind switch
    {
        LevelConstraintKind.AtOrAbove => "^" + Fmt(Value),
        LevelConstraintKind.AtOrBelow => "v" + Fmt(Value),
        LevelConstraintKind.Between => "^" + Fmt(Value) + " v" + Fmt(MaxValue ?? Value),
        _ => "=" + Fmt(Value),
    };

    /// <summary>
    /// Writes up to two decimals in invariant culture: 5000 gives "5000" and 240.5 gives "240.5".
    /// </summary>
    private static string Fmt(double v) => v.ToString("0.##", CultureInfo.InvariantCulture);

    /// <summary>
    /// Handles a marker in the first character followed by the other marker later. For
    /// "V5000^3000", vIndex is 0 and caretIndex is 5, which gives Between(3000, 5000). Any other
    /// layout returns false so the caller falls back to the single-prefix form. "^5000V3000" still
    /// yields Between(5000, 3000), which Validate then rejects.
    /// </summary>
    private static bool TryParseCombinedBetween(string s, bool isAltitude, out LevelConstraint result)
    {
        result = default;
        var caretIndex = s.IndexOf('^');
        var vIndex = s.IndexOf('V');
        if (caretIndex < 0 || vIndex < 0)
            return false;

        string aboveText;
        string belowText;
        if (caretIndex == 0 && vIndex > caretIndex)
        {
            aboveText = s[1..vIndex];
            belowText = s[(vIndex + 1)..];
        }
        else if (vIndex == 0 && caretIndex > vIndex)
        {
            belowText = s[1..caretIndex];
            aboveText = s[(caretIndex + 1)..];
        }
        else
        {
            return false;
        }

        if (!TryNumber(aboveText, isAltitude, out var lower) || !TryNumber(belowText, isAltitude, out var upper))
            return false;

        result = new LevelConstraint(LevelConstraintKind.Between, lower, upper);
        return true;
    }

    private static bool TryNumber(string text, bool isAltitude, out double value)
    {
        value = 0;
        var scale = 1.0;
        // The FL prefix scales by 100 only for altitudes, so "FL100" gives 10000 ft. For speeds
        // the F fails the digit check.
        if (isAltitude && text.StartsWith("FL", StringComparison.Ordinal))
        {
            text = text[2..];
            scale = 100;
        }
        // Only ASCII digits and '.' are allowed, which rules out signs, exponents and separators.
        // "1.2.3" passes the character check but fails double.TryParse.
        if (text.Length == 0 || !text.All(c => char.IsAsciiDigit(c) || c == '.') ||
            !double.TryParse(text, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var n))
        {
            return false;
        }
        value = n * scale;
        return true;
    }
}
