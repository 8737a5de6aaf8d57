/*
 * Decides whether a candidate item suits the current enemy threat profile, returning an allow
 * flag, a bonus, a penalty and localized reasons or warnings. The first matching rule wins.
 * Counter items such as anti-heal, anti-crit and anti-attack-speed are routed to banded helpers
 * that reject below a threshold, penalize a middle band, and above it give a bonus that grows with
 * the threat value. Specific defensive items are then checked by exact name, followed by a general
 * anti-tank rule, and anything unmatched gets a neutral decision.
 */
using GalriVo.Core.Localization;

namespace GalriVo.Core.ItemEngine;

public sealed class SituationalRuleEvaluator
{
    /// <summary>
    /// The name sets use the default case-sensitive comparer, so a name must match exactly. Items
    /// whose primary role already marks them as counters reach the same helpers without being
    /// listed here.
    /// </summary>
    private static readonly IReadOnlySet<string> AntiHealItems = new HashSet<string>
    {
        "Thornmail", "Mortal Reminder", "Morellonomicon", "Chempunk Chainsword"
    };

    private static readonly IReadOnlySet<string> AntiCritItems = new HashSet<string>
    {
        "Randuin's Omen"
    };

    private static readonly IReadOnlySet<string> AntiAttackSpeedItems = new HashSet<string>
    {
        "Frozen Heart"
    };

    public SituationalDecision Evaluate(
        ItemRecord item,
        ThreatAnalysis threats,
        BuildStage stage,
        ChampionArchetype archetype)
    {
        // An item in a name set is routed by that set even if its primary role differs, because
        // these checks run in this order before the role-specific ones.
        if (AntiHealItems.Contains(item.Name) || item.PrimaryRole == ItemRole.AntiHeal)
        {
            return AntiHeal(threats, stage);
        }

        if (AntiCritItems.Contains(item.Name) || item.PrimaryRole == ItemRole.AntiCrit)
        {
            return AntiCrit(threats, stage);
        }

        if (AntiAttackSpeedItems.Contains(item.Name) || item.PrimaryRole == ItemRole.AntiAttackSpeed)
        {
            return AntiAttackSpeed(threats, stage);
        }

        if (item.Name == "Mikael's Blessing")
        {
            // Below 0.34 crowd-control threat the item is rejected with the full 100 penalty.
            // Otherwise it is allowed with a bonus of 18 × threat, so 0.5 gives 9.
            if (threats.CrowdControlThreat < 0.34)
            {
                return new SituationalDecision(
                    false,
                    0,
                    100,
                    Reasons: null,
                    Warnings: [
                        Strings.T("situationalRules.mikaelNotNeeded")
                    ]);
            }

            return new SituationalDecision(
                true,
                18 * threats.CrowdControlThreat,
                0,
                Reasons: [
                    Strings.T("situationalRules.ccClearHasRealValue")
                ]);
        }

        // Rejection needs both low magic share and low burst. For example, a magic share of 0.25
        // with a burst of 0.6 still falls through to the later rules and ends neutral.
        if (item.Name is "Maw of Malmortius" or "Banshee's Veil" or "Kaenic Rookern" &&
            threats.MagicShare < 0.30 &&
            threats.BurstThreat < 0.50)
        {
            return new SituationalDecision(
                false,
                0,
                100,
                Reasons: null,
                Warnings: [
                    Strings.T("situationalRules.notEnoughMagicBurst")
                ]);
        }

        // Still allowed, but a flat 20 penalty applies in the Early stage unless burst is at least
        // 0.72.
        if (item.Name is "Guardian Angel" or "Zhonya's Hourglass" &&
            stage == BuildStage.Early &&
            threats.BurstThreat < 0.72)
        {
            return new SituationalDecision(
                true,
                0,
                20,
                Reasons: null,
                Warnings: [
                    Strings.T("situationalRules.survivalItemTooEarly")
                ]);
        }

        // Checks every role, not just PrimaryRole. The penalty is 15 in Early and 7 at any other
        // stage.
        if (item.Roles.Contains(ItemRole.AntiTank) && threats.FrontlineThreat < 0.25)
        {
            var penalty = stage == BuildStage.Early ? 15.0 : 7.0;
            return new SituationalDecision(
                true,
                0,
                penalty,
                Reasons: null,
                Warnings: [
                    Strings.T("situationalRules.frontlineNotDemandingAntiTank")
                ]);
        }

        // The neutral result has no bonus, no penalty and no text.
        return new SituationalDecision(
            true,
            0,
            0);
    }

