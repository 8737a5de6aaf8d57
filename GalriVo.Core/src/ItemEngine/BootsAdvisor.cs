/*
 * Scores one boots item for a champion, build family, enemy threat profile and build stage, and
 * returns separate bonus and penalty totals with localized reasons and warnings. Evaluate first
 * turns the threat shares into physical and magic need scores clamped to 0..1. It then applies
 * rules chosen by the exact item name, and finally adds stage and frontline adjustments. The
 * archetype sets are static and read-only, and every call shares them.
 */
namespace GalriVo.Core.ItemEngine;

public sealed record BootsEvaluation(
    double Bonus = 0,
    double Penalty = 0,
    IReadOnlyList<string>? Reasons = null,
    IReadOnlyList<string>? Warnings = null)
{
    /// <summary>
    /// Null positional lists become empty arrays, so callers can enumerate Reasons and Warnings
    /// without null checks.
    /// </summary>
    public IReadOnlyList<string> Reasons { get; init; } = Reasons ?? Array.Empty<string>();
    public IReadOnlyList<string> Warnings { get; init; } = Warnings ?? Array.Empty<string>();
}

public sealed class BootsAdvisor
{
    private static readonly IReadOnlySet<ChampionArchetype> AttackSpeedArchetypes =
        new HashSet<ChampionArchetype>
        {
            ChampionArchetype.Marksman,
            ChampionArchetype.Hybrid
        };

    private static readonly IReadOnlySet<ChampionArchetype> MagicDamageArchetypes =
        new HashSet<ChampionArchetype>
        {
            ChampionArchetype.ApMage,
            ChampionArchetype.ApAssassin,
            ChampionArchetype.ApBruiser
        };

    /// <summary>
    /// ApBruiser is also in MagicDamageArchetypes; each set is tested on its own, so one champion
    /// can match both.
    /// </summary>
    private static readonly IReadOnlySet<ChampionArchetype> FrontlineArchetypes =
        new HashSet<ChampionArchetype>
        {
            ChampionArchetype.Tank,
            ChampionArchetype.TankSupport,
            ChampionArchetype.AdBruiser,
            ChampionArchetype.ApBruiser
        };

