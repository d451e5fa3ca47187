/*
 * Lists ground layouts for the world editor, imports airport data text into a new layout or into
 * the open one, and saves edits made in a shared GroundEditSession. The layout and airport lists
 * are loaded together from the world API or restored from persisted state, and are reloaded after
 * each successful import, re-import or save. editingId and editingVersion decide whether a save
 * creates or updates, and reimportTargetId decides whether the import card creates a layout or
 * re-imports into one. Session changes re-render the page, and the handler is removed before the
 * session is disposed.
 */
using System.Net;
using System.Net.Http.Json;
using AtcTrainer.Contracts.Airports;
using AtcTrainer.Contracts.Ground;
using AtcTrainer.Web.Client.Shared;
using AtcTrainer.Web.Client.Shared.Editor;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace AtcTrainer.Web.Client.Pages.WorldEditor;

/// <summary>
/// World editor hub — ground layouts. Import flow: pick library airport + paste apt.dat.
/// </summary>
[Authorize]
public partial class GroundLayouts : WorldEditorPageBase<GroundLayoutSummaryDto>, IAsyncDisposable
{
    // The parked-ramp drawing editor is the shared GroundEditSession. The
    // session owns the layout and its airport; this page owns the list and
    // the apt.dat import flow.
    private GroundEditSession session = null!;
    /// <summary>
    /// Null until loaded or restored; every reader treats null as an empty list.
    /// </summary>
    private List<GroundLayoutSummaryDto>? layouts;
    private List<AirportDto>? airports;

    // --- import flow ---
    private bool showImport;
    /// <summary>
    /// ImportAsync checks this first, so a non-null value sends the card's text to ReimportAsync
    /// and ignores its airport and curation choices.
    /// </summary>
    private Guid? reimportTargetId; // non-null → re-importing into an existing layout

    protected override string ApiPath => "api/ground-layouts";
    protected override string Noun => "ground layout";
    protected override Guid IdOf(GroundLayoutSummaryDto layout) => layout.Id;

    /// <summary>
    /// Airports an author can set or edit a ground layout for.
    /// </summary>
    private IReadOnlyList<AirportDto> EditableAirports =>
        (airports ?? []).Where(a => a.CanEdit || a.IsBuiltIn).ToList();

    /// <summary>
    /// Rebuilt on every access, keeping layouts whose name or airport ICAO matches the current
    /// search text.
    /// </summary>
    private List<GroundLayoutSummaryDto> FilteredLayouts =>
        (layouts ?? []).Where(g => TextMatches(g.Name, g.AirportIcao)).ToList();

    protected override void OnInitialized()
    {
        // Created once per component instance; the page's handlers and DisposeAsync all use this
        // one session.
        session = new GroundEditSession(JS);
        session.Changed += OnSessionChanged;
    }

    /// <summary>
    /// InvokeAsync runs the re-render on the component's dispatcher, whatever context raised
    /// Changed.
    /// </summary>
    private void OnSessionChanged() => InvokeAsync(StateHasChanged);

    protected override bool TryRestoreEntities()
    {
        // Both entries must be present; if either is absent the method returns false without
        // assigning either field.
        if (!TryTake("layouts", out List<GroundLayoutSummaryDto>? l) ||
            !TryTake("airports", out List<AirportDto>? a))
            return false;
        layouts = l;
        airports = a;
        return true;
    }

    protected override void PersistEntities()
    {
        // The keys must match the ones TryRestoreEntities takes.
        ApplicationState.PersistAsJson("layouts", layouts);
        ApplicationState.PersistAsJson("airports", airports);
    }

    protected override async Task LoadAsync()
    {
        try
        {
            // The two requests run in sequence; if either throws, neither field changes and only
            // loadError is set.
            List<GroundLayoutSummaryDto>? loadedLayouts = await FetchPrimaryListAsync();
            List<AirportDto>? loadedAirports = await WorldClient.GetAirportsAsync();
            layouts = loadedLayouts ?? [];
            airports = loadedAirports ?? [];
        }
        catch (Exception ex)
        {
            loadError = $"Couldn't load ground layouts: {ApiProblem.Describe(ex)}";
        }
    }

    protected override void StartCreate()
    {
        // A null editingId makes the next SaveAsync create rather than update; the import card is
        // closed so only one flow is open.
        editingId = null;
        editingVersion = null;
        hasConflict = false;
        saveError = null;
        showImport = false;
        session.BeginNew(airports ?? []);
    }

    private void OpenEditor(GroundLayoutDto g)
    {
        editingId = g.Id;
        // Sent back with the update so the server can reject it if the layout changed since it was
        // opened.
        editingVersion = g.Version;
        hasConflict = false;
        saveError = null;
        session.BeginEdit(g, airports ?? []);
    }

    private async Task StartEditAsync(GroundLayoutSummaryDto summary)
    {
        GroundLayoutDto? full;
        try
        {
            // A null result opens nothing and sets no error.
            full = await WorldClient.GetGroundLayoutAsync(summary.Id);
        }
        catch (Exception ex)
        {
            loadError = $"Couldn't open ground layout: {ApiProblem.Describe(ex)}";
            return;
        }

        if (full is not null)
            OpenEditor(full);
    }

    private async Task StartImport()
    {
        // Any open editor is closed first, and a null target makes the import create a new layout.
        await session.CloseAsync();
        reimportTargetId = null;
        showImport = true;
    }

    private void StartReimport()
    {
        // Takes the id of the layout open in the editor; with a new, unsaved layout it is null and
        // the import creates a new layout instead.
        reimportTargetId = editingId;
        showImport = true;
    }

