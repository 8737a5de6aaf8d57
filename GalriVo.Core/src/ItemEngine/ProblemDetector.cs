/*
 * Turns a ThreatAnalysis into a ranked list of problems to answer. Each threat value is compared
 * with its own fixed threshold. A value at or above its threshold becomes a DetectedProblem with
 * that value as severity and a localized message. The list is then sorted by severity times a
 * per-type weight.
 */
using GalriVo.Core.Localization;

namespace GalriVo.Core.ItemEngine;

public sealed class ProblemDetector
{
    /// <summary>
    /// These are ranking multipliers, not thresholds: healing at 0.40 scores 0.40 × 1.14 = 0.456,
    /// so it ranks above physical damage at 0.45 × 1.00 = 0.45.
    /// </summary>
    private static readonly IReadOnlyDictionary<ProblemType, double> Priority = new Dictionary<ProblemType, double>
    {
        [ProblemType.Healing] = 1.14,
        [ProblemType.CriticalStrike] = 1.12,
        [ProblemType.AttackSpeed] = 1.10,
        [ProblemType.Burst] = 1.08,
        [ProblemType.CrowdControl] = 1.07,
        [ProblemType.Frontline] = 1.04,
        [ProblemType.PhysicalDamage] = 1.00,
        [ProblemType.MagicDamage] = 1.00
    };

    public IReadOnlyList<DetectedProblem> Detect(ThreatAnalysis threats)
    {
        var output = new List<DetectedProblem>();
        // Shares are passed times 100 for the message, so a share of 0.6 is shown as 60.
        if (threats.PhysicalShare >= 0.52) output.Add(new DetectedProblem(ProblemType.PhysicalDamage, threats.PhysicalShare, Strings.T("problemDetector.physicalDamageShare", threats.PhysicalShare * 100)));
        if (threats.MagicShare >= 0.40) output.Add(new DetectedProblem(ProblemType.MagicDamage, threats.MagicShare, Strings.T("problemDetector.magicDamageShare", threats.MagicShare * 100)));
        if (threats.HealingThreat >= 0.38) output.Add(new DetectedProblem(ProblemType.Healing, threats.HealingThreat, Strings.T("problemDetector.enemiesHaveEnoughSustain")));
        if (threats.CriticalStrikeThreat >= 0.35) output.Add(new DetectedProblem(ProblemType.CriticalStrike, threats.CriticalStrikeThreat, Strings.T("problemDetector.realCritThreat")));
        if (threats.AttackSpeedThreat >= 0.38) output.Add(new DetectedProblem(ProblemType.AttackSpeed, threats.AttackSpeedThreat, Strings.T("problemDetector.dependOnAttackSpeed")));
        if (threats.FrontlineThreat >= 0.45) output.Add(new DetectedProblem(ProblemType.Frontline, threats.FrontlineThreat, Strings.T("problemDetector.frontlineResilientEnough")));
        if (threats.BurstThreat >= 0.52) output.Add(new DetectedProblem(ProblemType.Burst, threats.BurstThreat, Strings.T("problemDetector.highBurstRisk")));
        if (threats.CrowdControlThreat >= 0.55) output.Add(new DetectedProblem(ProblemType.CrowdControl, threats.CrowdControlThreat, Strings.T("problemDetector.enemiesHaveLotsOfCc")));
        // Types missing from Priority weigh 1. OrderByDescending is stable, so problems with equal
        // scores keep the check order above.
        return output.OrderByDescending(p => p.Severity * Priority.GetValueOrDefault(p.ProblemType, 1)).ToList();
    }
}
