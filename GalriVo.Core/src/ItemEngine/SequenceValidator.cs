/*
 * Decides whether a candidate item fits the chosen build family and how it shifts the item's
 * score. Evaluate checks rules in a fixed order and returns at the first match: conflicts, boots,
 * the primary family, allowed families, forbidden families, defensive items, generic items, and
 * otherwise rejection. Forbidden and defensive items go to EmergencyRuleEvaluator, which can still
 * let them through with its own bonus, penalty and messages.
 */
using GalriVo.Core.Localization;

namespace GalriVo.Core.ItemEngine;

public sealed record SequenceDecision(
    bool Allowed,
    double Bonus = 0,
    double Penalty = 0,
    IReadOnlyList<string>? Reasons = null,
    IReadOnlyList<string>? Warnings = null)
{
    /// <summary>
    /// These replace null lists from the positional parameters with empty arrays, so callers can
    /// enumerate Reasons and Warnings without null checks.
    /// </summary>
    public IReadOnlyList<string> Reasons { get; init; } = Reasons ?? Array.Empty<string>();
    public IReadOnlyList<string> Warnings { get; init; } = Warnings ?? Array.Empty<string>();
}

public sealed class SequenceValidator
{
    public SequenceValidator(EmergencyRuleEvaluator? emergencyRules = null) => _emergencyRules = emergencyRules ?? new EmergencyRuleEvaluator();

    private readonly EmergencyRuleEvaluator _emergencyRules;

    public SequenceDecision Evaluate(BuildSelection selection, ItemRecord candidate, IReadOnlyList<OwnedItem> ownedItems,
        ThreatAnalysis threats, BuildStage stage, ChampionArchetype archetype)
    {
        var conflict = BuildRules.ItemConflictReason(candidate.Name, ownedItems.Select(i => i.Name));
        if (conflict is not null)
        {
            // A rejection carries a penalty of 100 and explains itself in Warnings, not in
            // Reasons.
            return new SequenceDecision(false, 0, 100d, null, [conflict]);
        }

        var itemFamilies = BuildFamilies.ItemFamilies(candidate);
        if (itemFamilies.Contains(BuildFamily.Boots))
        {
            // Boots that pass the conflict check are accepted with a bonus of 9 before any family
            // check.
            return new SequenceDecision(true, 9, 0, [Strings.T("sequenceValidator.bootsDontBreakFamily")], null);
        }

        // Defensive and Generic are excluded here, so they can neither match Allowed nor trip
        // Forbidden; each has its own branch below.
        var itemBuildFamilies = itemFamilies
            .Where(f => f is not (BuildFamily.Defensive or BuildFamily.Generic))
            .ToHashSet();

        if (itemFamilies.Contains(selection.Primary))
        {
            return new SequenceDecision(true, 14, 0, [Strings.T("sequenceValidator.continuesMainFamily", EnumLabels.Label(selection.Primary))], null);
        }

        // This check runs before the forbidden check, so an item sharing families with both
        // Allowed and Forbidden is accepted with a bonus of 7. The alphabetically first label is
        // named so the reason text stays stable.
        var compatibleFamilies = itemBuildFamilies.Intersect(selection.Allowed).ToList();
        if (compatibleFamilies.Count > 0)
        {
            var sharedFamily = compatibleFamilies.OrderBy(f => EnumLabels.Label(f), StringComparer.Ordinal).First();
            return new SequenceDecision(true, 7, 0,
                [Strings.T("sequenceValidator.compatibleWithFamilyVia", EnumLabels.Label(selection.Primary), EnumLabels.Label(sharedFamily))], null);
        }

        var forbiddenFamilies = itemBuildFamilies.Intersect(selection.Forbidden).ToList();
        if (forbiddenFamilies.Count > 0)
        {
            var emergency = _emergencyRules.Evaluate(candidate, threats, stage, archetype);
            if (emergency.Allowed)
            {
                return new SequenceDecision(true, emergency.Bonus, emergency.Penalty,
                    emergency.Reason is not null ? [emergency.Reason] : Array.Empty<string>(),
                    emergency.Warning is not null ? [emergency.Warning] : Array.Empty<string>());
            }

            var families = string.Join(", ", forbiddenFamilies.Select(f => EnumLabels.Label(f)).OrderBy(s => s, StringComparer.Ordinal));
            return new SequenceDecision(false, 0, 100d, null,
                [Strings.T("sequenceValidator.familyIncompatibleWithBuild", families, EnumLabels.Label(selection.Primary))]);
        }

        if (itemFamilies.Contains(BuildFamily.Defensive))
        {
            var emergency = _emergencyRules.Evaluate(candidate, threats, stage, archetype);
            // Only defensive items with no primary, allowed or forbidden family reach this point,
            // and the emergency rules alone decide whether they are allowed.
            return new SequenceDecision(emergency.Allowed, emergency.Bonus, emergency.Penalty,
                emergency.Reason is not null ? [emergency.Reason] : Array.Empty<string>(),
                emergency.Warning is not null ? [emergency.Warning] : Array.Empty<string>());
        }

        if (itemFamilies.Contains(BuildFamily.Generic))
        {
            // An item whose only family is Generic ends up here: it is allowed with no bonus and a
            // penalty of 5.
            return new SequenceDecision(true, 0, 5, null,
                [Strings.T("sequenceValidator.noClearFamilyLowerPriority")]);
        }

        return new SequenceDecision(false, 0, 100d, null,
            [Strings.T("sequenceValidator.doesNotContinueBuildFamily", EnumLabels.Label(selection.Primary))]);
    }
}
