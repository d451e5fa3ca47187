using System.Text.Json;

namespace AtcTrainer.Contracts.RuleSets;

/// <summary>One entry of the scoring-rule catalogue. <c>Params</c> is the rule's own
/// configuration object, kept as raw JSON so the contract stays rule-definition agnostic.</summary>
public record ScoringRuleDto(
    string Id,
    string Description,
    string Scope,
    int Points,
    string Category,
    JsonElement Params);

public record RuleSetSummaryDto(
    Guid Id,
    string Name,
    bool IsSystemDefault);

/// <summary>
/// Create-or-update payload for a rule set. Description may be null, and each rule keeps its own
/// Params as raw JSON.
/// </summary>
public record UpsertRuleSetRequest(
    string Name,
    string? Description,
    List<ScoringRuleDto> Rules);
