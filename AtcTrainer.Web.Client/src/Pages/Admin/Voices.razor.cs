/*
 * Admin page for the text-to-speech voice catalog: it lists voices, filters them by free text and
 * by two facet groups, adds a voice from a model URL and a config URL, retries downloads that
 * failed or left files missing, and asks for confirmation before deleting voices that are not
 * built in. Loading, deleting, form submission and the list state (items, filterText, showForm,
 * formError, saving, PendingDelete, LoadError) come from AdminListPageBase, and this class fills
 * in the hooks. The markup is built by hand in BuildRenderTree and its helpers, which all read the
 * same fields, so any change to a field is visible on the next render.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

using AtcTrainer.Contracts.Enums;
using AtcTrainer.Contracts.Voices;
using AtcTrainer.Web.Client.Shared;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace AtcTrainer.Web.Client.Pages.Admin;

/// <summary>
/// Voices, under Administration: the text-to-speech voice catalog, its Piper
/// URLs and its downloads.
/// </summary>
[Authorize]
[Route("/admin/voices")]
[Voices.InteractiveWebAssemblyRenderMode]
public class Voices : AdminListPageBase<VoiceDto>
{
    /// <summary>
    /// Values of the new-voice form. StartCreate clears them, the TextInput bindings write them,
    /// and SaveAsync copies them into the create request.
    /// </summary>
    private string formKey = "";
    private string formDisplayName = "";
    private string formModelUrl = "";
    private string formConfigUrl = "";

    /// <summary>
    /// Starts empty, which FilteredVoices treats as "no facet filtering". Once filled, index 0 must
    /// be the Status group and index 1 the Type group, because FilteredVoices looks the groups up
    /// by position.
    /// </summary>
    private List<FilterPopout.Group> filterGroups = [];

    /// <summary>
    /// The access-denied text calls this the voices permission.
    /// </summary>
    protected override string Permission => "voices.manage";

    /// <summary>
    /// Ready with files on disk gives "success". Ready with files missing gives "danger", the same
    /// as Failed. Every other status gives "neutral". For example, a Ready voice whose FilesPresent
    /// is false gets a red chip reading "Files not loaded".
    /// </summary>
    private static string StatusKind(VoiceDto v) => v.Status switch
    {
        VoiceDownloadStatus.Ready => v.FilesPresent ? "success" : "danger",
        VoiceDownloadStatus.Failed => "danger",
        _ => "neutral"
    };

    // "Ready" when the catalog row says so but the files are missing from disk.
    private static string StatusChipText(VoiceDto v) =>
        v.Status == VoiceDownloadStatus.Ready && !v.FilesPresent ? "Files not loaded" : v.Status.ToString();

    /// <summary>
    /// Rebuilds both facet groups on each call. The Status options are every VoiceDownloadStatus
    /// name, so they match the v.Status.ToString() values that FilteredVoices compares against.
    /// </summary>
    protected override void OnItemsLoaded()
    {
        List<FilterPopout.Group> groups =
        [
            new FilterPopout.Group
            {
                // The Status group has to stay first and the Type group second, since
                // FilteredVoices reads Selected from filterGroups[0] and filterGroups[1].
                Label = "Status",
                Options = System.Enum.GetValues<VoiceDownloadStatus>().Select(s => (s.ToString(), s.ToString())).ToList()
            },
            new FilterPopout.Group
            {
                Label = "Type",
                Options = [("Piper", "Piper"), ("espeak-ng", "espeak-ng")]
            }
        ];
        // Runs before the assignment on the next line, while the old groups are still held, so
        // their selections can be read from them.
        FilterPopout.PreserveSelections(groups, filterGroups);
        filterGroups = groups;
    }

    /// <summary>
    /// A null items list yields an empty result. A voice passes the text test when the filter is
    /// blank or when DisplayName or Key contains it, ignoring case. It passes each facet when
    /// nothing is ticked in that facet. The Type of a voice is "espeak-ng" when ModelUrl is null
    /// and "Piper" otherwise. For example, with filter "ryan" and only Failed ticked, just the
    /// failed voices whose name or key contains "ryan" remain. The list is rebuilt on every read.
    /// </summary>
    private List<VoiceDto> FilteredVoices => (items ?? [])
        .Where(v => string.IsNullOrWhiteSpace(filterText)
            || v.DisplayName.Contains(filterText, System.StringComparison.OrdinalIgnoreCase)
            || v.Key.Contains(filterText, System.StringComparison.OrdinalIgnoreCase))
        .Where(v => filterGroups.Count == 0 || filterGroups[0].Selected.Count == 0
            || filterGroups[0].Selected.Contains(v.Status.ToString()))
        .Where(v => filterGroups.Count == 0 || filterGroups[1].Selected.Count == 0
            || filterGroups[1].Selected.Contains(v.ModelUrl == null ? "espeak-ng" : "Piper"))
        .ToList();

    protected override string ItemsKey => "voices";

    /// <summary>
    /// These three overrides give the base class the fetch call, the delete call and the deleted
    /// message it shows.
    /// </summary>
    protected override Task<List<VoiceDto>> FetchItemsAsync() => AdminClient.GetVoicesAsync();

    protected override Task<HttpResponseMessage> DeleteItemAsync(VoiceDto item) => AdminClient.DeleteVoiceAsync(item.Id);

    protected override string DeletedMessage(VoiceDto item) => $"Deleted voice {item.DisplayName}.";

    /// <summary>
    /// Clears every value and the previous error before opening the form, so a cancelled or failed
    /// attempt does not reappear. Both the toolbar button and the empty-state action call this.
    /// </summary>
    private void StartCreate()
    {
        formKey = "";
        formDisplayName = "";
        formModelUrl = "";
        formConfigUrl = "";
        formError = null;
        showForm = true;
    }

    /// <summary>
    /// The four values go into CreateVoiceRequest exactly as typed, with no trimming or checking
    /// here. The success text uses formDisplayName as it is at the moment of the call.
    /// </summary>
    private Task SaveAsync() => SubmitFormAsync(
        () => AdminClient.CreateVoiceAsync(new CreateVoiceRequest(formKey, formDisplayName, formModelUrl, formConfigUrl)),
        $"Voice {formDisplayName} added; the download has started.");

    // Reloads the list after a retry so the chip shows the new status.
    private async Task RetryAsync(VoiceDto v)
    {
        // When RunActionAsync returns false, the list is not reloaded and the rows keep their old
        // status.
        if (await RunActionAsync(() => AdminClient.RetryVoiceAsync(v.Id), $"Retrying the download of {v.DisplayName}."))
        {
            await LoadAsync();
        }
    }

    /// <summary>
    /// Sequence numbers are fixed literals, split into ranges by region: header 0–11, alert 12–15,
    /// toolbar 16–34, form 35–83, list 90–133, dialog 134–138. A new frame must take an unused
    /// number inside its region's range so the renderer's diffing stays stable.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddMarkupContent(2, "Voices — Admin")));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\n");

        builder.OpenComponent<PageHeader>(4);
        builder.AddComponentParameter(5, "HelpSlug", "admin-voices");
        builder.AddComponentParameter(6, "Title", "Voices");
        builder.AddComponentParameter(7, "Subtitle", "The text-to-speech voice catalog. Tiers pick from these to decide what pilots and controllers sound like.");
        builder.AddComponentParameter(8, "Crumbs", NavSections.Admin.Crumbs("Voices", Array.Empty<Crumb>()));
        builder.CloseComponent();

        // Without access, only the header and this notice render. The delete dialog further down
        // sits outside this branch.
        if (!HasAccess)
        {
            builder.OpenComponent<EmptyState>(9);
            builder.AddComponentParameter(10, "Title", "Administrator access required.");
            builder.AddComponentParameter(11, "Body", "You need the voices permission to manage the voice catalog.");
            builder.CloseComponent();
        }
        else
        {
            // The error alert shows above the toolbar, while the list below still renders from
            // whatever is in items.
            if (LoadError != null)
            {
                builder.OpenElement(12, "div");
                builder.AddAttribute(13, "class", "alert alert-error");
                builder.AddAttribute(14, "role", "alert");
                builder.AddContent(15, LoadError);
                builder.CloseElement();
            }

            BuildToolbar(builder);

            if (showForm)
            {
                BuildForm(builder);
            }

            // A null items means nothing has loaded yet, an empty list means the catalog is empty,
            // and the third branch covers a non-empty catalog that the filters hide completely.
            if (items == null)
            {
                builder.OpenComponent<LoadingSpinner>(90);
                builder.AddComponentParameter(91, "Label", "Loading voices…");
                builder.CloseComponent();
            }
            else if (items.Count == 0)
            {
                builder.OpenComponent<EmptyState>(92);
                builder.AddComponentParameter(93, "Title", "No voices yet");
                builder.AddComponentParameter(94, "Body", "Add a Piper voice so tiers have something to speak with.");
                builder.AddComponentParameter(95, "ActionText", "New voice");
                builder.AddComponentParameter(96, "OnAction", EventCallback.Factory.Create(this, StartCreate));
                builder.AddComponentParameter(97, "HelpSlug", "admin-voices");
                builder.CloseComponent();
            }
            else if (FilteredVoices.Count == 0)
            {
                builder.OpenComponent<EmptyState>(98);
                builder.AddComponentParameter(99, "Title", $"No voices match \"{filterText}\"");
                builder.AddComponentParameter(100, "Body", "Clear the filter or loosen the facets.");
                builder.CloseComponent();
            }
            else
            {
                builder.OpenElement(101, "div");
                builder.AddAttribute(102, "class", "row-list");
                foreach (var v in FilteredVoices)
                {
                    BuildRow(builder, v);
                }
                builder.CloseElement();
            }
        }

        // PendingDelete is set through RequestDelete from a row's delete action. The dialog then
        // overlays the page until it is confirmed or cancelled.
        if (PendingDelete is { } pending)
        {
            builder.OpenComponent<DeleteConfirmDialog>(134);
            builder.AddComponentParameter(135, "ObjectName", $"voice {pending.DisplayName}");
            builder.AddComponentParameter(136, "Message", "The voice is removed from the catalog. This cannot be undone.");
            builder.AddComponentParameter(137, "OnConfirm", EventCallback.Factory.Create(this, ConfirmDeleteAsync));
            builder.AddComponentParameter(138, "OnCancel", EventCallback.Factory.Create(this, CancelDelete));
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// The text box binds on oninput, so every keystroke updates filterText and re-renders.
    /// FilterPopout changes only need StateHasChanged, because FilteredVoices reads the group
    /// selections directly.
    /// </summary>
    private void BuildToolbar(RenderTreeBuilder builder)
    {
        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "toolbar");

        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "toolbar-filters");
        builder.OpenElement(20, "input");
        builder.AddAttribute(21, "class", "filter-input");
        builder.AddAttribute(22, "placeholder", "Filter by name or key…");
        builder.AddAttribute(23, "aria-label", "Filter voices by name or key");
        builder.AddAttribute(24, "value", BindConverter.FormatValue(filterText));
        builder.AddAttribute(25, "oninput", EventCallback.Factory.CreateBinder(this, value => filterText = value, filterText));
        // Marks "value" as the attribute the binder keeps up to date, so a re-render does not
        // overwrite what the user is typing.
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.AddMarkupContent(26, "\n");
        builder.OpenComponent<FilterPopout>(27);
        builder.AddComponentParameter(28, "Groups", filterGroups);
        builder.AddComponentParameter(29, "OnChanged", EventCallback.Factory.Create(this, StateHasChanged));
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(30, "\n");

        builder.OpenElement(31, "button");
        builder.AddAttribute(32, "class", "btn btn-primary");
        builder.AddAttribute(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, StartCreate));
        builder.AddContent(34, "New voice");
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Saving and Error come from the base class's state. OnSave runs SaveAsync, and OnCancel runs
    /// the base class's CloseForm.
    /// </summary>
    private void BuildForm(RenderTreeBuilder builder)
    {
        builder.OpenComponent<AdminFormCard>(35);
        builder.AddComponentParameter(36, "Title", "New voice");
        builder.AddComponentParameter(37, "SaveLabel", "Save and download");
        builder.AddComponentParameter(38, "Error", formError);
        builder.AddComponentParameter(39, "Saving", saving);
        builder.AddComponentParameter(40, "OnSave", EventCallback.Factory.Create(this, SaveAsync));
        builder.AddComponentParameter(41, "OnCancel", EventCallback.Factory.Create(this, CloseForm));
        builder.AddAttribute(42, "ChildContent", (RenderFragment)(body =>
        {
            body.AddMarkupContent(43, "<p class=\"field-hint\">Needs a Piper voice's model (.onnx) and matching config (.onnx.json) URLs, for example from <a href=\"https://huggingface.co/rhasspy/piper-voices\" target=\"_blank\" rel=\"noopener noreferrer\">rhasspy/piper-voices</a> on Hugging Face. Both must be https://.</p>\n");

            body.OpenComponent<FormField>(44);
            body.AddComponentParameter(45, "Label", "Key");
            body.AddComponentParameter(46, "Required", true);
            body.AddComponentParameter(47, "Hint", "Lowercase letters, digits, underscore and hyphen only. It becomes the on-disk file name.");
            // The numbers jump from 48 to 55 because TextInput's markup is built inside its own
            // fragment, which numbers its frames from 0 without clashing with these.
            body.AddAttribute(48, "ChildContent", TextInput("input is-code", "e.g. en_US-ryan-high", () => formKey, value => formKey = value));
            body.CloseComponent();
            body.AddMarkupContent(55, "\n");

            body.OpenComponent<FormField>(56);
            body.AddComponentParameter(57, "Label", "Display name");
            body.AddComponentParameter(58, "Required", true);
            body.AddAttribute(59, "ChildContent", TextInput("input", "e.g. Ryan (US)", () => formDisplayName, value => formDisplayName = value));
            body.CloseComponent();
            body.AddMarkupContent(66, "\n");

            body.OpenComponent<FormField>(67);
            body.AddComponentParameter(68, "Label", "Model URL");
            body.AddComponentParameter(69, "Required", true);
            body.AddComponentParameter(70, "Hint", "The .onnx file.");
            body.AddAttribute(71, "ChildContent", TextInput("input is-code", "https://...", () => formModelUrl, value => formModelUrl = value));
            body.CloseComponent();
            body.AddMarkupContent(78, "\n");

            body.OpenComponent<FormField>(79);
            body.AddComponentParameter(80, "Label", "Config URL");
            body.AddComponentParameter(81, "Required", true);
            body.AddComponentParameter(82, "Hint", "The .onnx.json file.");
            body.AddAttribute(83, "ChildContent", TextInput("input is-code", "https://...", () => formConfigUrl, value => formConfigUrl = value));
            body.CloseComponent();
        }));
        builder.CloseComponent();
    }

    // A text input bound on change, carrying the field's own attributes.
    private RenderFragment<FormFieldContext> TextInput(string cssClass, string placeholder, Func<string> get, Action<string> set) =>
        context => input =>
        {
            input.OpenElement(0, "input");
            input.AddAttribute(1, "class", cssClass);
            input.AddAttribute(2, "placeholder", placeholder);
            // Attribute splatting follows Blazor's last-wins order. A class or placeholder in
            // context.Attributes replaces the ones set above, while value and onchange, added
            // afterwards, cannot be overridden by the context.
            input.AddMultipleAttributes(3, context.Attributes);
            input.AddAttribute(4, "value", BindConverter.FormatValue(get()));
            input.AddAttribute(5, "onchange", EventCallback.Factory.CreateBinder(this, set, get()));
            input.SetUpdatesAttributeName("value");
            input.CloseElement();
        };

    /// <summary>
    /// A row has title and subtitle text, a status chip plus a "Built-in" chip for built-in voices,
    /// and the actions. Editing is always off, and CanDelete is false for built-in voices.
    /// </summary>
    private void BuildRow(RenderTreeBuilder builder, VoiceDto v)
    {
        builder.OpenElement(103, "div");
        builder.AddAttribute(104, "class", "list-row list-row-no-id");

        builder.OpenElement(105, "div");
        builder.OpenElement(106, "div");
        builder.AddAttribute(107, "class", "list-row-title");
        builder.AddContent(108, v.DisplayName);
        builder.CloseElement();
        builder.AddMarkupContent(109, "\n");
        builder.OpenElement(110, "div");
        builder.AddAttribute(111, "class", "list-row-sub");
        // The parts are the key, the engine type (derived from ModelUrl the same way the Type
        // facet is) and the stored error. The error entry is null unless the status is Failed.
        builder.AddContent(112, ListRowText.Join(new[]
        {
            v.Key,
            v.ModelUrl == null ? "espeak-ng" : "Piper",
            v.Status == VoiceDownloadStatus.Failed ? v.Error : null
        }));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(113, "\n");

        builder.OpenElement(114, "div");
        builder.AddAttribute(115, "class", "list-row-meta");
        builder.OpenComponent<StatusChip>(116);
        builder.AddComponentParameter(117, "Kind", StatusKind(v));
        builder.AddAttribute(118, "ChildContent", (RenderFragment)(chip => chip.AddContent(119, StatusChipText(v))));
        builder.CloseComponent();
        if (v.IsBuiltIn)
        {
            builder.OpenComponent<StatusChip>(120);
            builder.AddComponentParameter(121, "Kind", "neutral");
            builder.AddAttribute(122, "ChildContent", (RenderFragment)(chip => chip.AddContent(123, "Built-in")));
            builder.CloseComponent();
        }
        builder.CloseElement();
        builder.AddMarkupContent(124, "\n");

        builder.OpenComponent<ListRowActions>(125);
        builder.AddComponentParameter(126, "CanEdit", false);
        builder.AddComponentParameter(127, "CanDelete", (bool?)!v.IsBuiltIn);
        builder.AddComponentParameter(128, "OnDelete", EventCallback.Factory.Create(this, () => RequestDelete(v)));
        builder.AddAttribute(129, "Extra", (RenderFragment)(extra =>
        {
            // Because && binds tighter than ||, this reads as Failed, or Ready with files missing
            // for a Piper voice. A Failed voice always gets Retry. An espeak-ng voice (null
            // ModelUrl) with files missing does not.
            var canRetry = v.Status == VoiceDownloadStatus.Failed
                || v.Status == VoiceDownloadStatus.Ready && !v.FilesPresent && v.ModelUrl != null;
            if (canRetry)
            {
                extra.OpenElement(130, "button");
                extra.AddAttribute(131, "class", "btn btn-sm");
                extra.AddAttribute(132, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RetryAsync(v)));
                extra.AddContent(133, "Retry");
                extra.CloseElement();
            }
        }));
        builder.CloseComponent();

        builder.CloseElement();
    }

    /// <summary>
    /// Nested so that the [Voices.InteractiveWebAssemblyRenderMode] attribute on the class resolves
    /// here. It makes the page render interactively in WebAssembly.
    /// </summary>
    private sealed class InteractiveWebAssemblyRenderModeAttribute : RenderModeAttribute
    {
        public override IComponentRenderMode Mode => RenderMode.InteractiveWebAssembly;
    }
}