    /// <summary>
    /// Three bands: below 0.24 rejects, 0.24 to under 0.40 allows with a penalty of 22 in Early or
    /// 12 otherwise, and 0.40 or more earns 22 * value. For example, 0.5 gives 11.
    /// </summary>
    private static SituationalDecision AntiHeal(ThreatAnalysis threats, BuildStage stage)
    {
        var value = threats.HealingThreat;
        if (value < 0.24)
        {
            return new SituationalDecision(
                false,
                0,
                100,
                Reasons: null,
                Warnings: [
                    Strings.T("situationalRules.notEnoughHealingForAntiHeal")
                ]);
        }

        if (value < 0.40)
        {
            return new SituationalDecision(
                true,
                0,
                stage == BuildStage.Early ? 22 : 12,
                Reasons: null,
                Warnings: [
                    Strings.T("situationalRules.healingOnlyModerate")
                ]);
        }

        return new SituationalDecision(
            true,
            22 * value,
            0,
            Reasons: [
                Strings.T("situationalRules.healingJustifiesAntiHeal")
            ]);
    }

    /// <summary>
    /// Mirrors the anti-heal bands, using crit threat. Below 0.27 the item is rejected. From 0.27
    /// up to 0.45 it takes a penalty of 18 in Early or 9 later. From 0.45 it earns 23 × value, so
    /// 0.6 gives 13.8.
    /// </summary>
    private static SituationalDecision AntiCrit(ThreatAnalysis threats, BuildStage stage)
    {
        var value = threats.CriticalStrikeThreat;
        if (value < 0.27)
        {
            return new SituationalDecision(
                false,
                0,
                100,
                Reasons: null,
                Warnings: [
                    Strings.T("situationalRules.notEnoughCritForRanduin")
                ]);
        }

        if (value < 0.45)
        {
            return new SituationalDecision(
                true,
                0,
                stage == BuildStage.Early ? 18 : 9,
                Reasons: null,
                Warnings: [
                    Strings.T("situationalRules.critNotMainProblemYet")
                ]);
        }

        return new SituationalDecision(
            true,
            23 * value,
            0,
            Reasons: [
                Strings.T("situationalRules.randuinAnswersCrit")
            ]);
    }

    /// <summary>
    /// Same shape as the anti-crit bands, with thresholds of 0.28 and 0.46 on attack-speed threat.
    /// For example, 0.5 earns 23 × 0.5 = 11.5.
    /// </summary>
    private static SituationalDecision AntiAttackSpeed(ThreatAnalysis threats, BuildStage stage)
    {
        var value = threats.AttackSpeedThreat;
        if (value < 0.28)
        {
            return new SituationalDecision(
                false,
                0,
                100,
                Reasons: null,
                Warnings: [
                    Strings.T("situationalRules.notEnoughAttackSpeedForFrozenHeart")
                ]);
        }

        if (value < 0.46)
        {
            return new SituationalDecision(
                true,
                0,
                stage == BuildStage.Early ? 18 : 9,
                Reasons: null,
                Warnings: [
                    Strings.T("situationalRules.attackSpeedNotDominantYet")
                ]);
        }

        return new SituationalDecision(
            true,
            23 * value,
            0,
            Reasons: [
                Strings.T("situationalRules.frozenHeartAnswersAttackSpeed")
            ]);
    }
}
