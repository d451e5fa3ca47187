/*
 * Shows a collapsible panel listing the voice phrases the simulator accepts, fetched from the
 * public API only when the user first clicks the panel header. A one-shot flag guards the fetch,
 * and either the DTO or an error message is stored. While the panel is open, the render shows the
 * error if there is one, a spinner until data arrives, and otherwise the entries grouped under
 * fixed category headings followed by a military note.
 */
using AtcTrainer.Contracts.Admin;
using AtcTrainer.Web.Client.Services.Api;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace AtcTrainer.Web.Client.Shared.Simulator;

/// <summary>
/// Side-panel cheatsheet of the phraseology the voice recognition understands,
/// grouped by category. Loaded lazily the first time the panel is opened.
/// </summary>
public class VoiceCheatsheet : ComponentBase
{
    /// <summary>
    /// Sets both which groups appear and their order; an entry whose Category matches none of these
    /// strings exactly is not rendered.
    /// </summary>
    static readonly string[] CheatsheetCategories = ["Aircraft", "Tower", "Center"];

    [Inject] IPublicApi PublicClient { get; set; } = null!;

    PhraseologyCheatsheetDto? cheatsheet;
    string? cheatsheetError;
    /// <summary>
    /// Set before the await, so clicks that arrive while the request is pending return at once
    /// instead of sending duplicate requests. Nothing in this class clears it, so later clicks
    /// never fetch again, whether the first load succeeded or failed.
    /// </summary>
    bool cheatsheetLoadStarted;

    private async Task EnsureCheatsheetLoadedAsync()
    {
        if (cheatsheetLoadStarted) return;
        cheatsheetLoadStarted = true;
        try
        {
            cheatsheet = await PublicClient.GetPhraseologyCheatsheetAsync();
        }
        catch (Exception ex)
        {
            // Stored as text so the render can show it in place of the spinner; the exception is
            // not rethrown.
            cheatsheetError = ApiProblem.Describe(ex);
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "details");
        builder.AddAttribute(1, "class", "voice-cheatsheet-panel");

        builder.OpenElement(2, "summary");
        builder.AddAttribute(3, "class", "panel-title");
        // The handler runs on every header click, closing clicks included; the flag makes every
        // call after the first a no-op. The EventCallback re-render after the await shows the
        // loaded data.
        builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, EnsureCheatsheetLoadedAsync));
        builder.AddContent(5, "Voice Cheatsheet");
        builder.CloseElement();

        // The error is checked first, so a failed load shows the message rather than an endless
        // spinner.
        if (cheatsheetError != null)
        {
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "alert alert-error");
            builder.AddContent(8, cheatsheetError);
            builder.CloseElement();
        }
        else if (cheatsheet == null)
        {
            builder.OpenComponent<LoadingSpinner>(9);
            builder.AddComponentParameter(10, "Label", "Loading cheatsheet…");
            builder.CloseComponent();
        }
        else
        {
            foreach (var category in CheatsheetCategories)
            {
                builder.OpenElement(11, "div");
                builder.AddAttribute(12, "class", "cheatsheet-category-title");
                builder.AddContent(13, category);
                builder.CloseElement();
                builder.AddMarkupContent(14, "\n            ");

                builder.OpenElement(15, "ul");
                builder.AddAttribute(16, "class", "cheatsheet-list");
                // Filters the entries again for each category, keeping the order in which the DTO
                // lists them.
                foreach (var entry in cheatsheet.Entries.Where(e => e.Category == category))
                {
                    builder.OpenElement(17, "li");
                    builder.AddAttribute(18, "class", "cheatsheet-entry");

                    builder.OpenElement(19, "span");
                    builder.AddAttribute(20, "class", "cheatsheet-example");
                    builder.AddContent(21, "\"");
                    builder.AddContent(22, entry.ExampleSentence);
                    builder.AddContent(23, "\"");
                    builder.CloseElement();
                    builder.AddMarkupContent(24, "\n                        ");

                    builder.OpenElement(25, "span");
                    builder.AddAttribute(26, "class", "cheatsheet-triggers");
                    // Joins the trigger words with a middle dot; for example, triggers ["a", "b"]
                    // render as "a · b".
                    builder.AddContent(27, string.Join(" · ", entry.Triggers));
                    builder.CloseElement();

                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            // The military heading is fixed markup, while its note text comes from the loaded DTO.
            builder.AddMarkupContent(28, "<div class=\"cheatsheet-category-title\">Military</div>\n        ");
            builder.OpenElement(29, "p");
            builder.AddAttribute(30, "class", "cheatsheet-note");
            builder.AddContent(31, cheatsheet.MilitaryNote);
            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
