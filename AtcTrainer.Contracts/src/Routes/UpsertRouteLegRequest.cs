using System.ComponentModel.DataAnnotations;
using AtcTrainer.Contracts.Enums;

namespace AtcTrainer.Contracts.Routes;

/// <summary>
/// Insert or update a leg in a route. Leg identity is (RouteId, Sequence) — the
/// same key the scenario importer uses — so the generic sub-resource update IS
/// this upsert (see <c>NamedResourceRoutes.RouteLegs</c>). Sequence ordering is
/// per (route, role).
/// </summary>
public record UpsertRouteLegRequest(
    WaypointRole Role,
    Guid? WaypointId,
    Guid? RunwayId,
    RunwayEnd? RunwayEnd,
    // Editing a leg's crossing conditions. They travel in pairs (a kind
    // AND a value, both or neither — the wire analogue of the leg's XOR check);
    // "end" selects the AtOrabove/AtOrbelow-a-window constructor, independently
    // for altitude and speed. Null on all four keeps the leg unconstrained, so a
    // client that never sends them cannot erase an importer- or UI-set rule.
    [property: Range(0, 60000)] double? AltitudeConstraintFt = null,
    [property: Range(0, 999)] double? SpeedConstraintKt = null,
    LevelConstraintKind? AltitudeConstraintKind = null,
    [property: Range(0, 60000)] double? AltitudeConstraintMaxFt = null,
    LevelConstraintKind? SpeedConstraintKind = null,
    [property: Range(0, 999)] double? SpeedConstraintMaxKt = null
)
{
    /// <summary>
    /// The first cross-field violation, or <c>null</c>. Each rule the leg itself
    /// fail-fasts on (a threshold whose sign doesn't match its kind, an "end"
    /// pair that isn't strictly ascending) becomes a 400 here rather than a 500,
    /// and the boundary-pairing rule mirrors the leg's XOR check.
    ///
    /// An impossible CONJUNCTION — the at-or-above ceiling below the at-or-below
    /// floor — is deliberately NOT one: it is a leg pinnable to no level rather
    /// than a malformed one, so it passes through to the scenario validator's
    /// <c>unsatisfiableConstraint</c>, which names the leg. Catching it here too
    /// would turn that one consistent code into a parallel 400, and drift the
    /// next time the validator's rule changed.
    /// </summary>
    public string? ConstraintError()
    {
        // Comparing the two null tests with != is an XOR: it fails when exactly one of kind and
        // value is sent; both null passes and leaves the leg unconstrained.
        if ((AltitudeConstraintKind is null) != (AltitudeConstraintFt is null))
            return "Altitude constraint: a kind and a value must be given together.";
        // Same pairing rule for speed, checked before any value so a half-sent pair gets the
        // pairing message rather than a threshold one.
        if ((SpeedConstraintKind is null) != (SpeedConstraintKt is null))
            return "Speed constraint: a kind and a value must be given together.";
        // Reached only when both are set; the max field is passed as sent, so a null max goes to
        // the validator unchecked here.
        if (AltitudeConstraintKind is { } ak && AltitudeConstraintFt is { } af)
        {
            // Altitude is checked before speed, so the caller sees one message at a time, altitude
            // first.
            if (LevelConstraint.Validate(ak, af, AltitudeConstraintMaxFt, isAltitude: true) is { } e)
                return "Altitude constraint: " + e;
        }
        // Speed thresholds go through the same validator with isAltitude false.
        if (SpeedConstraintKind is { } sk && SpeedConstraintKt is { } sv)
        {
            if (LevelConstraint.Validate(sk, sv, SpeedConstraintMaxKt, isAltitude: false) is { } e)
                return "Speed constraint: " + e;
        }
        // Null means every rule here passed; a pair that no level can satisfy still returns null.
        return null;
    }
}
