/*
 * Admin page that edits the phraseology config as raw indented JSON text. The loaded DTO's Config
 * is serialized into loadedJson as a baseline and into configJson for editing, and the page counts
 * as dirty when the two differ. Saving parses the text and sends it with the loaded version. On
 * success it replaces the config and resets both strings from the server's reply.
 */
using System.Net.Http.Json;
using System.Text.Json;
using AtcTrainer.Contracts.Admin;
using AtcTrainer.Web.Client.Services.Api;
using AtcTrainer.Web.Client.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;

namespace AtcTrainer.Web.Client.Pages.Admin;

[Authorize]
[Route("/admin/phraseology")]
public partial class PhraseologyConfig : AdminPageBase
{
    private static readonly JsonSerializerOptions Indented = new() { WriteIndented = true };
    [Inject] private TimeProvider Time { get; set; } = default!;

    protected override string Permission => "phraseology.manage";

    private PhraseologyConfigDto? config;
    private int editorKey;
    private bool configInvalid;
    private bool saving;
    private DateTimeOffset? savedAt;
    private string? saveError;

    private string configJson = "{}";
    private string loadedJson = "{}";

    /// <summary>
    /// Stays false until a config has loaded, even if the text has changed.
    /// </summary>
    private bool IsDirty => config is not null && configJson != loadedJson;

    protected override Task LoadAsync() => TryLoadAsync(async () =>
    {
        config = await AdminClient.GetPhraseologyConfigAsync();
        ApplyFromConfig();
    });

    protected override bool TryRestoreState()
    {
        // A missing or null stored config returns false, so nothing is applied from it.
        if (!TryTake<PhraseologyConfigDto?>("config", out var c) || c is null) return false;
        config = c;
        ApplyFromConfig();
        return true;
    }

    protected override void PersistState() => Persist("config", config);

    private void ApplyFromConfig()
    {
        // A null config falls back to an empty object, so the editor and IsDirty still have text
        // to compare.
        loadedJson = config is null ? "{}" : JsonSerializer.Serialize(config.Config, Indented);
        configJson = loadedJson;
        configInvalid = false;
        editorKey++;
    }

    private Task DiscardAsync()
    {
        ApplyFromConfig();
        saveError = null;
        return Task.CompletedTask;
    }

    private async Task SaveAsync()
    {
        if (configInvalid) return;
        saving = true;
        saveError = null;
        try
        {
            var json = JsonDocument.Parse(configJson).RootElement;
            var response = await AdminClient.UpdatePhraseologyConfigAsync(
                new UpdatePhraseologyConfigRequest(json), default, config?.Version);
            if (response.IsSuccessStatusCode)
            {
                config = await response.Content.ReadFromJsonAsync<PhraseologyConfigDto>();
                // Resets the baseline to the server's reply, so IsDirty turns false.
                ApplyFromConfig();
                savedAt = Time.GetUtcNow();
                Toasts.Success("Phraseology config saved.");
            }
            else
            {
                saveError = await ApiProblem.ReadMessageAsync(response);
            }
        }
        catch (HttpRequestException)
        {
            // configJson is left untouched, so the edits survive a failed request.
            saveError = "Could not reach the server. Your changes are still here; try again.";
        }
        finally
        {
            saving = false;
        }
    }
}
