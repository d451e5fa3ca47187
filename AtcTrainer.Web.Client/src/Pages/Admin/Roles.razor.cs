/*
 * Renders the admin page that lists roles and lets a user filter, create, edit and delete them
 * along with their permission grants. The render tree is built by hand: page title and header, an
 * access gate, a filter toolbar, an optional form card, the role list, and a delete confirmation
 * dialog. FetchItemsAsync loads roles and the permission catalogue at the same time and shows the
 * roles as soon as they arrive. TryRestoreState and PersistState carry both lists across under two
 * keys. StartCreate and StartEdit fill the form fields that SaveAsync then reads, and SaveAsync
 * chooses create or edit by whether editingId is null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using AtcTrainer.Contracts.Admin;
using AtcTrainer.Web.Client.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace AtcTrainer.Web.Client.Pages.Admin;

/// <summary>
/// The attribute only asks for an authorized user; whether the role list is shown is decided
/// separately by HasAccess in BuildRenderTree.
/// </summary>
[Authorize]
[Route("/admin/roles")]
[Roles.InteractiveWebAssemblyRenderMode]
public class Roles
    : AdminListPageBase<RoleDto>
{
    protected override string Permission => "roles.manage";

    /// <summary>
    /// Rebuilt on every read, so each render that touches it filters again. It matches a
    /// case-insensitive substring of the name, so "rev" matches "content-reviewer". An empty or
    /// whitespace-only filter returns every role, and null items gives an empty list instead of
    /// throwing.
    /// </summary>
    private List<RoleDto> FilteredRoles =>
        !string.IsNullOrWhiteSpace(filterText)
            ? (items ?? new List<RoleDto>())
                .Where(r => r.Name.Contains(filterText, StringComparison.OrdinalIgnoreCase))
                .ToList()
            : (items ?? new List<RoleDto>());

    // ----- Form state -----

    private string formName = "";
    /// <summary>
    /// StartCreate and StartEdit each replace this with a new set. Because StartEdit copies the
    /// role's list, changes made here leave the listed RoleDto's Permissions untouched until a save
    /// succeeds.
    /// </summary>
    private HashSet<string> formPermissions = new();
    /// <summary>
    /// Null means the catalogue has not arrived yet, and the form shows a spinner in its place.
    /// Each entry uses the permission string as both value and label.
    /// </summary>
    private List<(string Value, string Label)>? permissionOptions;

    /// <summary>
    /// Null in create mode. SaveAsync also reads it to decide whether to rename the role and
    /// whether to send permissions.
    /// </summary>
    private RoleDto? editingRole; // the role being edited, if any — needed for the
                                  // built-in name-lock and the Administrator not-editable case.

    protected override string ItemsKey => "roles";

    /// <summary>
    /// Sequence numbers are fixed literals tied to source position, which lets the renderer diff
    /// one render against the next. Numbers 85 to 107 repeat for every role in the loop, and no
    /// keys are set, so rows are matched by their position.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddMarkupContent(2, "Roles — Admin")));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\n\n");

        builder.OpenComponent<PageHeader>(4);
        builder.AddComponentParameter(5, "HelpSlug", "admin-roles");
        builder.AddComponentParameter(6, "Title", "Roles");
        builder.AddComponentParameter(7, "Subtitle", "Administrator is a fixed superuser and always holds every permission. Other roles hold only what's explicitly granted here.");
        builder.AddComponentParameter(8, "Crumbs", NavSections.Admin.Crumbs("Roles", Array.Empty<Crumb>()));
        builder.CloseComponent();

        // The page header is rendered either way. The delete dialog further down sits outside this
        // branch.
        if (!HasAccess)
        {
            builder.OpenComponent<EmptyState>(9);
            builder.AddComponentParameter(10, "Title", "Administrator access required.");
            builder.AddComponentParameter(11, "Body", "You need the roles permission to manage roles.");
            builder.CloseComponent();
        }
        else
        {
            // A load error appears above the toolbar but does not stop the toolbar or the list
            // from rendering.
            if (LoadError != null)
            {
                builder.OpenElement(12, "div");
                builder.AddAttribute(13, "class", "alert alert-error");
                builder.AddAttribute(14, "role", "alert");
                builder.AddContent(15, LoadError);
                builder.CloseElement();
            }

            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "toolbar");
            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "toolbar-filters");
            builder.OpenElement(20, "input");
            builder.AddAttribute(21, "class", "filter-input");
            builder.AddAttribute(22, "placeholder", "Filter by name…");
            builder.AddAttribute(23, "aria-label", "Filter roles by name");
            builder.AddAttribute(24, "value", BindConverter.FormatValue(filterText));
            // Bound on oninput rather than onchange, so filterText updates on every keystroke and
            // the list narrows as the user types.
            builder.AddAttribute(25, "oninput", EventCallback.Factory.CreateBinder(this, (string value) => filterText = value, filterText));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(26, "\n        ");
            builder.OpenElement(27, "button");
            builder.AddAttribute(28, "class", "btn btn-primary");
            // Starting a new role clears any edit in progress, because StartCreate resets every
            // form field.
            builder.AddAttribute(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, StartCreate));
            builder.AddContent(30, "New role");
            builder.CloseElement();
            builder.CloseElement();

            if (showForm)
            {
                builder.OpenComponent<AdminFormCard>(31);
                // The title depends only on editingId, which StartCreate sets to null and
                // StartEdit sets to the role's Id.
                builder.AddComponentParameter(32, "Title", editingId == null ? "New role" : "Edit role");
                builder.AddComponentParameter(33, "Error", formError);
                builder.AddComponentParameter(34, "Saving", saving);
                builder.AddComponentParameter(35, "OnSave", EventCallback.Factory.Create(this, SaveAsync));
                builder.AddComponentParameter(36, "OnCancel", EventCallback.Factory.Create(this, CloseForm));
                builder.AddAttribute(37, "ChildContent", (RenderFragment)(card =>
                {
                    // Built-in roles get a disabled input with no binder attached, so formName
                    // keeps the role's current name. SaveAsync also skips the rename call for
                    // built-in roles.
                    if (editingRole is { IsBuiltIn: true })
                    {
                        card.OpenComponent<FormField>(38);
                        card.AddComponentParameter(39, "Label", "Name");
                        card.AddComponentParameter(40, "Hint", "Built-in role: its name is referenced directly elsewhere in the app (organization-admin checks, login and permission logic) and can't be changed here without breaking those. Its permission grants below are still fully editable.");
                        card.AddAttribute(41, "ChildContent", (RenderFragment<FormFieldContext>)(context => field =>
                        {
                            field.OpenElement(42, "input");
                            field.AddAttribute(43, "class", "input is-code");
                            field.AddAttribute(44, "value", formName);
                            field.AddAttribute(45, "disabled");
                            field.AddMultipleAttributes(46, context.Attributes);
                            field.CloseElement();
                        }));
                        card.CloseComponent();
                    }
                    else
                    {
                        card.OpenComponent<FormField>(47);
                        card.AddComponentParameter(48, "Label", "Name");
                        card.AddComponentParameter(49, "Required", true);
                        card.AddComponentParameter(50, "Hint", "Letters, numbers, hyphens, and underscores only.");
                        card.AddAttribute(51, "ChildContent", (RenderFragment<FormFieldContext>)(context => field =>
                        {
                            field.OpenElement(52, "input");
                            field.AddAttribute(53, "class", "input is-code");
                            field.AddAttribute(54, "placeholder", "e.g. content-reviewer");
                            field.AddMultipleAttributes(55, context.Attributes);
                            field.AddAttribute(56, "value", BindConverter.FormatValue(formName));
                            // Uses onchange, so formName is only written once the input commits,
                            // not on each keystroke.
                            field.AddAttribute(57, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => formName = value, formName));
                            field.SetUpdatesAttributeName("value");
                            field.CloseElement();
                        }));
                        card.CloseComponent();
                    }

                    // This is an exact, case-sensitive name match. No MultiSelect is rendered in
                    // this branch, so formPermissions cannot be edited here, and SaveAsync does
                    // not send permissions for this role.
                    if (editingRole?.Name == "Administrator")
                    {
                        card.OpenComponent<FormField>(58);
                        card.AddComponentParameter(59, "Label", "Permissions");
                        card.AddComponentParameter(60, "Hint", "Administrator implicitly holds every permission; there is nothing to grant individually.");
                        card.AddAttribute(61, "ChildContent", (RenderFragment<FormFieldContext>)(context => field =>
                            field.AddMarkupContent(62, "<span class=\"field-hint\">All permissions (implicit)</span>")));
                        card.CloseComponent();
                    }
                    else if (permissionOptions == null)
                    {
                        // Shown while permissionOptions is null. After FetchItemsAsync finishes it
                        // is at least an empty list, even when the permissions call returned null.
                        card.OpenComponent<LoadingSpinner>(63);
                        card.AddComponentParameter(64, "Label", "Loading permissions…");
                        card.CloseComponent();
                    }
                    else
                    {
                        card.OpenComponent<FormField>(65);
                        card.AddComponentParameter(66, "Label", "Permissions");
                        card.AddAttribute(67, "ChildContent", (RenderFragment<FormFieldContext>)(context => field =>
                        {
                            field.OpenComponent<MultiSelect>(68);
                            field.AddComponentParameter(69, "Options", permissionOptions);
                            field.AddComponentParameter(70, "Selected", formPermissions);
                            field.AddComponentParameter(71, "Placeholder", "Select permissions…");
                            field.CloseComponent();
                        }));
                        card.CloseComponent();
                    }
                }));
                builder.CloseComponent();
            }

            // The order of these checks matters. Null means roles are still loading, an empty list
            // means no roles exist at all, and only after both does an empty FilteredRoles mean
            // the filter hid every role.
            if (items == null)
            {
                builder.OpenComponent<LoadingSpinner>(72);
                builder.AddComponentParameter(73, "Label", "Loading roles…");
                builder.CloseComponent();
            }
            else if (items.Count == 0)
            {
                builder.OpenComponent<EmptyState>(74);
                builder.AddComponentParameter(75, "Title", "No roles yet");
                builder.AddComponentParameter(76, "Body", "Roles bundle permissions you can grant to users.");
                builder.AddComponentParameter(77, "ActionText", "New role");
                builder.AddComponentParameter(78, "OnAction", EventCallback.Factory.Create(this, StartCreate));
                builder.AddComponentParameter(79, "HelpSlug", "admin-roles");
                builder.CloseComponent();
            }
            else if (FilteredRoles.Count == 0)
            {
                builder.OpenComponent<EmptyState>(80);
                // The raw filter text is quoted, whitespace included. A whitespace-only filter
                // cannot reach this branch because it shows every role.
                builder.AddComponentParameter(81, "Title", "No roles match \"" + filterText + "\"");
                builder.AddComponentParameter(82, "Body", "Clear the filter or try another name.");
                builder.CloseComponent();
            }
            else
            {
                builder.OpenElement(83, "div");
                builder.AddAttribute(84, "class", "row-list");
                foreach (RoleDto r in FilteredRoles)
                {
                    builder.OpenElement(85, "div");
                    builder.AddAttribute(86, "class", "list-row list-row-no-id");
                    builder.OpenElement(87, "div");
                    builder.OpenElement(88, "div");
                    builder.AddAttribute(89, "class", "list-row-title");
                    builder.AddContent(90, r.Name);
                    builder.CloseElement();
                    builder.AddMarkupContent(91, "\n                        ");
                    builder.OpenElement(92, "div");
                    builder.AddAttribute(93, "class", "list-row-sub");
                    // Example counts: 1 gives "1 permission", 3 gives "3 permissions", and 0 gives
                    // "0 permissions". Administrator is labelled as implicit whatever its list
                    // holds.
                    builder.AddContent(94, r.Name == "Administrator"
                        ? "All permissions (implicit)"
                        : r.Permissions.Count == 1 ? "1 permission" : $"{r.Permissions.Count} permissions");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(95, "\n                    ");
                    builder.OpenElement(96, "div");
                    builder.AddAttribute(97, "class", "list-row-meta");
                    if (r.IsBuiltIn)
                    {
                        builder.OpenComponent<StatusChip>(98);
                        builder.AddComponentParameter(99, "Kind", "neutral");
                        builder.AddAttribute(100, "ChildContent", (RenderFragment)(chip => chip.AddContent(101, "Built-in")));
                        builder.CloseComponent();
                    }
                    builder.CloseElement();
                    builder.AddMarkupContent(102, "\n                    ");
                    builder.OpenComponent<ListRowActions>(103);
                    // Editing is turned off only for the role named Administrator, and deleting is
                    // turned off for every built-in role.
                    builder.AddComponentParameter(104, "CanEdit", r.Name != "Administrator");
                    builder.AddComponentParameter(105, "CanDelete", (bool?)!r.IsBuiltIn);
                    // Each foreach iteration has its own r, so every row's callbacks act on that
                    // row's role and not the last one in the list.
                    builder.AddComponentParameter(106, "OnEdit", EventCallback.Factory.Create(this, () => StartEdit(r)));
                    builder.AddComponentParameter(107, "OnDelete", EventCallback.Factory.Create(this, () => RequestDelete(r)));
                    builder.CloseComponent();
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
        }

        // PendingDelete is set through RequestDelete from a row's delete action. The dialog asks
        // the user to type the role's exact name before ConfirmDeleteAsync runs.
        if (PendingDelete is { } pending)
        {
            builder.OpenComponent<DeleteConfirmDialog>(108);
            builder.AddComponentParameter(109, "ObjectName", "role " + pending.Name);
            builder.AddComponentParameter(110, "RequireText", pending.Name);
            builder.AddComponentParameter(111, "Message", "Any user holding it will lose the permissions it granted. This cannot be undone.");
            builder.AddComponentParameter(112, "OnConfirm", EventCallback.Factory.Create(this, ConfirmDeleteAsync));
            builder.AddComponentParameter(113, "OnCancel", EventCallback.Factory.Create(this, CancelDelete));
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// Both requests start before either await, so they run at the same time. Roles are assigned
    /// and rendered straight away, so the list can appear while the permission catalogue is still
    /// pending.
    /// </summary>
    protected override async Task<List<RoleDto>> FetchItemsAsync()
    {
        Task<List<RoleDto>> rolesTask = AdminClient.GetRolesAsync();
        Task<List<string>> permissionsTask = AdminClient.GetAllPermissionsAsync();

        List<RoleDto> roles = await rolesTask;
        items = roles;
        StateHasChanged();

        // The await applies before the ??, so a null result becomes an empty list. That ends the
        // form's loading spinner instead of leaving it running.
        List<string> permissions = await permissionsTask ?? new List<string>();
        permissionOptions = permissions
            .Select(p => (Value: p, Label: p))
            .ToList();
        return roles;
    }

    /// <summary>
    /// Restores state only when both keys are present. If either one is missing it returns false,
    /// and nothing is assigned.
    /// </summary>
    protected override bool TryRestoreState()
    {
        if (!TryTake<List<RoleDto>>(ItemsKey, out List<RoleDto>? restoredRoles)
            || !TryTake<List<string>>("permissionOptions", out List<string>? restoredOptions))
        {
            return false;
        }

        items = restoredRoles;
        // The saved plain names are rebuilt into value/label pairs. A null saved entry leaves
        // permissionOptions null, so the form shows its spinner again.
        permissionOptions = restoredOptions?
            .Select(p => (Value: p, Label: p))
            .ToList();
        return true;
    }

    protected override void PersistState()
    {
        base.PersistState();
        // Only the values are stored, since each label equals its value. The key must match the
        // one TryRestoreState reads.
        Persist("permissionOptions", permissionOptions?.Select(p => p.Value).ToList());
    }

    /// <summary>
    /// Only the role's Id is sent; the name is used just for the confirmation text and the success
    /// message.
    /// </summary>
    protected override Task<HttpResponseMessage> DeleteItemAsync(RoleDto item) =>
        AdminClient.DeleteRoleAsync(item.Id);

    protected override string DeletedMessage(RoleDto item) => $"Deleted role {item.Name}.";

    private void StartCreate()
    {
        editingId = null;
        editingRole = null;
        formName = "";
        // A fresh set keeps a new role from inheriting grants left over from an earlier edit.
        formPermissions = new HashSet<string>();
        formError = null;
        showForm = true;
    }

    private void StartEdit(RoleDto r)
    {
        editingId = r.Id;
        editingRole = r;
        formName = r.Name;
        formPermissions = new HashSet<string>(r.Permissions);
        formError = null;
        showForm = true;
    }

    /// <summary>
    /// Create sends the name and permissions in one request. Edit may send up to two requests, in
    /// order: a rename, then the permission set. A rename that fails is returned at once, so its
    /// error is reported and the permissions are not sent. For example, changing a non-built-in
    /// "reviewer" to "content-reviewer" sends a rename and then the permission set.
    /// </summary>
    private async Task SaveAsync()
    {
        formError = null;
        if (editingId == null)
        {
            await SubmitFormAsync(
                () => AdminClient.CreateRoleAsync(new CreateRoleRequest(formName, formPermissions.ToList())),
                $"Role {formName} created.");
        }
        else
        {
            // Copying the value here means the request lambda uses the Id that was being edited
            // when the save began, even if editingId changes during the awaits.
            Guid id = editingId.Value;
            await SubmitFormAsync(async () =>
            {
                // Rename only if the role is not built-in and its name changed,
                // then update permissions unless the role is Administrator.
                if (editingRole is { IsBuiltIn: false } && formName != editingRole.Name)
                {
                    HttpResponseMessage nameResponse = await AdminClient.RenameRoleAsync(
                        id, new RenameRoleRequest(formName));
                    if (!nameResponse.IsSuccessStatusCode)
                    {
                        return nameResponse;
                    }
                }

                if (editingRole?.Name != "Administrator")
                {
                    return await AdminClient.SetRolePermissionsAsync(
                        id, new SetRolePermissionsRequest(formPermissions.ToList()));
                }

                // Administrator has no permission call to make, so a NoContent response is built
                // locally and SubmitFormAsync treats the save as successful.
                return new HttpResponseMessage(System.Net.HttpStatusCode.NoContent);
            }, $"Role {formName} saved.");
        }
    }

    /// <summary>
    /// Applied to Roles at the top of the class, this makes the page run in interactive WebAssembly
    /// render mode.
    /// </summary>
    private sealed class InteractiveWebAssemblyRenderModeAttribute : RenderModeAttribute
    {
        public override IComponentRenderMode Mode => RenderMode.InteractiveWebAssembly;
    }
}