    private void CancelImport()
    {
        showImport = false;
        reimportTargetId = null;
    }

    /// <summary>Create-and-import via <c>POST /api/ground-layouts/import</c>.</summary>
    private async Task<string?> ImportAsync(GroundImportCard.GroundImportInput input)
    {
        // Re-import replaces the layout's imported shapes (authored shapes kept).
        if (reimportTargetId is { } targetId)
            return await ReimportAsync(targetId, input.Text);

        // Name is left null in the request.
        HttpResponseMessage res = await WorldClient.ImportGroundLayoutAsync(
            new ImportGroundLayoutRequest(input.AirportId, input.Text, Name: null, MakeCurated: input.MakeCurated));

        // Forbidden is reported as the tier quota.
        if (res.StatusCode == HttpStatusCode.Forbidden)
            return "You've reached your ground layout quota for your current tier.";

        // 404 gets a fixed message; 400 and 409 show the server's own message.
        if (res.StatusCode is HttpStatusCode.BadRequest or HttpStatusCode.NotFound or HttpStatusCode.Conflict)
            return res.StatusCode == HttpStatusCode.NotFound
                ? "That airport isn't available."
                : await ApiProblem.ReadMessageAsync(res);
        if (!res.IsSuccessStatusCode)
            return $"Import failed ({res.StatusCode}).";

        // Returning null tells the import card the import worked; any string returned is its error
        // text.
        GroundLayoutDto? created = await res.Content.ReadFromJsonAsync<GroundLayoutDto>();
        showImport = false;
        await LoadAsync();

        // Open the imported ground layout for editing.
        if (created is not null)
            OpenEditor(created);

        StateHasChanged();
        return null;
    }

    /// <summary>
    /// Re-imports apt.dat text into an existing layout via
    /// <c>POST /api/ground-layouts/{id}/reimport</c> (curators only) and
    /// reopens the layout in the editor for review.
    /// </summary>
    private async Task<string?> ReimportAsync(Guid layoutId, string text)
    {
        HttpResponseMessage res = await WorldClient.ReimportGroundLayoutAsync(
            layoutId, new ReimportGroundLayoutRequest(text));

        // Here Forbidden means the caller may not re-import this layout, not a quota.
        if (res.StatusCode == HttpStatusCode.Forbidden)
            return "You can't re-import this layout (curators only, and not an adopted copy).";

        if (res.StatusCode is HttpStatusCode.BadRequest or HttpStatusCode.NotFound or HttpStatusCode.Conflict)
            return res.StatusCode == HttpStatusCode.NotFound
                ? "That layout isn't available."
                : await ApiProblem.ReadMessageAsync(res);
        if (!res.IsSuccessStatusCode)
            return $"Re-import failed ({res.StatusCode}).";

        // After success the card is closed and the target cleared, so a later import creates a new
        // layout.
        ReimportGroundLayoutResult? result = await res.Content.ReadFromJsonAsync<ReimportGroundLayoutResult>();
        showImport = false;
        reimportTargetId = null;
        await LoadAsync();

        if (result is not null)
        {
            OpenEditor(result.Layout);
            // Set after OpenEditor; for example 12 replaced and 3 kept reads "Re-imported: 12
            // imported shapes replaced, 3 hold-short / exit / authored shapes kept."
            session.Notice = $"Re-imported: {result.ReplacedCount} imported shapes replaced, " +
                             $"{result.KeptCount} hold-short / exit / authored shapes kept.";
        }
        StateHasChanged();
        return null;
    }

    private async Task SaveAsync()
    {
        saveError = null;

        // The name is trimmed, and the session's shapes are copied into a new list for the
        // request.
        UpsertGroundLayoutRequest request = new(
            session.AirportId,
            session.Name.Trim(),
            session.Shapes.ToList(),
            session.MakeBuiltIn,
            session.MakeCurated);
        HttpResponseMessage response = editingId is null
            ? await WorldClient.CreateGroundLayoutAsync(request)
            : await WorldClient.UpdateGroundLayoutAsync(editingId.Value, request, default, editingVersion);

        // Checked before the status branches, so a conflict it recognizes sets hasConflict, while
        // other 409 replies only show a message.
        if (await ApiProblem.IsConcurrencyConflictAsync(response))
        {
            saveError = await ApiProblem.ReadMessageAsync(response);
            hasConflict = true;
            return;
        }

        if (response.StatusCode == HttpStatusCode.Forbidden)
        {
            saveError = "You've reached your ground layout quota for your current tier.";
            return;
        }

        if (response.StatusCode is HttpStatusCode.BadRequest or HttpStatusCode.Conflict)
        {
            saveError = await ApiProblem.ReadMessageAsync(response);
            return;
        }

        if (!response.IsSuccessStatusCode)
        {
            saveError = $"Save failed ({response.StatusCode}).";
            return;
        }

        // The editor closes only on success; every failure above keeps it open with saveError set.
        await CancelEditorAsync();
        Toasts.Success("Saved ground layout.");
        await LoadAsync();
    }

    public async ValueTask DisposeAsync()
    {
        // Unsubscribed before disposal so the session cannot call back into a disposed page.
        session.Changed -= OnSessionChanged;
        await session.DisposeAsync();
        Dispose();
    }

    private async Task ReloadLatestGroundLayoutAsync()
    {
        // Discards the local edits after a conflict and reloads, so the user can reopen the
        // current version.
        hasConflict = false;
        saveError = null;
        await CancelEditorAsync();
        await LoadAsync();
    }

    private async Task CancelEditorAsync() => await session.CloseAsync();

}
