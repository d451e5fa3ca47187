namespace AtcTrainer.Web.Client.Wiki;

/// <summary>One heading of a wiki page: its level (the <c>#</c> count), its anchor id and its text.</summary>
public record WikiHeading(int Level, string Id, string Text);

/// <summary>
/// One search-index entry: a whole page (<see cref="Heading"/> null) or one section of it.
/// </summary>
public record WikiSearchEntry(WikiNode Page, WikiHeading? Heading)
{
    /// <summary>The text searched and shown: the section's heading, else the page's title.</summary>
    public string Text => Heading?.Text ?? Page.Title;

    /// <summary>The page's address, deep-linked to the section when there is one.</summary>
    public string Href => "/wiki/" + Page.Slug + (Heading is null ? "" : "#" + Heading.Id);
}
