using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace AtcTrainer.Web.Client.Shared.Editor;

/// <summary>
///     The built-in-content Library's per-row action — one of three mutually exclusive states:
///     <list type="bullet">
///         <item>
///             Not yet owned → "Preview" — lets the user see what adopting would change before
///             committing.
///         </item>
///         <item>
///             Owned (already adopted), but <see cref="UpdateAvailable" /> → "Update",
///             "Updating…" while the re-adopt is actually in flight (<see cref="Updating" />).
///         </item>
///         <item>
///             Owned and already up to date → "Owned" (disabled); a <see cref="Curated" />
///             built-in gets its own tooltip there.
///         </item>
///     </list>
/// </summary>
public class LibraryAdoptButton : ComponentBase
{
    [Parameter] public bool AlreadyOwned { get; set; }

    [Parameter] public bool UpdateAvailable { get; set; }

    [Parameter] public bool Curated { get; set; }

    [Parameter] public bool Updating { get; set; }

    [Parameter] public EventCallback OnPreview { get; set; }

    [Parameter] public EventCallback OnUpdate { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The three states are checked in order: not owned comes first, so UpdateAvailable and
        // Updating matter only once the item is owned.
        if (!this.AlreadyOwned)
        {
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "type", "button");
            builder.AddAttribute(2, "class", "btn btn-sm btn-primary btn-row-action");
            builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, this.OnPreview));
            builder.AddContent(4, "Preview");
            builder.CloseElement();
            return;
        }

        if (this.UpdateAvailable)
        {
            builder.OpenElement(5, "button");
            builder.AddAttribute(6, "type", "button");
            builder.AddAttribute(7, "class", "btn btn-sm btn-primary btn-row-action");
            builder.AddAttribute(8, "title", "A newer version is available");
            // Disabling during the update stops a second re-adopt from starting before the first
            // finishes.
            builder.AddAttribute(9, "disabled", this.Updating);
            builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, this.OnUpdate));
            builder.AddContent(11, this.Updating ? "Updating…" : "Update");
            builder.CloseElement();
            return;
        }

        builder.OpenElement(12, "button");
        builder.AddAttribute(13, "type", "button");
        builder.AddAttribute(14, "class", "btn btn-sm btn-row-action");
        // A valueless disabled attribute leaves the Owned button permanently inert.
        builder.AddAttribute(15, "disabled");
        builder.AddAttribute(16, "title", this.Curated ? "Already adopted, and up to date" : "You already have this");
        builder.AddContent(17, "Owned");
        builder.CloseElement();
    }
}
