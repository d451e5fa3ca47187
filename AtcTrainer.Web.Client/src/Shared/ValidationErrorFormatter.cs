using System.Text.RegularExpressions;

namespace AtcTrainer.Web.Client.Shared;

/// <summary>
/// Turns model-validation errors into text a person can act on.
///
/// DataAnnotations messages name the model property ("The Password field is
/// required.") and pile up when several rows fail. These helpers put a readable
/// label in place of the property name, split out the errors against an array's
/// rows by index, and join the messages into one line.
/// </summary>
public static class ValidationErrorFormatter
{
    /// <summary>
    /// Keys are model property paths such as "Password" or "Positions[0].Frequency"; ExtractArray
    /// and Summarize rely on that shape.
    /// </summary>
    public static Task<Dictionary<string, string[]>> ParseAsync(HttpResponseMessage response) =>
        ApiProblem.ReadErrorsAsync(response);

    /// <summary>Indexed row errors, e.g. <c>Positions[0].Frequency</c>, for the named array.</summary>
    private static readonly Regex IndexedField = new(@"^([A-Za-z_]\w*)\[(\d+)\]\.([A-Za-z_]\w*)$", RegexOptions.Compiled);

    /// <summary>
    /// Partition a problem response into errors against the named array (their
    /// messages keyed by row index) and everything else.
    /// </summary>
    /// <param name="fieldLabel">
    /// Maps a model property to a page-specific label, so the text about a field
    /// matches the header the user sees for it.
    /// </param>
    public static (Dictionary<int, List<string>> Rows, Dictionary<string, string[]> Remainder) ExtractArray(
        Dictionary<string, string[]> errors, string arrayProperty, Func<string, string?>? fieldLabel = null)
    {
        var rows = new Dictionary<int, List<string>>();
        var rest = new Dictionary<string, string[]>();
        foreach (var (key, messages) in errors)
        {
            // Only a single level of indexing matches. Nested paths such as "A[0].B[1].C" stay in
            // the remainder.
            var match = IndexedField.Match(key);
            // The array name is compared case-sensitively, so it must match the server's property
            // casing exactly.
            if (match.Success && match.Groups[1].Value == arrayProperty)
            {
                // The digits already matched \d+, but a run too long for an int still makes
                // int.Parse throw.
                var index = int.Parse(match.Groups[2].Value);
                var field = match.Groups[3].Value;
                var label = fieldLabel?.Invoke(field) ?? Humanize(field);
                // Several fields failing on one row collect into a single list under that row's
                // index.
                if (!rows.TryGetValue(index, out var list)) rows[index] = list = [];
                list.AddRange(messages.Select(m => FormatMessage(field, m, label)));
            }
            else
            {
                rest[key] = messages;
            }
        }
        return (rows, rest);
    }

    /// <summary>All field errors, joined into one readable line.</summary>
    public static string Summarize(Dictionary<string, string[]> errors, Func<string, string?>? fieldLabel = null)
    {
        var parts = errors.SelectMany(kv =>
        {
            // A label callback that returns null falls back to the humanised property name, so it
            // only needs to handle the fields it renames.
            var label = fieldLabel?.Invoke(kv.Key) ?? Humanize(kv.Key);
            return kv.Value.Select(m => FormatMessage(kv.Key, m, label));
        });
        // Messages are joined with single spaces; with no errors the result is empty, which
        // SummarizeAsync treats as no field errors.
        return string.Join(" ", parts);
    }

    /// <summary><see cref="Summarize"/>, or the response's own message when there are no field errors.</summary>
    public static async Task<string> SummarizeAsync(HttpResponseMessage response, Func<string, string?>? fieldLabel = null)
    {
        var summary = Summarize(await ParseAsync(response), fieldLabel);
        return summary.Length > 0 ? summary : await ApiProblem.ReadMessageAsync(response, "One or more validation errors occurred.");
    }

    /// <summary>
    /// Replace the model property name in a message with a page-specific label,
    /// covering "The Password field is required.", "The field Email…" and a bare
    /// property name, then capitalise the result.
    /// </summary>
    public static string FormatMessage(string fieldName, string rawMessage, string label)
    {
        // The longer phrasings are replaced first; if the bare name went first, "The Password
        // field" would become "The Password label field". The bare replacement still hits every
        // other occurrence, even inside longer words.
        var text = fieldName.Length == 0 ? rawMessage : rawMessage
            .Replace("The field " + fieldName, label, StringComparison.Ordinal)
            .Replace("The " + fieldName + " field", label, StringComparison.Ordinal)
            .Replace(fieldName, label, StringComparison.Ordinal);
        // Labels are often lower-case, e.g. "email address is required.", so the first letter is
        // raised after substitution.
        return text.Length == 0 ? text : char.ToUpperInvariant(text[0]) + text[1..];
    }

    /// <summary>Word boundaries inside a PascalCase name.</summary>
    private static readonly Regex PascalBoundary = new(@"(?<=[a-z0-9])(?=[A-Z])|(?<=[A-Z])(?=[A-Z][a-z])", RegexOptions.Compiled);

    /// <summary>A model property name split into words, all but the first lower-cased.</summary>
    public static string Humanize(string fieldName)
    {
        // Splits "EmailAddress" into "Email Address" and keeps acronyms together, so "ICAOCode"
        // becomes "ICAO Code" before the later words are lower-cased to "ICAO code".
        var words = PascalBoundary.Replace(fieldName, " ")
            .Split(' ', StringSplitOptions.RemoveEmptyEntries);
        return words.Length == 0 ? fieldName : words[0] + string.Concat(words.Skip(1).Select(w => " " + w.ToLowerInvariant()));
    }
}
