/*
 * Renders the Library's source tabs, a subtitle for the chosen source, and a bar with a
 * content-type select, a free-text filter and a filter popout. All displayed state is read from
 * the shared LibraryBrowseModel on each render, and every control only forwards the user's choice
 * to a model method: SwitchTabAsync, SwitchKindAsync, OnFilterTextChangedAsync or
 * OnFilterGroupsChangedAsync. Each callback is created with this component as receiver, so the
 * toolbar re-renders once the model call completes and picks up the model's new state.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace AtcTrainer.Web.Client.Shared.Editor;

/// <summary>The Library editor's own tabs + search/filter bar, rendered at the top of the Library body (kept
/// separate from the <c>&lt;LibraryView&gt;</c> browser itself so this Browse-all surface stays a pure browser).</summary>
public class LibraryToolbar : ComponentBase
{
    /// <summary>
    /// The model holds every value this toolbar shows; the toolbar keeps no state of its own.
    /// </summary>
    [Parameter, EditorRequired] public LibraryBrowseModel Model { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "toolbar library-tabs");
        __builder.OpenElement(2, "div");
        __builder.AddAttribute(3, "class", "toolbar-filters");
        __builder.AddAttribute(4, "role", "group");
        __builder.AddAttribute(5, "aria-label", "Library source");
        __builder.OpenElement(6, "button");
        __builder.AddAttribute(7, "type", "button");
        // The active tab gets btn-primary and the other keeps only the base btn class;
        // aria-pressed mirrors the same comparison so assistive tools report which source is
        // selected.
        __builder.AddAttribute(8, "class", "btn " + (Model.ActiveTab == LibraryTab.Curated ? "btn-primary" : ""));
        __builder.AddAttribute(9, "aria-pressed", Model.ActiveTab == LibraryTab.Curated);
        // The click does not set ActiveTab here; SwitchTabAsync is the only route, and the
        // highlight moves on the re-render after it returns.
        __builder.AddAttribute(10, "onclick", EventCallback.Factory.Create(this, () => Model.SwitchTabAsync(LibraryTab.Curated)));
        __builder.AddContent(11, "Curated");
        __builder.CloseElement();
        __builder.AddMarkupContent(12, "\n        ");
        __builder.OpenElement(13, "button");
        __builder.AddAttribute(14, "type", "button");
        __builder.AddAttribute(15, "class", "btn " + (Model.ActiveTab == LibraryTab.UserBuild ? "btn-primary" : ""));
        __builder.AddAttribute(16, "aria-pressed", Model.ActiveTab == LibraryTab.UserBuild);
        __builder.AddAttribute(17, "onclick", EventCallback.Factory.Create(this, () => Model.SwitchTabAsync(LibraryTab.UserBuild)));
        __builder.AddContent(18, "User build");
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();

        // The subtitle is chosen by Model.Curated rather than by comparing ActiveTab; true shows
        // the curated text, false the user-build text.
        if (Model.Curated)
        {
            __builder.AddMarkupContent(19, "<p class=\"page-subtitle\">\n        Airport packages, aircraft types and airlines built by the ATC-Trainer team. Always visible, editable only by curators.\n        Adopting one puts it in your current workspace (counting toward your quota in your Personal workspace, like any other\n        resource) but keeps it locked: you can update it when a newer version is published, or delete it, but not edit it\n        directly. Want full control? Build your own copy from scratch instead.\n    </p>");
        }
        else
        {
            __builder.AddMarkupContent(20, "<p class=\"page-subtitle\">\n        Content other users have published. Clone a copy into your current workspace (your own, or your organization's in\n        Organization mode). Publish your own content from its World Editor page (airports, routes, regions, scenarios,\n        aircraft types, airlines, ground layouts), if your tier includes it.\n    </p>");
        }

        __builder.OpenElement(21, "div");
        __builder.AddAttribute(22, "class", "toolbar");
        __builder.OpenElement(23, "div");
        __builder.AddAttribute(24, "class", "toolbar-filters");
        __builder.OpenElement(25, "select");
        __builder.AddAttribute(26, "class", "filter-input library-kind-select");
        __builder.AddAttribute(27, "aria-label", "Content type");
        // The select's shown value is set from Model.ActiveKind on each render; a pick sends the
        // option value as a string, or null if the event carries none, to SwitchKindAsync.
        __builder.AddAttribute(28, "value", Model.ActiveKind);
        __builder.AddAttribute(29, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => Model.SwitchKindAsync(e.Value?.ToString())));
        __builder.OpenElement(30, "option");
        // Each option value comes from LibraryKind, so an option appears selected only when
        // ActiveKind holds one of these same values.
        __builder.AddAttribute(31, "value", LibraryKind.Airports);
        __builder.AddContent(32, "Airports");
        __builder.CloseElement();
        __builder.AddMarkupContent(33, "\n            ");
        __builder.OpenElement(34, "option");
        __builder.AddAttribute(35, "value", LibraryKind.Routes);
        __builder.AddContent(36, "Routes");
        __builder.CloseElement();
        __builder.AddMarkupContent(37, "\n            ");
        __builder.OpenElement(38, "option");
        __builder.AddAttribute(39, "value", LibraryKind.Regions);
        __builder.AddContent(40, "Regions");
        __builder.CloseElement();
        __builder.AddMarkupContent(41, "\n            ");
        __builder.OpenElement(42, "option");
        __builder.AddAttribute(43, "value", LibraryKind.Scenarios);
        __builder.AddContent(44, "Scenarios");
        __builder.CloseElement();
        __builder.AddMarkupContent(45, "\n            ");
        __builder.OpenElement(46, "option");
        __builder.AddAttribute(47, "value", LibraryKind.AircraftTypes);
        __builder.AddContent(48, "Aircraft types");
        __builder.CloseElement();
        __builder.AddMarkupContent(49, "\n            ");
        __builder.OpenElement(50, "option");
        __builder.AddAttribute(51, "value", LibraryKind.Airlines);
        __builder.AddContent(52, "Airlines");
        __builder.CloseElement();
        __builder.AddMarkupContent(53, "\n            ");
        __builder.OpenElement(54, "option");
        __builder.AddAttribute(55, "value", LibraryKind.GroundLayouts);
        __builder.AddContent(56, "Ground layouts");
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(57, "\n        ");
        __builder.OpenElement(58, "input");
        __builder.AddAttribute(59, "class", "filter-input");
        __builder.AddAttribute(60, "placeholder", "Filter…");
        __builder.AddAttribute(61, "aria-label", "Filter the Library");
        __builder.AddAttribute(62, "value", Model.FilterText);
        // The oninput event fires on every keystroke, unlike the select's onchange, so the model
        // sees each partial filter string as it is typed.
        __builder.AddAttribute(63, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => Model.OnFilterTextChangedAsync(e.Value?.ToString())));
        __builder.CloseElement();
        __builder.AddMarkupContent(64, "\n        ");
        // FilterPopout receives the model's current groups and reports edits through OnChanged,
        // which calls OnFilterGroupsChangedAsync with this toolbar as receiver.
        __builder.OpenComponent<FilterPopout>(65);
        __builder.AddComponentParameter(66, "Groups", Model.ActiveFilterGroups);
        __builder.AddComponentParameter(67, "OnChanged", EventCallback.Factory.Create(this, Model.OnFilterGroupsChangedAsync));
        __builder.CloseComponent();
        // These two closes end the filters div and the toolbar div opened for the select row.
        __builder.CloseElement();
        __builder.CloseElement();
    }
}
