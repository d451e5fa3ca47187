/*
 * Admin page that lists notices, filters them, and creates or edits them through a form. The base
 * class loads items through FetchItemsAsync, and OnItemsLoaded then rebuilds the filter groups.
 * FilteredNotices narrows the loaded list by title text and by those groups. StartCreate or
 * StartEdit fills the shared form fields and editingId, and SaveAsync reads them back to send
 * either a create or an update.
 */
using AtcTrainer.Contracts.Enums;
using AtcTrainer.Contracts.Notices;
using AtcTrainer.Web.Client.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Web;

namespace AtcTrainer.Web.Client.Pages.Admin;

public partial class Notices : AdminListPageBase<NoticeDto>
{
    [Inject] private TimeProvider Time { get; set; } = default!;

    private string formTitle = "";
    private NoticeType formType;
    private string formBody = "";
    private bool formIsPublished = true;
    private List<FilterPopout.Group> filterGroups = [];

    protected override string Permission => "notices.manage";

    protected override void OnItemsLoaded()
    {
        // The old groups are kept so PreserveSelections can copy the user's choices into the new
        // groups after a reload.
        var previous = filterGroups;
        filterGroups = new();
        // Type must stay first and Published second, because FilteredNotices reads the groups by
        // index.
        filterGroups.Add(new FilterPopout.Group
        {
            Label = "Type",
            Options = Enum.GetValues<NoticeType>()
                .Select(t => (t.ToString(), t.ToString()))
                .ToList()
        });
        filterGroups.Add(new FilterPopout.Group
        {
            Label = "Published",
            Options = [("Yes", "Yes"), ("No", "No")]
        });

        FilterPopout.PreserveSelections(filterGroups, previous);
    }

    /// <summary>
    /// A group with nothing selected filters nothing. With Type set to Information and Published
    /// set to No, only unpublished Information notices remain. The Count check covers the time
    /// before OnItemsLoaded has built any groups.
    /// </summary>
    private List<NoticeDto> FilteredNotices =>
        (items ?? [])
        .Where(n => string.IsNullOrWhiteSpace(filterText) ||
            n.Title.Contains(filterText, StringComparison.OrdinalIgnoreCase))
        .Where(n => filterGroups.Count == 0 ||
            filterGroups[0].Selected.Count == 0 ||
            filterGroups[0].Selected.Contains(n.Type.ToString()))
        .Where(n => filterGroups.Count == 0 ||
            filterGroups[1].Selected.Count == 0 ||
            filterGroups[1].Selected.Contains(n.IsPublished ? "Yes" : "No"))
        .ToList();

    protected override Task<List<NoticeDto>> FetchItemsAsync()
        => AdminClient.GetNoticesAsync();

    protected override Task<HttpResponseMessage> DeleteItemAsync(NoticeDto item)
        => AdminClient.DeleteNoticeAsync(item.Id);

    protected override string DeletedMessage(NoticeDto item)
        => $"Deleted notice {item.Title}.";

    /// <summary>
    /// Builds an unsaved notice from the form for preview, so it has an empty id, an empty author
    /// and the current UTC time from the injected clock.
    /// </summary>
    private NoticeDto PreviewNotice()
        => new(
            Guid.Empty,
            formTitle,
            formBody,
            formType,
            AuthorDisplayName: "",
            CreatedAt: Time.GetUtcNow(),
            IsPublished: formIsPublished);

    private void StartCreate()
    {
        editingId = null;
        formTitle = "";
        formBody = "";
        formType = NoticeType.Information;
        formIsPublished = true;
        formError = null;
        showForm = true;
    }

    private void StartEdit(NoticeDto n)
    {
        editingId = n.Id;
        formTitle = n.Title;
        formBody = n.Body;
        formType = n.Type;
        formIsPublished = n.IsPublished;
        formError = null;
        showForm = true;
    }

    private Task SaveAsync()
    {
        var request = new UpsertNoticeRequest(
            formTitle,
            formBody,
            formType,
            formIsPublished);
        // If StartEdit set editingId, this updates that notice. If StartCreate left it null, this
        // creates a new notice, and the success message changes to match.
        return SubmitFormAsync(
            () => editingId is { } id
                ? AdminClient.UpdateNoticeAsync(id, request)
                : AdminClient.CreateNoticeAsync(request),
            editingId is null ? "Notice created." : "Notice saved.");
    }
}
