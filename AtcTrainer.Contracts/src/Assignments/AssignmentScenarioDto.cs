/*
 * Records compared by value, holding an assignment's scenario entries and an assignment request.
 */
using System;
using System.Collections.Generic;

namespace AtcTrainer.Contracts.Assignments;

public record AssignmentScenarioDto(
    Guid Id,
    int Sequence,
    Guid ScenarioId,
    string ScenarioName,
    SimConfigOverridesDto? ConfigOverrides);

/// <summary>
/// Record equality compares the ScenarioIds list by reference, not by its items.
/// </summary>
public record UpsertAssignmentRequest(
    string Name,
    string? Description,
    Guid? RuleSetId,
    List<Guid> ScenarioIds);
