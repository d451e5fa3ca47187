using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Components;
using AtcTrainer.Contracts;
using AtcTrainer.Contracts.Library;
using AtcTrainer.Web.Client.Services.Api;

namespace AtcTrainer.Web.Client.Shared.Editor;

/// <summary>
/// One list-based editor's two entity kinds — the curated library and the signed-in user's published items —
/// held side by side. Every list editor is laid out identically: <see cref="IListEditorPage{T}"/> is the shell
/// that builds its tabs, grid, and detail pane, and its filtered page load is <see cref="LoadPageAsync"/> here, so a
/// list editor's state is held once rather than as a pair of every field. The two kinds are never one grid: the
/// tabs switch between the backing lists.
/// </summary>
/// <typeparam name="T">The list's item DTO — <see cref="AreaDto"/>, <see cref="AirspaceClassDto"/>,
/// <see cref="RegionDto"/>, and so on.</typeparam>
/// <param name="publishedBy">Reads an item's <c>PublishedBy</c> from its list <c>item</c> projection, for the grid's
/// Owner column.</param>
public sealed class KindLists<T>(string segment, Func<T, string?> publishedBy) : IKindLists
{
    private string? _segment = segment;
    private Func<T, string?> _publishedBy = publishedBy;

    /// <summary>The curated library kind.</summary>
    public List<T>? Curated;

    /// <summary>The signed-in user's published kind.</summary>
    public List<T>? Published;

    /// <summary>Rows the server reports for the curated kind's active filters — null until a filtered page loads.</summary>
    public int? CuratedTotal;

    /// <summary>Rows the server reports for the published kind's active filters — null until a filtered page loads.</summary>
    public int? PublishedTotal;

    /// <summary>The curated kind's explorer facet counts.</summary>
    public LibraryFacetsDto? CuratedFacets;

    /// <summary>The published kind's explorer facet counts.</summary>
    public LibraryFacetsDto? PublishedFacets;

    /// <summary>The list held for that kind — null until its first load.</summary>
    public List<T>? Get(bool curated) => curated ? Curated : Published;

    /// <summary>What a kind's view reads: its facet counts once the server has reported a filtered total,
    /// otherwise the list held for it.</summary>
    object? IKindLists.For(bool curated)
    {
        // Once the server has reported a filtered total, the view reads the facet counts rather
        // than the held rows, because the rows may be only one page of the narrowed set.
        if (ServerTotal(curated).HasValue)
        {
            return curated ? CuratedFacets : PublishedFacets;
        }

        return Get(curated);
    }

    /// <summary>The filtered row count the server reported for that kind — null until a filtered page loads.</summary>
    public int? ServerTotal(bool curated) => curated ? CuratedTotal : PublishedTotal;

    /// <summary>Whether a list is held for that kind.</summary>
    public bool IsLoaded(bool curated) => Get(curated) is not null;

    /// <summary>Whether facet counts are held for that kind.</summary>
    public bool HasFacets(bool curated) => (curated ? CuratedFacets : PublishedFacets) is not null;

    /// <summary>
    /// The values of one facet for that kind, each offered under its own value — empty until the kind's facets have
    /// loaded or when the facet is unknown.
    /// </summary>
    public List<(string Value, string Label)> FacetOptions(bool curated, string facet) =>
        (curated ? CuratedFacets : PublishedFacets)?.Facets.GetValueOrDefault(facet)
            ?.Select(v => (v.Value, v.Value)).ToList()
        ?? [];

    /// <summary>The <c>PublishedBy</c> of every row held for that kind.</summary>
    public IEnumerable<string?> PublishedBy(bool curated) => (Get(curated) ?? []).Select(_publishedBy);

    private void Set(bool curated, List<T>? list)
    {
        if (curated)
        {
            Curated = list;
        }
        else
        {
            Published = list;
        }
    }

    /// <summary>Clears one kind so the next view re-fetches it: the list, its filtered row count, and its facets.
    /// Used after switching regions when only the station-owned lists must reload — regions, radar maps.</summary>
    public void Clear(bool curated)
    {
        Set(curated, null);

        if (curated)
        {
            CuratedTotal = null;
            CuratedFacets = null;
        }
        else
        {
            PublishedTotal = null;
            PublishedFacets = null;
        }
    }