    public BootsEvaluation Evaluate(
        ItemRecord item,
        string championName,
        ChampionArchetype archetype,
        BuildFamily buildFamily,
        ThreatAnalysis threats,
        BuildStage stage)
    {
        // Non-boots items return here with zero bonus and penalty, so the stage and frontline
        // adjustments below never reach them.
        if (!item.Boots) return new BootsEvaluation();

        var reasons = new List<string>();
        var warnings = new List<string>();
        double bonus = 0;
        double penalty = 0;

        // The weights sum to 1, so inputs in 0..1 already give a value in range, and Clamp only
        // guards inputs outside it. Example: PhysicalShare 0.6, AttackSpeedThreat 0.4 and
        // CriticalStrikeThreat 0.2 give 0.336 + 0.1 + 0.038 = 0.474.
        var physicalNeed = Clamp(0.56 * threats.PhysicalShare + 0.25 * threats.AttackSpeedThreat + 0.19 * threats.CriticalStrikeThreat);
        var magicNeed = Clamp(0.52 * threats.MagicShare + 0.48 * threats.CrowdControlThreat);
        // The larger of the two needs is used by offensive boots as a sign that defensive boots
        // should come first.
        var survivalNeed = Math.Max(physicalNeed, magicNeed);

        // String switch matching is exact and case-sensitive, so any boots whose name differs take
        // the default branch.
        switch (item.Name)
        {
            case "Plated Steelcaps":
                // With the sample physicalNeed of 0.474, this adds about 9.95. PhysicalShare 0.6
                // sets off neither the 0.62 nor the 0.42 threshold, and AttackSpeedThreat 0.4
                // stays under 0.50.
                bonus += 21 * physicalNeed;
                if (threats.PhysicalShare >= 0.62) { bonus += 8; reasons.Add(GalriVo.Core.Localization.Strings.T("bootsAdvisor.steelcapsGoodVsPhysical")); }
                if (threats.AttackSpeedThreat >= 0.50) { bonus += 6; reasons.Add(GalriVo.Core.Localization.Strings.T("bootsAdvisor.reduceAutoAttackValue")); }
                if (threats.PhysicalShare < 0.42) { penalty += 11; warnings.Add(GalriVo.Core.Localization.Strings.T("bootsAdvisor.notEnoughPhysicalDamage")); }
                break;
            case "Mercury's Treads":
                bonus += 22 * magicNeed;
                if (threats.CrowdControlThreat >= 0.52) { bonus += 9; reasons.Add(GalriVo.Core.Localization.Strings.T("bootsAdvisor.tenacityValuableVsCc")); }
                if (threats.MagicShare >= 0.54) { bonus += 6; reasons.Add(GalriVo.Core.Localization.Strings.T("bootsAdvisor.usefulMagicResistThisMatch")); }
                // The penalty applies only when crowd control and magic share are both low; either
                // one being high avoids it.
                if (threats.CrowdControlThreat < 0.35 && threats.MagicShare < 0.38) { penalty += 11; warnings.Add(GalriVo.Core.Localization.Strings.T("bootsAdvisor.notEnoughApOrCc")); }
                break;
            case "Berserker's Greaves":
                if (AttackSpeedArchetypes.Contains(archetype)) { bonus += 13; reasons.Add(GalriVo.Core.Localization.Strings.T("bootsAdvisor.attackSpeedSupportsSustainedDamage")); }
                if (buildFamily is BuildFamily.Crit or BuildFamily.OnHit or BuildFamily.Hybrid)
                {
                    bonus += 8;
                    reasons.Add(GalriVo.Core.Localization.Strings.T("bootsAdvisor.matchesOffensiveFamily"));
                }
                // The threshold here is 0.70, slightly below the 0.72 used for Sorcerer's Shoes.
                if (survivalNeed >= 0.70) { penalty += 13; warnings.Add(GalriVo.Core.Localization.Strings.T("bootsAdvisor.defensiveBootsHavePriority")); }
                break;
            case "Sorcerer's Shoes":
                if (MagicDamageArchetypes.Contains(archetype)) { bonus += 14; reasons.Add(GalriVo.Core.Localization.Strings.T("bootsAdvisor.magicPenIncreasesPressure")); }
                if (buildFamily is BuildFamily.ApBurst or BuildFamily.ApDps)
                {
                    bonus += 8;
                    reasons.Add(GalriVo.Core.Localization.Strings.T("bootsAdvisor.matchesApFamily"));
                }
                if (survivalNeed >= 0.72) { penalty += 12; warnings.Add(GalriVo.Core.Localization.Strings.T("bootsAdvisor.defensiveBootsSaferNow")); }
                break;
            case "Boots of Swiftness":
                // Champion names compare exactly. Miss Fortune gets the largest bonus and skips
                // the champion and archetype checks in the else branch.
                if (championName == "Miss Fortune")
                {
                    bonus += 18;
                    reasons.Add(GalriVo.Core.Localization.Strings.T("bootsAdvisor.partOfMissFortuneMobility"));
                }
                else
                {
                    if (championName is "Jhin" or "Senna" or "Ashe")
                    {
                        bonus += 8;
                        reasons.Add(GalriVo.Core.Localization.Strings.T("bootsAdvisor.mobilityHelpsPositioningKiting"));
                    }
                    else if (archetype is ChampionArchetype.AdAssassin or ChampionArchetype.TankSupport)
                    {
                        bonus += 5;
                        reasons.Add(GalriVo.Core.Localization.Strings.T("bootsAdvisor.mobilityHelpsRoamEngage"));
                    }
                }
                // This low-threat bonus applies to any champion and adds no reason entry.
                if (survivalNeed < 0.48) bonus += 4;
                break;
            case "Gluttonous Greaves":
                if (archetype is ChampionArchetype.Marksman or ChampionArchetype.AdBruiser or ChampionArchetype.ApBruiser)
                {
                    bonus += 8;
                    reasons.Add(GalriVo.Core.Localization.Strings.T("bootsAdvisor.sustainMatchesExtendedFighting"));
                }
                // The penalty is added silently, with no warning, when the item record lacks the
                // Sustain role.
                if (!item.Roles.Contains(ItemRole.Sustain)) penalty += 4;
                break;
            default:
                // Unlisted boots get a small flat bonus and no reasons or warnings.
                bonus += 1;
                break;
        }

        // Applies to every boots item: +3 bonus in the early stage, +2 penalty in the late stage,
        // and nothing in other stages.
        if (stage == BuildStage.Early) bonus += 3;
        else if (stage == BuildStage.Late) penalty += 2;
        // Inside "is", "or" combines patterns, so this needs a frontline archetype and one of the
        // two named defensive boots.
        if (FrontlineArchetypes.Contains(archetype) && item.Name is "Plated Steelcaps" or "Mercury's Treads") bonus += 4;

        // Both totals are non-negative and returned separately, not netted against each other.
        return new BootsEvaluation(bonus, penalty, reasons, warnings);
    }

    /// <summary>
    /// Limits a value to 0..1; for example, 1.3 becomes 1 and -0.2 becomes 0.
    /// </summary>
    private static double Clamp(double value) => Math.Max(0, Math.Min(1, value));
}
