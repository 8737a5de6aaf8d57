/*
 * Records that carry live coaching output: advice about one enemy matchup, one macro advice item,
 * and a snapshot holding an optional one of each. The FullText properties build multi-line text
 * through localized templates from Strings.T.
 */
namespace GalriVo.Core.Coaching;

public sealed record MatchupAdvice(
    string EnemyChampion,
    string EnemyPosition,
    string Title,
    string CompactMessage,
    string Danger,
    string Opportunity,
    string Playstyle,
    string PowerSpike,
    string ItemHint,
    double Confidence)
{
    public string FullText
    {
        get
        {
            var lines = new List<string>
            {
                Localization.Strings.T("matchupAdvice.dangerLine", Danger),
                Localization.Strings.T("matchupAdvice.opportunityLine", Opportunity),
                Localization.Strings.T("matchupAdvice.planLine", Playstyle)
            };
            // The danger, opportunity and plan lines are always added, even when empty, while the
            // power spike and item hint lines appear only when set.
            if (!string.IsNullOrEmpty(PowerSpike)) lines.Add(Localization.Strings.T("matchupAdvice.powerSpikeLine", PowerSpike));
            if (!string.IsNullOrEmpty(ItemHint)) lines.Add(Localization.Strings.T("matchupAdvice.itemHintLine", ItemHint));
            return string.Join("\n", lines);
        }
    }
}

public sealed record MacroAdvice(
    string Code,
    int Priority,
    AdviceSeverity Severity,
    string Title,
    string CompactMessage,
    string Reason,
    string Action)
{
    /// <summary>
    /// Reason is inserted as given, and only Action goes through the localized next-step template.
    /// </summary>
    public string FullText => $"{Reason}\n{Localization.Strings.T("macroAdvice.nextStepLine", Action)}";
}

public sealed record LiveCoachingSnapshot(MatchupAdvice? Matchup, MacroAdvice? Macro)
{
    /// <summary>
    /// An element is null when that advice is absent. Tuple equality compares element by element,
    /// so snapshots that differ only in other fields, such as Danger or Priority, have equal
    /// signatures.
    /// </summary>
    public (string? enemy, string? matchupCompact, string? macroCode, string? macroCompact) Signature =>
        (Matchup?.EnemyChampion, Matchup?.CompactMessage, Macro?.Code, Macro?.CompactMessage);
}
