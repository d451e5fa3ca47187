/*
 * Area input where Name is required and at most 100 characters, and MakeCurated defaults to false.
 */
using System.ComponentModel.DataAnnotations;

namespace AtcTrainer.Contracts.Areas;

public record UpsertAreaRequest(
    [property: Required][property: StringLength(100)] string Name,
    bool MakeBuiltIn,
    bool MakeCurated = false);
