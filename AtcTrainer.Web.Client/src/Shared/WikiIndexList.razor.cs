using AtcTrainer.Web.Client.Wiki;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace AtcTrainer.Web.Client.Shared;

/// <summary>
/// One level of the wiki index tree — a nested plain list of links.
/// A component (rather than a markup partial) so the pages that use it keep their code-behind
/// free of markup, per project convention.
/// </summary>
public class WikiIndexList : ComponentBase
{
    [Parameter, EditorRequired] public IReadOnlyList<WikiNode> Nodes { get; set; } = Array.Empty<WikiNode>();

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "ul");
        __builder.AddAttribute(1, "class", "wiki-index-list");
        // Sequence numbers repeat on every pass of the loop; without keys, rows are matched by
        // position.
        foreach (var node in Nodes)
        {
            __builder.OpenElement(2, "li");
            __builder.OpenElement(3, "a");
            __builder.AddAttribute(4, "href", "/wiki/" + node.Slug);
            __builder.AddContent(5, node.Title);
            __builder.CloseElement();
            // Leaf nodes get no child list, so no empty ul is rendered; recursion stops at nodes
            // without children.
            if (node.Children.Count > 0)
            {
                __builder.OpenComponent<WikiIndexList>(6);
                // Each level renders its children as another instance of this component, so
                // nesting depth follows the tree.
                __builder.AddComponentParameter(7, "Nodes", (object)node.Children);
                __builder.CloseComponent();
            }
            __builder.CloseElement();
        }
        __builder.CloseElement();
    }
}
