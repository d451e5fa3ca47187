namespace AtcTrainer.Web.Client.Shared;

// Form field context: a wrapper hands this to its child, and the child splats
// Attributes onto its rendered element.
public sealed record FormFieldContext(string Id, string? DescribedBy, bool Invalid, bool Required)
{
    // Each entry is omitted (not false) when inapplicable so the element keeps
    // its own defaults.
    public IReadOnlyDictionary<string, object> Attributes
    {
        get
        {
            // A new dictionary on every read, so callers may not rely on getting the same instance
            // back.
            var attrs = new Dictionary<string, object> { ["id"] = Id };
            if (DescribedBy is not null)
            {
                attrs["aria-describedby"] = DescribedBy;
            }
            if (Invalid)
            {
                attrs["aria-invalid"] = "true";
            }
            if (Required)
            {
                attrs["aria-required"] = "true";
            }
            return attrs;
        }
    }
}
