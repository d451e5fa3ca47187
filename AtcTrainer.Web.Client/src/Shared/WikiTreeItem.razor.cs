/*
 * Renders one wiki page node as a list item holding a NavLink to its slug. If the node has
 * children, it nests a list with one WikiTreeItem per child. The recursion therefore goes as deep
 * as the WikiNode tree, and each level renders its own link.
 */
using AtcTrainer.Web.Client.Wiki;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
#pragma warning disable IL2026 // Component parameter codegen is not trimming-safe.
#pragma warning disable IL3050 // See WorldLibrarySidebar.razor.cs.

namespace AtcTrainer.Web.Client.Shared
{
    /// <summary>One node of the wiki page tree — its page link, then its children nested below.</summary>
    public class WikiTreeItem : ComponentBase
    {
        [Parameter, EditorRequired] public WikiNode Node { get; set; } = null!;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "li");
            builder.AddAttribute(1, "class", "wiki-tree-item");

            builder.OpenComponent<NavLink>(2);
            builder.AddComponentParameter(3, "href", "/wiki/" + Node.Slug);
            builder.AddComponentParameter(4, "class", "wiki-tree-link");
            builder.AddComponentParameter(5, nameof(NavLink.ActiveClass), "wiki-tree-active");
            // With Match.All, the link is marked active only on an exact URL match. Otherwise a
            // parent page would be highlighted while one of its child pages is open.
            builder.AddComponentParameter(6, nameof(NavLink.Match), NavLinkMatch.All);
            builder.AddComponentParameter(7, nameof(NavLink.ChildContent),
                (RenderFragment)(link => link.AddContent(8, Node.Title)));
            builder.CloseComponent();

            // Leaf nodes get no empty ul, so no indented child block appears.
            if (Node.Children.Count > 0)
            {
                builder.OpenElement(9, "ul");
                builder.AddAttribute(10, "class", "wiki-tree-children");
                foreach (var child in Node.Children)
                {
                    // Each child is its own component, so a change to the subtree re-renders only
                    // the affected branch.
                    builder.OpenComponent<WikiTreeItem>(11);
                    builder.AddComponentParameter(12, nameof(Node), child);
                    builder.CloseComponent();
                }
                builder.CloseElement();
            }

            builder.CloseElement();
        }
    }
}
