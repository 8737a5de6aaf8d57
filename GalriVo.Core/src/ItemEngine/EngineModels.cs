/*
 * Plain data shapes for the item engine: an enemy threat profile, a detected problem, per-item
 * compatibility and build-stage verdicts, a per-item score breakdown, the resulting recommendation
 * and an owned item. Apart from defaults, the ChampionFit alias and the breakdown's Total sum, the
 * types hold no logic.
 */
namespace GalriVo.Core.ItemEngine;

public sealed record ThreatAnalysis(
    double PhysicalShare,
    double MagicShare,
    double HealingThreat,
    double CriticalStrikeThreat,
    double AttackSpeedThreat,
    double FrontlineThreat,
    double BurstThreat,
    string MostDangerousEnemy,
    double MostDangerousScore,
    double CrowdControlThreat = 0);

public sealed record DetectedProblem(ProblemType ProblemType, double Severity, string Reason);

/// <summary>
/// Only Allowed must be given; Bonus and Penalty default to zero, and Reason and Warning default to
/// null.
/// </summary>
public sealed record CompatibilityResult(bool Allowed, double Bonus = 0, double Penalty = 0, string? Reason = null, string? Warning = null);

public sealed record BuildEvaluation(
    BuildStage Stage,
    double Bonus = 0,
    double Penalty = 0,
    IReadOnlyList<string>? Reasons = null,
    IReadOnlyList<string>? Warnings = null)
{
    /// <summary>
    /// Re-declaring the positional parameters turns a null argument into an empty array, so readers
    /// can enumerate Reasons and Warnings without a null check.
    /// </summary>
    public IReadOnlyList<string> Reasons { get; init; } = Reasons ?? Array.Empty<string>();
    public IReadOnlyList<string> Warnings { get; init; } = Warnings ?? Array.Empty<string>();
}

public sealed class ItemScoreBreakdown
{
    /// <summary>
    /// Each breakdown starts at 5, so one with every other field at zero totals 5.
    /// </summary>
    public double Base { get; set; } = 5;
    public double Armor { get; set; }
    public double MagicResist { get; set; }
    public double Health { get; set; }
    public double AntiHeal { get; set; }
    public double AntiCrit { get; set; }
    public double AntiAttackSpeed { get; set; }
    public double AntiTank { get; set; }
    public double AntiBurst { get; set; }
    public double Offense { get; set; }
    public double Teamfight { get; set; }
    public double ArchetypeFit { get; set; }
    public double FamilyFit { get; set; }
    public double BuildPriority { get; set; }
    public double ProblemSolution { get; set; }
    public double StageFit { get; set; }
    public double CostFit { get; set; }
    public double Penalties { get; set; }

    /// <summary>
    /// Same value as ArchetypeFit; Total counts it once, through ArchetypeFit.
    /// </summary>
    public double ChampionFit => ArchetypeFit;
    /// <summary>
    /// Adds every component and subtracts Penalties, so a positive Penalties lowers the score: Base
    /// 5, Armor 3, Penalties 2 gives 6.
    /// </summary>
    public double Total => Base + Armor + MagicResist + Health + AntiHeal + AntiCrit + AntiAttackSpeed + AntiTank + AntiBurst + Offense + Teamfight + ArchetypeFit + FamilyFit + BuildPriority + ProblemSolution + StageFit + CostFit - Penalties;
}

public sealed class ItemRecommendation
{
    public required int ItemId { get; init; }
    public required string Name { get; init; }
    public required double Score { get; init; }
    public BuildFamily? BuildFamily { get; init; }
    public required ItemScoreBreakdown Breakdown { get; init; }
    /// <summary>
    /// Unset lists are empty, never null.
    /// </summary>
    public IReadOnlyList<string> Reasons { get; init; } = Array.Empty<string>();
    public IReadOnlyList<string> Warnings { get; init; } = Array.Empty<string>();
}

public sealed record OwnedItem(string Name, bool Consumable, int ItemId = 0);
