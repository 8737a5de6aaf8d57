/*
 * Holds a single immutable set of enemy threat measures.
 */
namespace GalriVo.Core.ClassicItems;

/// <summary>
/// As a positional record, equality compares all ten components.
/// </summary>
public sealed record ClassicThreatAnalysis(
    double PhysicalShare,
    double MagicShare,
    double HealingThreat,
    double CriticalStrikeThreat,
    double AttackSpeedThreat,
    double FrontlineThreat,
    double BurstThreat,
    double CrowdControlThreat,
    string MostDangerousEnemy,
    double MostDangerousScore);
