using Microsoft.AspNetCore.Components;

namespace AtcTrainer.Web.Client.Shared.Editor;

public partial class EditorList<TItem>
{
    /// <summary>Caller-supplied (possibly previewed) list. <c>null</c> while loading.</summary>
    [Parameter]
    public IReadOnlyList<TItem>? Items { get; set; }

    /// <summary>What the currently visible rows are, from the caller's view: search filter + active tab. EditorList pages this set.</summary>
    [Parameter]
    public IReadOnlyList<TItem> Filtered { get; set; } = Array.Empty<TItem>();

    /// <summary>Plural noun (lowercase) for headers / empty states / the truncated banner - e.g. "callsigns".</summary>
    [Parameter, EditorRequired]
    public string NounPlural { get; set; } = "";

    /// <summary>Noun for the "match your search" empty state. Defaults to <see cref="NounPlural"/>.</summary>
    [Parameter]
    public string? NoMatchNoun { get; set; }

    /// <summary>
    /// When set, and Items is loaded, a banner reports Items.Count of TotalCount, e.g. "Showing 200
    /// of 1432 callsigns".
    /// </summary>
    [Parameter]
    public bool IsTruncated { get; set; }

    /// <summary>
    /// Only read for the truncation banner.
    /// </summary>
    [Parameter]
    public int TotalCount { get; set; }

    /// <summary>
    /// Called once per item on the current page.
    /// </summary>
    [Parameter, EditorRequired]
    public RenderFragment<TItem> Row { get; set; } = null!;

    /// <summary>Current search text, surfaced in the "no match" empty state.</summary>
    [Parameter]
    public string FilterText { get; set; } = "";

    /// <summary>Help slug passed to the empty state shown when the underlying list has no items at all.</summary>
    [Parameter]
    public string? HelpSlug { get; set; }

    /// <summary>Empty state when the underlying list has no items at all; <c>null</c> disables.</summary>
    [Parameter]
    public string? EmptyMessage { get; set; }

    /// <summary>
    /// One-based: page 3 with PageSize 25 shows Filtered items 50 to 74.
    /// </summary>
    [Parameter]
    public int Page { get; set; } = 1;

    /// <summary>
    /// Raised by the pager; the caller owns Page and must feed the new value back.
    /// </summary>
    [Parameter]
    public EventCallback<int> PageChanged { get; set; }

    /// <summary>
    /// With Page, decides how many Filtered items Skip passes over before Take.
    /// </summary>
    [Parameter]
    public int PageSize { get; set; } = 25;

    [Parameter]
    public EventCallback<int> PageSizeChanged { get; set; }
}