    /// <summary>
    /// Fetches one page of a kind. The response is a <see cref="LibraryPage{T}"/> once the explorer's facet chips are
    /// active — a keyset page or the whole narrowed set besides — or, for a list no explorer fronts, the list's
    /// historical flat array; the shapes are told apart by the body's JSON kind, so the caller deserializes only the
    /// type the server actually sent.
    /// </summary>
    public async Task LoadPageAsync(ILibraryApi api, bool curated, string? query, CancellationToken ct)
    {
        // The response is disposed on leaving the method, so the body is read in full into a
        // JsonElement before it is released.
        using var response = await api.GetPageAsync(_segment!, curated, query, ct);
        // A non-success status throws here, before anything is overwritten, so a failed fetch
        // leaves the previously held list, total and facets untouched.
        response.EnsureSuccessStatusCode();

        var body = await response.Content.ReadFromJsonAsync<JsonElement>(ct);
        // A flat array means the list has no explorer in front of it; its total is cleared so that
        // For falls back to the held list instead of showing stale facets.
        if (body.ValueKind == JsonValueKind.Array)
        {
            // A JSON null body deserializes to a null list, which leaves the kind looking unloaded
            // so the next view fetches it again.
            Set(curated, JsonSerializer.Deserialize<List<T>>(body, JsonSerializerOptions.Web));

            if (curated)
            {
                CuratedTotal = null;
            }
            else
            {
                PublishedTotal = null;
            }

            return;
        }

        // Any body that is not an array is taken to be a page object; a literal null body would
        // make page null and the member access below would throw.
        var page = JsonSerializer.Deserialize<LibraryPage<T>>(body, JsonSerializerOptions.Web)!;

        Set(curated, page.Items);

        if (curated)
        {
            // The total counts every row matching the filters, not just the ones in this page, so
            // it can be larger than Items.Count.
            CuratedTotal = page.Total;
        }
        else
        {
            PublishedTotal = page.Total;
        }
    }

    /// <summary>
    /// Fetches one kind's explorer facet counts and holds whatever the API returns for that kind.
    /// </summary>
    public async Task LoadFacetsAsync(ILibraryApi api, bool curated, CancellationToken ct)
    {
        // Whatever the API returns is stored as it is, including null, so HasFacets then reports
        // false for that kind.
        var facets = await api.GetFacetsAsync(_segment!, curated, ct);

        if (curated)
        {
            CuratedFacets = facets;
        }
        else
        {
            PublishedFacets = facets;
        }
    }

    /// <summary>
    /// Keeps the loaded data across a component's release-and-rebuild.
    /// </summary>
    public void Persist(PersistentComponentState state, string key)
    {
        // Each field is stored under the caller's key plus the field name, so two lists persisted
        // with different keys never collide; Restore must use the same key.
        state.PersistAsJson(key + nameof(Published), Published);
        state.PersistAsJson(key + nameof(Curated), Curated);
        state.PersistAsJson(key + nameof(PublishedTotal), PublishedTotal);
        state.PersistAsJson(key + nameof(CuratedTotal), CuratedTotal);
        state.PersistAsJson(key + nameof(PublishedFacets), PublishedFacets);
        state.PersistAsJson(key + nameof(CuratedFacets), CuratedFacets);
    }

    /// <summary>Reads the persisted data back; whatever was not persisted comes back as null.</summary>
    public void Restore(PersistentComponentState state, string key)
    {
        // Each value can only be taken once, so a second Restore with the same key gets nulls
        // back.
        Published = state.TryTakeFromJson<List<T>>(key + nameof(Published), out var published) ? published : null;
        Curated = state.TryTakeFromJson<List<T>>(key + nameof(Curated), out var curated) ? curated : null;
        PublishedTotal = state.TryTakeFromJson<int?>(key + nameof(PublishedTotal), out var publishedTotal) ? publishedTotal : null;
        CuratedTotal = state.TryTakeFromJson<int?>(key + nameof(CuratedTotal), out var curatedTotal) ? curatedTotal : null;
        PublishedFacets = state.TryTakeFromJson<LibraryFacetsDto>(key + nameof(PublishedFacets), out var publishedFacets) ? publishedFacets : null;
        CuratedFacets = state.TryTakeFromJson<LibraryFacetsDto>(key + nameof(CuratedFacets), out var curatedFacets) ? curatedFacets : null;
    }
}
