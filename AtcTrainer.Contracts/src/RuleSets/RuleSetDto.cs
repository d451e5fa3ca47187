/*
 * Carries a named scoring rule list with a default flag and optional version.
 */
using AtcTrainer.Contracts;

namespace AtcTrainer.Contracts.RuleSets;

public record RuleSetDto(
    Guid Id,
    string Name,
    string? Description,
    bool IsSystemDefault,
    List<ScoringRuleDto> Rules,
    string? Version = null) : IVersioned;
