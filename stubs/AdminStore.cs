// Stand-in server: the administration part of the store (feedback reports, roadmap, voices, rule
// sets, phraseology config). A stand-in, not the product's server: everything lives in memory.
using System.Text.Json;
using AtcTrainer.Contracts.Admin;
using AtcTrainer.Contracts.Enums;
using AtcTrainer.Contracts.Feedback;
using AtcTrainer.Contracts.RuleSets;
using AtcTrainer.Contracts.Voices;

namespace AtcTrainer.Stubs;

/// <summary>A TTS voice. Downloading it is the game server's work: here the status only follows the clock.</summary>
public sealed class StubVoice
{
    /// <summary>
    /// Keeps the admin data in memory: seeded lists of feedback reports, roadmap items, voices and
    /// rule sets, and one phraseology config held as a JSON element. A voice's status is worked out
    /// from the time since its download was asked for, and no download is made. Under 2 seconds it
    /// is Pending, under 8 it is Downloading. After that it is Failed if either URL is not an
    /// absolute http(s) address, else Ready. A voice with no request time is Ready at once.
    /// Cheatsheet reads the config's actions object again on each call and skips any action that is
    /// not an object.
    /// </summary>
    public Guid Id { get; init; } = Guid.NewGuid();
    public required string Key { get; init; }
    public required string DisplayName { get; init; }
    public string? ModelUrl { get; init; }
    public string? ConfigUrl { get; init; }
    public bool IsBuiltIn { get; init; }
    /// <summary>When the (last) download was asked for; null for a voice that ships with the server.</summary>
    public DateTimeOffset? RequestedAt { get; set; }

    public static readonly TimeSpan PendingFor = TimeSpan.FromSeconds(2), DownloadingFor = TimeSpan.FromSeconds(6);

    /// <summary>Pending, then Downloading, then Ready — or Failed when a URL is no http(s) address.</summary>
    public VoiceDto ToDto(DateTimeOffset now)
    {
        var age = RequestedAt is { } at ? now - at : TimeSpan.MaxValue;
        string? bad = new[] { ModelUrl, ConfigUrl }.FirstOrDefault(u => RequestedAt is not null && !IsHttp(u));
        var status = age < PendingFor ? VoiceDownloadStatus.Pending
            : age < PendingFor + DownloadingFor ? VoiceDownloadStatus.Downloading
            : bad is not null ? VoiceDownloadStatus.Failed
            : VoiceDownloadStatus.Ready;
        return new VoiceDto(Id, Key, DisplayName, ModelUrl, ConfigUrl, IsBuiltIn, status,
            status == VoiceDownloadStatus.Failed ? $"Could not download '{bad}': not an http(s) address." : null,
            status == VoiceDownloadStatus.Ready);
    }

    private static bool IsHttp(string? url) =>
        Uri.TryCreate(url, UriKind.Absolute, out var u) && (u.Scheme == Uri.UriSchemeHttp || u.Scheme == Uri.UriSchemeHttps);
}

public sealed partial class StubStore
{
    public List<FeedbackReportDto> FeedbackReports { get; } = [];
    public List<RoadmapItemDto> Roadmap { get; } =
    [
        new(Guid.NewGuid(), FeedbackKind.Feature, "Ground radar view", "A surface movement display for tower sessions.", true, RoadmapStatus.Open, DateTimeOffset.UtcNow),
    ];
    public List<StubVoice> Voices { get; } = [new() { Key = "standard", DisplayName = "Standard", IsBuiltIn = true }];
    public List<RuleSetDto> RuleSets { get; } =
    [
        new(Guid.NewGuid(), "Standard scoring", "The default grading of every session.", true,
        [
            new("loss_of_separation", "Aircraft closer than the separation minimum", "event", -50, "separation", JsonSerializer.SerializeToElement(new { kind = "separation_lost" })),
            new("missed_handoff", "Aircraft left the sector without a handoff", "event", -20, "handoff", JsonSerializer.SerializeToElement(new { kind = "handoff_missed" })),
        ], "1"),
    ];
    public PhraseologyConfigDto Phraseology { get; set; } = new(Guid.NewGuid(), JsonSerializer.SerializeToElement(new Dictionary<string, object>
    {
        ["actions"] = new Dictionary<string, object>
        {
            ["climb"] = new { category = "Center", value = "altitude", triggers = new[] { "climb and maintain", "climb" }, example = "DLH123, climb and maintain flight level 240" },
            ["descend"] = new { category = "Center", value = "altitude", triggers = new[] { "descend and maintain", "descend" }, example = "BAW45, descend and maintain 5000" },
            ["heading"] = new { category = "Center", value = "heading", triggers = new[] { "turn left heading", "turn right heading", "fly heading" }, example = "KLM7, turn left heading 270" },
            ["cleared_to_land"] = new { category = "Tower", value = "runway", triggers = new[] { "cleared to land" }, example = "EZY12, runway 27, cleared to land" },
            ["line_up"] = new { category = "Tower", value = "runway", triggers = new[] { "line up and wait" }, example = "RYR8, runway 27, line up and wait" },
            ["request_descent"] = new { category = "Aircraft", value = "none", triggers = new[] { "request descent" }, example = "DLH123, request descent" },
        },
        ["callsign_aliases"] = new Dictionary<string, string> { ["DLH"] = "lufthansa", ["BAW"] = "speedbird", ["KLM"] = "klm", ["EZY"] = "easy", ["RYR"] = "ryanair" },
        ["digit_words"] = new Dictionary<string, string> { ["0"] = "zero", ["1"] = "one", ["2"] = "two", ["3"] = "tree", ["4"] = "four", ["5"] = "fife", ["6"] = "six", ["7"] = "seven", ["8"] = "eight", ["9"] = "niner" },
        ["nato_alphabet"] = new Dictionary<string, string> { ["A"] = "alfa", ["B"] = "bravo", ["C"] = "charlie", ["D"] = "delta", ["E"] = "echo" },
        ["readback_templates"] = new Dictionary<string, string> { ["climb"] = "climb and maintain {value}, {callsign}", ["heading"] = "heading {value}, {callsign}" },
        ["military_note"] = "Military callsigns are read as spoken, without airline aliases.",
    }), "1");

    /// <summary>The cheatsheet is computed from the phraseology config's actions.</summary>
    public PhraseologyCheatsheetDto Cheatsheet()
    {
        var config = Phraseology.Config;
        var entries = new List<PhraseologyCheatsheetEntryDto>();
        if (config.ValueKind == JsonValueKind.Object && config.TryGetProperty("actions", out var actions) && actions.ValueKind == JsonValueKind.Object)
        {
            foreach (var a in actions.EnumerateObject().Where(a => a.Value.ValueKind == JsonValueKind.Object))
            {
                entries.Add(new(Text(a.Value, "category") ?? "Other", a.Name,
                    a.Value.TryGetProperty("triggers", out var t) && t.ValueKind == JsonValueKind.Array
                        ? t.EnumerateArray().Where(x => x.ValueKind == JsonValueKind.String).Select(x => x.GetString()!).ToList() : [],
                    Text(a.Value, "example") ?? ""));
            }
        }
        return new(entries, config.ValueKind == JsonValueKind.Object ? Text(config, "military_note") ?? "" : "");
    }

    private static string? Text(JsonElement e, string name) =>
        e.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;
}
