using Microsoft.AspNetCore.Components;
using AtcTrainer.Web.Client.Services.Api;

namespace AtcTrainer.Web.Client.Shared.Editor;

/// <summary>Per-kind row lists paged from the server, one per library (curated or the user's own),
/// plus the kind's facet values for the toolbar's filter dropdowns.</summary>
public interface IKindLists
{
    /// <summary>The already-loaded list for one library.</summary>
    object For(bool curated);

    /// <summary>The distinct <c>PublishedBy</c> values across the already-loaded list, for the
    /// registry toolbar's "Creator" filter dropdown.</summary>
    IEnumerable<string> PublishedBy(bool curated);

    /// <summary>Drops the already-loaded list so the next read refetches it.</summary>
    void Clear(bool curated);
    /// <summary>The total server-side match count behind this library's last loaded page — <c>null</c>
    /// until one lands.</summary>
    int? ServerTotal(bool curated);

    /// <summary>Whether a library's list has been loaded yet.</summary>
    bool IsLoaded(bool curated);

    /// <summary>Loads this library's list for one page, with <paramref name="query"/> forwarded as
    /// the server's filter expression.</summary>
    Task LoadPageAsync(ILibraryApi api, bool curated, string? query, CancellationToken ct);

    /// <summary>Loads this library's distinct filter values for the kind.</summary>
    Task LoadFacetsAsync(ILibraryApi api, bool curated, CancellationToken ct);

    /// <summary>Whether this library's facets have been loaded yet.</summary>
    bool HasFacets(bool curated);

    /// <summary>This kind's loaded distinct values for one facet label.</summary>
    List<(string Value, string Label)> FacetOptions(bool curated, string facet);


    /// <summary>Saves the lists to <paramref name="state"/> under <paramref name="key"/>.</summary>
    void Persist(PersistentComponentState state, string key);

    /// <summary>Restores the lists from <paramref name="state"/> under <paramref name="key"/>
    /// if present.</summary>
    void Restore(PersistentComponentState state, string key);
}
