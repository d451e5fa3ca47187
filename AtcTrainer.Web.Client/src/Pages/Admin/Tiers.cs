/*
 * Renders the admin page where plan tiers are listed, filtered, created, edited, deleted and made
 * the default, building all markup by hand with RenderTreeBuilder. FetchItemsAsync starts the tier
 * and voice requests together, shows tiers as soon as they arrive, then waits for voices.
 * OnItemsLoaded turns the voices into multi-select options and rebuilds the two facet groups.
 * StartCreate or StartEdit fills the form fields and opens the form, the field fragments read and
 * write those fields through bindings, and SaveAsync packs them into an UpsertTierRequest. Voice
 * IDs are strings inside the form and Guids in the request.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using AtcTrainer.Contracts.Enums;
using AtcTrainer.Contracts.Tiers;
using AtcTrainer.Web.Client.Shared;
using AtcTrainer.Web.Client.Services.Api;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace AtcTrainer.Web.Client.Pages.Admin;

[Authorize]
[Route("/admin/tiers")]
[Tiers.InteractiveWebAssemblyRenderMode]
public class Tiers : AdminListPageBase<TierDto>
{
    /// <summary>
    /// Voices come from this public client, while tier reads and writes go through the inherited
    /// AdminClient.
    /// </summary>
    [Microsoft.AspNetCore.Components.Inject] private IPublicApi PublicClient { get; set; } = null!;

    /// <summary>
    /// Permission key handed to the base list page for its access check.
    /// </summary>
    protected override string Permission => "tiers.manage";

    private string formName = "";
    private bool formCanShare;
    private bool formIsActive = true;
    private string formTagline = "";
    private int formSortOrder;
    private string? formStripePriceId;
    /// <summary>
    /// Starts as an empty JSON object so a new tier always has parseable limits text for SaveAsync.
    /// </summary>
    private string formLimitsJson = "{}";
    /// <summary>
    /// Set only by the JSON editor's ErrorChanged callback; while true the Save button is disabled
    /// and SaveAsync returns without sending anything.
    /// </summary>
    private bool formLimitsInvalid;
    private AtcTrainer.Contracts.Enums.AtisCapability formAtisCapability;
    private bool formSttUseGpuSidecar;
    /// <summary>
    /// Holds voice IDs as strings because the MultiSelect options use string values; SaveAsync
    /// turns them back into Guids. StartCreate and StartEdit each replace the set with a new
    /// instance rather than clearing it.
    /// </summary>
    private HashSet<string> formEnabledVoiceIdsSelected = new();
    /// <summary>
    /// Null while the voice request is pending, which makes the form show a spinner in place of the
    /// voice picker.
    /// </summary>
    private List<AtcTrainer.Contracts.Voices.VoiceDto>? voices;
    /// <summary>
    /// Order matters: FilteredTiers reads index 0 as the "Can share" facet and index 1 as the
    /// "Active" facet, matching the order OnItemsLoaded builds them in.
    /// </summary>
    private List<FilterPopout.Group> filterGroups = new();

    // Keys the JSON editor so it is rebuilt for each tier being edited.
    private string EditorKey => editingId?.ToString() ?? "new";

    /// <summary>
    /// Value is the voice Guid as text, Label is the name shown in the picker.
    /// </summary>
    private List<(string Value, string Label)> voiceOptions = new();

    /// <summary>
    /// Each helper call is wrapped in its own region so the helper can number its sequence values
    /// from 0 without clashing with the numbers used here. The delete dialog sits outside the
    /// access check, so it renders whenever a delete is pending.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", new RenderFragment(title => title.AddContent(2, "Tiers — Admin")));
        builder.CloseComponent();

        builder.OpenComponent<PageHeader>(3);
        builder.AddComponentParameter(4, "HelpSlug", "admin-tiers");
        builder.AddComponentParameter(5, "Title", "Tiers");
        builder.AddComponentParameter(6, "TutorialId", "admin-tiers-heading");
        builder.AddComponentParameter(7, "Subtitle", "Plans that decide each user's limits, voices, speech-to-text engine and what the Upgrade page offers.");
        builder.AddComponentParameter(8, "Crumbs", NavSections.Admin.Crumbs("Tiers"));
        builder.CloseComponent();

        if (!HasAccess)
        {
            builder.OpenComponent<EmptyState>(9);
            builder.AddComponentParameter(10, "Title", "Administrator access required.");
            builder.AddComponentParameter(11, "Body", "You need the tiers permission to manage plans.");
            builder.CloseComponent();
        }
        else
        {
            if (LoadError != null)
            {
                builder.OpenElement(12, "div");
                builder.AddAttribute(13, "class", "alert alert-error");
                builder.AddAttribute(14, "role", "alert");
                builder.AddContent(15, LoadError);
                builder.CloseElement();
            }

            builder.OpenRegion(16);
            RenderToolbar(builder);
            builder.CloseRegion();

            if (showForm)
            {
                builder.OpenRegion(17);
                RenderForm(builder);
                builder.CloseRegion();
            }

            builder.OpenRegion(18);
            RenderTierList(builder);
            builder.CloseRegion();
        }

        // Warns more strongly when the tier about to be deleted is the default one new users
        // receive.
        if (PendingDelete is { } pending)
        {
            builder.OpenComponent<DeleteConfirmDialog>(19);
            builder.AddComponentParameter(20, "ObjectName", "tier " + pending.Name);
            builder.AddComponentParameter(21, "Message", pending.IsDefault
                ? "This is the default tier that new users get. This cannot be undone."
                : "This cannot be undone.");
            builder.AddComponentParameter(22, "OnConfirm", EventCallback.Factory.Create(this, ConfirmDeleteAsync));
            builder.AddComponentParameter(23, "OnCancel", EventCallback.Factory.Create(this, CancelDelete));
            builder.CloseComponent();
        }
    }

    private void RenderToolbar(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "toolbar");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "toolbar-filters");
        builder.OpenElement(4, "input");
        builder.AddAttribute(5, "class", "filter-input");
        builder.AddAttribute(6, "placeholder", "Filter by name…");
        builder.AddAttribute(7, "aria-label", "Filter tiers by name");
        // The filter uses oninput rather than onchange, so FilteredTiers is recomputed on every
        // keystroke.
        builder.AddAttribute(8, "value", BindConverter.FormatValue(filterText));
        builder.AddAttribute(9, "oninput", EventCallback.Factory.CreateBinder(this, (string v) => filterText = v, filterText));
        // Tells the renderer that this event writes back the value attribute, so the browser's
        // typed text is not overwritten by a stale render.
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.OpenComponent<FilterPopout>(10);
        builder.AddComponentParameter(11, "Groups", filterGroups);
        // Only a re-render is needed, because FilteredTiers reads the facet selections afresh each
        // time it is evaluated.
        builder.AddComponentParameter(12, "OnChanged", EventCallback.Factory.Create(this, StateHasChanged));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(13, "button");
        builder.AddAttribute(14, "class", "btn btn-primary");
        builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, StartCreate));
        builder.AddContent(16, "New tier");
        builder.CloseElement();

        builder.CloseElement();
    }

    private void RenderForm(RenderTreeBuilder builder)
    {
        builder.OpenComponent<AdminFormCard>(0);
        builder.AddComponentParameter(1, "Title", editingId is null ? "New tier" : "Edit tier");
        builder.AddComponentParameter(2, "Error", formError);
        builder.AddComponentParameter(3, "Saving", saving);
        // Blocks saving while the limits editor reports a JSON syntax error; the reason text below
        // explains the disabled button.
        builder.AddComponentParameter(4, "SaveDisabled", formLimitsInvalid);
        builder.AddComponentParameter(5, "DisabledReason", "Fix the JSON syntax error in Limits before saving.");
        builder.AddComponentParameter(6, "OnSave", EventCallback.Factory.Create(this, SaveAsync));
        builder.AddComponentParameter(7, "OnCancel", EventCallback.Factory.Create(this, CloseForm));
        builder.AddAttribute(8, "ChildContent", new RenderFragment(RenderFormFields));
        builder.CloseComponent();
    }

    /// <summary>
    /// Fields appear in a fixed order, each inside its own region keyed by the sequence number
    /// passed to RenderField. The voice picker comes last and is replaced by a spinner while voices
    /// load, or by a link to the Voices page when none exist.
    /// </summary>
    private void RenderFormFields(RenderTreeBuilder builder)
    {
        RenderField(builder, 0, "Name", null,
            TextInput("input", null, () => formName, v => formName = v), required: true);

        RenderField(builder, 1, "Can share content to the public library", null,
            ToggleInput(() => formCanShare, v => formCanShare = v), inline: true);

        RenderField(builder, 2, "Active", "Active tiers are shown on the Upgrade page.",
            ToggleInput(() => formIsActive, v => formIsActive = v), inline: true);

        RenderField(builder, 3, "Tagline", "Shown on the Upgrade page.",
            TextInput("input", "e.g. Everything you need to start training.", () => formTagline, v => formTagline = v));

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "sort-order-field");
        // The sort order field is wrapped in its own div so it can be styled separately from the
        // other fields.
        RenderField(builder, 6, "Sort order", "Lower shows first, e.g. free=0, basic=1, pro=2.", context => number =>
        {
            number.OpenElement(0, "input");
            number.AddAttribute(1, "class", "input is-code");
            number.AddAttribute(2, "type", "number");
            number.AddMultipleAttributes(3, context.Attributes);
            // Invariant culture is used both for showing and for parsing the number, so an entry
            // like 2 round-trips the same way in every browser locale.
            number.AddAttribute(4, "value", BindConverter.FormatValue(formSortOrder, CultureInfo.InvariantCulture));
            number.AddAttribute(5, "onchange", EventCallback.Factory.CreateBinder(this, (int v) => formSortOrder = v, formSortOrder, CultureInfo.InvariantCulture));
            number.SetUpdatesAttributeName("value");
            number.CloseElement();
        });
        builder.CloseElement();

        RenderField(builder, 7, "Stripe Price ID", "Leave blank while payments are disabled, or for a tier that isn't purchasable.",
            TextInput("input is-code", "price_...", () => formStripePriceId, v => formStripePriceId = v));

        RenderField(builder, 8, "ATIS capability", "The ceiling for a live session hosted by this tier.", context => select =>
        {
            select.OpenElement(0, "select");
            select.AddAttribute(1, "class", "input");
            select.AddMultipleAttributes(2, context.Attributes);
            // The select is bound to the enum: each option's value and label are the enum member's
            // name, and the binder converts the chosen text back into an AtisCapability.
            select.AddAttribute(3, "value", BindConverter.FormatValue(formAtisCapability));
            select.AddAttribute(4, "onchange", EventCallback.Factory.CreateBinder(this, (AtisCapability v) => formAtisCapability = v, formAtisCapability));
            select.SetUpdatesAttributeName("value");
            foreach (var capability in Enum.GetValues<AtisCapability>())
            {
                select.OpenElement(5, "option");
                select.AddAttribute(6, "value", capability);
                select.AddContent(7, capability);
                select.CloseElement();
            }
            select.CloseElement();
        });

        RenderField(builder, 9, "Speech-to-text uses the GPU sidecar", "Uses the GPU-accelerated Vulkan sidecar. Off means CPU-only.",
            ToggleInput(() => formSttUseGpuSidecar, v => formSttUseGpuSidecar = v), inline: true);

        // The editor reports edits through ValueChanged and syntax validity through ErrorChanged,
        // which drives formLimitsInvalid.
        RenderField(builder, 10, "Limits (JSON)", "Resource kind to maximum count; null means unlimited.", context => editor =>
        {
            editor.OpenComponent<JsonEditor>(0);
            editor.AddComponentParameter(1, "Value", formLimitsJson);
            editor.AddComponentParameter(2, "ValueChanged", EventCallback.Factory.Create<string>(this, v => formLimitsJson = v));
            editor.AddComponentParameter(3, "ErrorChanged", EventCallback.Factory.Create<bool>(this, v => formLimitsInvalid = v));
            editor.AddComponentParameter(4, "Rows", 8);
            editor.AddMultipleAttributes(5, context.Attributes);
            // Keying by EditorKey makes the renderer discard and recreate the editor when
            // switching between tiers or to a new tier, so no editor state carries over from the
            // previous tier.
            editor.SetKey(EditorKey);
            editor.CloseComponent();
        });

        // Returning here ends the form early; the voice field is only reached once voices have
        // loaded and the list is not empty.
        if (voices == null)
        {
            builder.OpenComponent<LoadingSpinner>(11);
            builder.AddComponentParameter(12, "Label", "Loading voices…");
            builder.CloseComponent();
            return;
        }

        if (voices.Count == 0)
        {
            builder.OpenComponent<EmptyState>(13);
            builder.AddComponentParameter(14, "Title", "No voices yet");
            builder.AddComponentParameter(15, "Body", "Add one on the Voices page first.");
            builder.AddComponentParameter(16, "ActionText", "Go to voices");
            builder.AddComponentParameter(17, "ActionHref", "/admin/voices");
            builder.CloseComponent();
            return;
        }

        RenderField(builder, 18, "TTS voices", "One voice: every readback sounds the same. More than one: they rotate.", context => group =>
        {
            group.OpenElement(0, "div");
            group.AddAttribute(1, "role", "group");
            // The group takes the FormField context's id and description so the label and hint
            // stay linked to the picker for assistive technology.
            group.AddAttribute(2, "id", context.Id);
            group.AddAttribute(3, "aria-label", "TTS voices");
            group.AddAttribute(4, "aria-describedby", context.DescribedBy);
            group.OpenComponent<MultiSelect>(5);
            group.AddComponentParameter(6, "Options", voiceOptions);
            // The set instance itself is passed with no change callback; SaveAsync later reads
            // this same field.
            group.AddComponentParameter(7, "Selected", formEnabledVoiceIdsSelected);
            group.AddComponentParameter(8, "Placeholder", "Select voices…");
            group.CloseComponent();
            group.CloseElement();
        });
    }

    /// <summary>
    /// Wraps content in a FormField inside a region at the given sequence. Required, Inline and
    /// Hint are only added when set, so FormField keeps its own defaults otherwise.
    /// </summary>
    private static void RenderField(RenderTreeBuilder builder, int sequence, string label, string? hint,
        RenderFragment<FormFieldContext> content, bool inline = false, bool required = false)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<FormField>(0);
        builder.AddComponentParameter(1, "Label", label);
        if (required) builder.AddComponentParameter(2, "Required", true);
        if (inline) builder.AddComponentParameter(3, "Inline", true);
        if (hint is not null) builder.AddComponentParameter(4, "Hint", hint);
        builder.AddAttribute(5, "ChildContent", content);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Builds a text input bound with onchange, so the value is committed when the field loses
    /// focus or Enter is pressed, not on every keystroke. get is called twice: once for the
    /// displayed value and once as the binder's current value.
    /// </summary>
    private RenderFragment<FormFieldContext> TextInput(string cssClass, string? placeholder, Func<string?> get, Action<string> set) =>
        context => builder =>
        {
            builder.OpenElement(0, "input");
            builder.AddAttribute(1, "class", cssClass);
            if (placeholder is not null) builder.AddAttribute(2, "placeholder", placeholder);
            builder.AddMultipleAttributes(3, context.Attributes);
            builder.AddAttribute(4, "value", BindConverter.FormatValue(get()));
            builder.AddAttribute(5, "onchange", EventCallback.Factory.CreateBinder(this, set, get()));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
        };

    /// <summary>
    /// Same pattern as TextInput for a checkbox styled as a switch, binding the checked attribute
    /// instead of value.
    /// </summary>
    private RenderFragment<FormFieldContext> ToggleInput(Func<bool> get, Action<bool> set) =>
        context => builder =>
        {
            builder.OpenElement(0, "input");
            builder.AddAttribute(1, "type", "checkbox");
            builder.AddAttribute(2, "class", "toggle-switch");
            builder.AddMultipleAttributes(3, context.Attributes);
            builder.AddAttribute(4, "checked", BindConverter.FormatValue(get()));
            builder.AddAttribute(5, "onchange", EventCallback.Factory.CreateBinder(this, set, get()));
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
        };

    /// <summary>
    /// Shows one of four states in order: a spinner while items is null, a create prompt when no
    /// tiers exist, a no-match message when the filters exclude every tier, or the row list.
    /// </summary>
    private void RenderTierList(RenderTreeBuilder builder)
    {
        if (items == null)
        {
            builder.OpenComponent<LoadingSpinner>(0);
            builder.AddComponentParameter(1, "Label", "Loading tiers…");
            builder.CloseComponent();
        }
        else if (items.Count == 0)
        {
            builder.OpenComponent<EmptyState>(2);
            builder.AddComponentParameter(3, "Title", "No tiers yet");
            builder.AddComponentParameter(4, "Body", "Tiers set what each user can create and which speech and voice features they get.");
            builder.AddComponentParameter(5, "ActionText", "New tier");
            builder.AddComponentParameter(6, "OnAction", EventCallback.Factory.Create(this, StartCreate));
            builder.AddComponentParameter(7, "HelpSlug", "admin-tiers");
            builder.CloseComponent();
        }
        else if (FilteredTiers.Count == 0)
        {
            builder.OpenComponent<EmptyState>(8);
            // Only the text filter is named in the title, even when facets are what excluded every
            // tier.
            builder.AddComponentParameter(9, "Title", "No tiers match \"" + filterText + "\"");
            builder.AddComponentParameter(10, "Body", "Clear the filter or loosen the facets.");
            builder.CloseComponent();
        }
        else
        {
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "row-list");
            foreach (var t in FilteredTiers)
            {
                // A region per row lets each row reuse the same sequence numbers inside
                // RenderTierRow.
                builder.OpenRegion(13);
                RenderTierRow(builder, t);
                builder.CloseRegion();
            }
            builder.CloseElement();
        }
    }

    private void RenderTierRow(RenderTreeBuilder builder, TierDto t)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "list-row list-row-no-id");

        builder.OpenElement(2, "div");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "list-row-title");
        builder.AddContent(5, t.Name);
        builder.CloseElement();
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "list-row-sub");
        // Produces the subtitle from three parts, for example a tier with SortOrder 2 that can
        // share and is active yields "Order 2", "Can share" and "Active" joined by
        // ListRowText.Join.
        builder.AddContent(8, ListRowText.Join(new[]
        {
            $"Order {t.SortOrder}",
            t.CanShare ? "Can share" : "Cannot share",
            t.IsActive ? "Active" : "Inactive"
        }));
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "list-row-meta");
        // A tier can show both chips at once, for example a default tier that is inactive.
        if (t.IsDefault)
        {
            builder.OpenComponent<StatusChip>(11);
            builder.AddComponentParameter(12, "Kind", "success");
            builder.AddComponentParameter(13, "Title", "New users without an explicit tier get this one");
            builder.AddAttribute(14, "ChildContent", new RenderFragment(chip => chip.AddContent(15, "Default")));
            builder.CloseComponent();
        }
        if (!t.IsActive)
        {
            builder.OpenComponent<StatusChip>(16);
            builder.AddComponentParameter(17, "Kind", "neutral");
            builder.AddAttribute(18, "ChildContent", new RenderFragment(chip => chip.AddContent(19, "Inactive")));
            builder.CloseComponent();
        }
        builder.CloseElement();

        RenderFragment menuItems = menu =>
        {
            // The default tier gets no "Make default" item, so its menu fragment renders nothing.
            if (!t.IsDefault)
            {
                menu.OpenElement(0, "button");
                menu.AddAttribute(1, "class", "btn btn-sm");
                menu.AddAttribute(2, "title", "New users without an explicit tier get this one");
                // The lambda captures this row's tier, so each row's button acts on its own tier.
                menu.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MakeDefaultAsync(t)));
                menu.AddContent(4, "Make default");
                menu.CloseElement();
            }
        };

        builder.OpenComponent<ListRowActions>(20);
        builder.AddComponentParameter(21, "CanEdit", true);
        builder.AddComponentParameter(22, "CanDelete", true);
        // Edit and delete are also bound through lambdas capturing this row's tier.
        builder.AddComponentParameter(23, "OnEdit", EventCallback.Factory.Create(this, () => StartEdit(t)));
        builder.AddComponentParameter(24, "OnDelete", EventCallback.Factory.Create(this, () => RequestDelete(t)));
        builder.AddAttribute(25, "MenuItems", menuItems);
        builder.CloseComponent();

        builder.CloseElement();
    }

    /// <summary>
    /// Builds voice options and facet groups after the item list loads. A voice whose Status is not
    /// Ready is labelled with its display name followed by the status in parentheses; a null voice
    /// list gives no options.
    /// </summary>
    protected override void OnItemsLoaded()
    {
        voiceOptions = (voices ?? new List<AtcTrainer.Contracts.Voices.VoiceDto>())
            .Select(v => (v.Id.ToString(), v.Status == AtcTrainer.Contracts.Enums.VoiceDownloadStatus.Ready ? v.DisplayName : $"{v.DisplayName} ({v.Status})"))
            .ToList();
        // Toolbar popout: the ORing facets.
        List<FilterPopout.Group> newGroups =
        [
            new() { Label = "Can share", Options = [("Yes", "Yes"), ("No", "No")] },
            new() { Label = "Active", Options = [("Yes", "Yes"), ("No", "No")] },
        ];
        // The previous groups are handed to FilterPopout.PreserveSelections before being replaced,
        // so the new groups can pick up selections made before this reload.
        FilterPopout.PreserveSelections(newGroups, filterGroups);
        filterGroups = newGroups;
    }

    // Live filter: text and facets apply immediately.
    private List<TierDto> FilteredTiers =>
        (items ?? new List<TierDto>())
        .Where(t => string.IsNullOrWhiteSpace(filterText) ||
                    t.Name.Contains(filterText, System.StringComparison.OrdinalIgnoreCase))
        .Where(t => filterGroups.Count == 0 || filterGroups[0].Selected.Count == 0 ||
                    filterGroups[0].Selected.Contains(t.CanShare ? "Yes" : "No"))
        .Where(t => filterGroups.Count == 0 || filterGroups[1].Selected.Count == 0 ||
                    filterGroups[1].Selected.Contains(t.IsActive ? "Yes" : "No"))
        .ToList();

    /// <summary>
    /// Key under which the base page stores the tier list.
    /// </summary>
    protected override string ItemsKey => "tiers";

    /// <summary>
    /// Both requests are started before either is awaited, so they run at the same time. Tiers are
    /// assigned and rendered first, so the list appears while voices are still loading; the form's
    /// voice picker fills in once voices arrive.
    /// </summary>
    protected override async Task<List<TierDto>> FetchItemsAsync()
    {
        var tiersTask = AdminClient.GetTiersAsync();
        var voicesTask = PublicClient.GetVoicesAsync();
        var tiers = await tiersTask;
        items = tiers;
        StateHasChanged();
        voices = await voicesTask;
        return tiers;
    }

    protected override bool TryRestoreState()
    {
        // Restore fails as a whole when saved voices are missing, so the page falls back to
        // fetching instead of showing tiers with no voices.
        if (!TryTake("voices", out List<AtcTrainer.Contracts.Voices.VoiceDto>? savedVoices)) return false;
        voices = savedVoices;
        return base.TryRestoreState();
    }

    protected override void PersistState()
    {
        base.PersistState();
        // Voices are saved alongside the base state so TryRestoreState can recover them.
        Persist("voices", voices);
    }

    protected override Task<HttpResponseMessage> DeleteItemAsync(TierDto item) => AdminClient.DeleteTierAsync(item.Id);
    protected override string DeletedMessage(TierDto item) => $"Deleted tier {item.Name}.";

    /// <summary>
    /// A null editingId marks create mode, which drives the form title, the editor key and the
    /// choice between create and update in SaveAsync. New tiers start active, unshared, with empty
    /// limits and the Fixed ATIS capability.
    /// </summary>
    private void StartCreate()
    {
        editingId = null;
        formName = "";
        formCanShare = false;
        formIsActive = true;
        formTagline = "";
        formSortOrder = 0;
        formStripePriceId = null;
        formLimitsJson = "{}";
        formAtisCapability = AtcTrainer.Contracts.Enums.AtisCapability.Fixed;
        formSttUseGpuSidecar = false;
        formEnabledVoiceIdsSelected = new HashSet<string>();
        formLimitsInvalid = false;
        formError = null;
        showForm = true;
    }

    /// <summary>
    /// Copies every editable field from the tier. Limits are turned back into raw JSON text for the
    /// editor, and voice Guids into strings for the picker.
    /// </summary>
    private void StartEdit(TierDto t)
    {
        editingId = t.Id;
        formName = t.Name;
        formCanShare = t.CanShare;
        formIsActive = t.IsActive;
        formTagline = t.Tagline;
        formSortOrder = t.SortOrder;
        formStripePriceId = t.StripePriceId;
        // GetRawText returns the stored limits as JSON text, which is what the editor shows and
        // what SaveAsync parses again.
        formLimitsJson = t.Limits.GetRawText();
        formAtisCapability = t.AtisCapability;
        formSttUseGpuSidecar = t.SttUseGpuSidecar;
        formEnabledVoiceIdsSelected = t.EnabledVoiceIds.Select(id => id.ToString()).ToHashSet();
        formLimitsInvalid = false;
        formError = null;
        showForm = true;
    }

    /// <summary>
    /// Builds the request from the form fields and sends it as a create or an update, depending on
    /// editingId.
    /// </summary>
    private async Task SaveAsync()
    {
        // A bad limits document is the admin's to fix before saving.
        if (formLimitsInvalid) return;

        // Reached only when the editor reported no syntax error, so the text is expected to parse;
        // RootElement is sent as the limits document.
        var limits = System.Text.Json.JsonDocument.Parse(formLimitsJson).RootElement;
        var enabledVoiceIds = formEnabledVoiceIdsSelected.Select(Guid.Parse).ToList();

        // A blank or whitespace-only price ID is sent as null; otherwise it is trimmed, so "
        // price_x " becomes "price_x".
        var request = new UpsertTierRequest(
            formName, formCanShare, formIsActive, formTagline, formSortOrder, limits,
            enabledVoiceIds, string.IsNullOrWhiteSpace(formStripePriceId) ? null : formStripePriceId.Trim(),
            formAtisCapability, formSttUseGpuSidecar);
        // The delegate is passed to SubmitFormAsync unevaluated, together with a success message
        // that names the tier and says created or saved.
        await SubmitFormAsync(
            () => editingId is null ? AdminClient.CreateTierAsync(request) : AdminClient.UpdateTierAsync(editingId.Value, request),
            editingId is null ? $"Tier {formName} created." : $"Tier {formName} saved.");
    }

    /// <summary>
    /// Reloads the list only when RunActionAsync reports success, so the Default chip moves to the
    /// new tier.
    /// </summary>
    private async Task MakeDefaultAsync(TierDto t)
    {
        if (await RunActionAsync(() => AdminClient.MakeTierDefaultAsync(t.Id), $"{t.Name} is now the default tier."))
        {
            // Re-fetch to show the new default flag.
            await LoadAsync();
        }
    }

    /// <summary>
    /// Lets the page declare its render mode through the attribute on the class; Mode always
    /// returns interactive WebAssembly.
    /// </summary>
    private sealed class InteractiveWebAssemblyRenderModeAttribute : RenderModeAttribute
    {
        public override IComponentRenderMode Mode => RenderMode.InteractiveWebAssembly;
    }
}
