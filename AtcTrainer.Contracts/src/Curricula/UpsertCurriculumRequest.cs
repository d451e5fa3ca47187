/*
 * Request body carrying a curriculum's name, description and assignment ids.
 */
using AtcTrainer.Contracts.Assignments;
using System.Text.Json.Serialization;

namespace AtcTrainer.Contracts.Curricula;

public record UpsertCurriculumRequest(string Name, string Description, List<Guid> AssignmentIds);
