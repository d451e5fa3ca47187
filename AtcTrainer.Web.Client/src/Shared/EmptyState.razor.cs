/*
 * Renders a card with a title and, when set, an icon, body text, one call-to-action, caller
 * content and a help link. Each optional string part is skipped when it is null, empty or
 * whitespace.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace AtcTrainer.Web.Client.Shared;

public class EmptyState : ComponentBase
{
    private const string Scope = "b-exj9kdd504";

    /// <summary>
    /// Always rendered, even when left at its empty default.
    /// </summary>
    [Parameter, EditorRequired] public string Title { get; set; } = "";
    [Parameter] public string? Body { get; set; }

    // Callout variant: an icon block with an optional call to action
    // (text + click, or text + link) and an optional help link. All optional — the
    // bare card still renders when they're unset.
    [Parameter] public string? Icon { get; set; }
    /// <summary>
    /// Without ActionText no action is rendered at all, even if ActionHref or OnAction is set.
    /// </summary>
    [Parameter] public string? ActionText { get; set; }
    [Parameter] public EventCallback OnAction { get; set; }
    [Parameter] public string? ActionHref { get; set; }
    [Parameter] public string? HelpSlug { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "empty-card");
        builder.AddAttribute(2, Scope);

        // The icon is written as plain text content and hidden from assistive technology.
        if (!string.IsNullOrWhiteSpace(Icon))
        {
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "empty-card-icon");
            builder.AddAttribute(5, "aria-hidden", "true");
            builder.AddAttribute(6, Scope);
            builder.AddContent(7, Icon);
            builder.CloseElement();
        }

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "empty-card-title");
        builder.AddAttribute(10, Scope);
        builder.AddContent(11, Title);
        builder.CloseElement();

        if (!string.IsNullOrWhiteSpace(Body))
        {
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "empty-card-body");
            builder.AddAttribute(14, Scope);
            builder.AddContent(15, Body);
            builder.CloseElement();
        }

        if (!string.IsNullOrWhiteSpace(ActionText))
        {
            // An ActionHref takes precedence, producing a link. Only without it does the action
            // become a button that raises OnAction.
            if (!string.IsNullOrWhiteSpace(ActionHref))
            {
                builder.OpenElement(16, "a");
                builder.AddAttribute(17, "class", "btn btn-primary");
                builder.AddAttribute(18, "href", ActionHref);
                builder.AddAttribute(19, Scope);
                builder.AddContent(20, ActionText);
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(21, "button");
                builder.AddAttribute(22, "type", "button");
                builder.AddAttribute(23, "class", "btn btn-primary");
                builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnAction));
                builder.AddAttribute(25, Scope);
                builder.AddContent(26, ActionText);
                builder.CloseElement();
            }
        }

        // Caller content sits after the action and before the help link.
        builder.AddContent(27, ChildContent);

        // The slug is appended to "/wiki/" as-is, so "sectors" yields "/wiki/sectors".
        if (!string.IsNullOrWhiteSpace(HelpSlug))
        {
            builder.OpenElement(28, "a");
            builder.AddAttribute(29, "class", "empty-card-help");
            builder.AddAttribute(30, "href", "/wiki/" + HelpSlug);
            builder.AddAttribute(31, Scope);
            builder.AddContent(32, "Learn more");
            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
