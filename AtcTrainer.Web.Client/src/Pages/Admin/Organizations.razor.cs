/*
 * Admin page that lists organizations, filters them by name in the browser, and creates, renames
 * or deletes them through AdminClient. The base list page drives fetching, deleting and form
 * submission through the overrides here, while StartCreate and StartEdit set the shared form state
 * that SaveAsync reads.
 */
using AtcTrainer.Contracts.Organizations;
using AtcTrainer.Web.Client.Services.Api;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using AtcTrainer.Web.Client.Shared;

namespace AtcTrainer.Web.Client.Pages.Admin;

[Authorize]
[Route("/admin/organizations")]
public partial class Organizations : AdminListPageBase<OrganizationDto>
{
    protected override string Permission => "organizations.manage";

    /// <summary>
    /// Text bound to the form's name field; it is cleared on create and copied from the row on
    /// edit.
    /// </summary>
    private string formName = "";

    /// <summary>Client-side name filter; the list is already fetched whole.</summary>
    private List<OrganizationDto> FilteredOrganizations =>
        string.IsNullOrWhiteSpace(filterText)
            ? (items ?? [])
            : (items ?? []).Where(o => o.Name.Contains(filterText, StringComparison.OrdinalIgnoreCase)).ToList();

    protected override string ItemsKey => "organizations";

    protected override Task<List<OrganizationDto>> FetchItemsAsync() => AdminClient.GetOrganizationsAsync();

    protected override Task<HttpResponseMessage> DeleteItemAsync(OrganizationDto item) =>
        AdminClient.DeleteOrganizationAsync(item.Id);

    protected override string DeletedMessage(OrganizationDto item) => $"Deleted organization {item.Name}.";

    private void StartCreate()
    {
        // A null editingId marks the form as creating, which SaveAsync uses to pick the create
        // call over the update call.
        editingId = null;
        formName = "";
        formError = null;
        showForm = true;
    }

    private void StartEdit(OrganizationDto o)
    {
        editingId = o.Id;
        formName = o.Name;
        formError = null;
        showForm = true;
    }

    private Task SaveAsync()
    {
        var request = new UpsertOrganizationRequest(formName);
        // The success message is chosen now, but the lambda reads editingId only when
        // SubmitFormAsync invokes it.
        return SubmitFormAsync(
            () => editingId is { } id
                ? AdminClient.UpdateOrganizationAsync(id, request)
                : AdminClient.CreateOrganizationAsync(request),
            editingId is null ? "Organization created." : "Organization saved.");
    }
}
