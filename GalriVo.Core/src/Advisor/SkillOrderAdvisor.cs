/*
 * Chooses which ability should get the next skill point from the champion's current Q/W/E/R ranks.
 * Recommend loads the plan from SkillOrders, sums the ranks already spent, and then either reports
 * that every point is spent or asks ChooseNextKey for a key. ChooseNextKey tries the ultimate at
 * its unlock levels, then the plan's opening, then its priority order. CanRankBasic and
 * CanRankUltimate enforce the per-level rank caps.
 */
using GalriVo.Core.Localization;
namespace GalriVo.Core.Advisor;

public sealed class SkillOrderAdvisor
{
    private static readonly string[] BasicKeys = ["Q", "W", "E"];
    private static readonly int[] UltLevels = [6, 11, 16];

    public SkillRecommendation Recommend(
        string championName,
        string position,
        int championLevel,
        IReadOnlyList<AbilityState>? abilities = null)
    {
        var plan = SkillOrders.GetSkillPlan(championName, position);
        // Keys match in any letter case, and anything but Q/W/E/R is dropped; two entries for one
        // key would make ToDictionary throw.
        var abilityMap = (abilities ?? [])
            .Where(a => a.Key.ToUpperInvariant() is "Q" or "W" or "E" or "R")
            .ToDictionary(a => a.Key.ToUpperInvariant(), a => a);

        var levels = BasicKeys.Concat(["R"])
            .ToDictionary(key => key, key => abilityMap.TryGetValue(key, out var a) ? a.Level : 0);
        var actualPoints = levels.Values.Sum();
        var championLevelValue = Math.Max(0, championLevel);
        // Level 7 with 5 ranks taken gives 2 unspent points; more ranks than levels gives 0.
        var pointsToAllocate = Math.Max(0, championLevelValue - actualPoints);

        // Dacă toate cele 4 abilități sunt la maxim, NU mai cerem puncte noi.
        if (actualPoints >= 18 || BasicKeys.All(key => levels[key] >= 5) && levels["R"] >= 3)
        {
            return new SkillRecommendation(
                championName,
                null,
                null,
                false,
                pointsToAllocate,
                plan.Priority,
                Strings.T("skillOrder.allPointsSpent"),
                plan.Note);
        }

        // The target is the level after the ranks already spent, not the champion level: ranks Q2
        // W1 E1 give target 5.
        var targetLevel = Math.Min(18, actualPoints + 1);
        var nextKey = ChooseNextKey(targetLevel, levels, plan.Opening, plan.Priority);
        var nextName = abilityMap.TryGetValue(nextKey, out var ability) && !string.IsNullOrEmpty(ability.Name)
            ? ability.Name
            : nextKey;

        var reason = pointsToAllocate > 0
            ? Strings.T("skillOrder.pointsAvailable", pointsToAllocate, nextKey)
            : nextKey == "R"
                ? Strings.T("skillOrder.ultimatePriority", targetLevel)
                : Strings.T("skillOrder.followsOrder", plan.MaxOrderText);

        return new SkillRecommendation(
            championName,
            nextKey,
            nextName,
            pointsToAllocate > 0,
            pointsToAllocate,
            plan.Priority,
            reason,
            plan.Note);
    }

    private static string ChooseNextKey(
        int targetLevel,
        IReadOnlyDictionary<string, int> levels,
        IReadOnlyList<string> opening,
        (string First, string Second, string Third) priority)
    {
        if (UltLevels.Contains(targetLevel) && CanRankUltimate(targetLevel, levels["R"]))
            return "R";

        // Every SkillOrders entry has a three-step opening, so for those plans this step covers
        // only the first three points.
        var openingIndex = targetLevel - 1;
        if (openingIndex >= 0 && openingIndex < opening.Count)
        {
            var key = opening[openingIndex].ToUpperInvariant();
            if (CanRankBasic(key, targetLevel, levels))
                return key;
        }

        foreach (var priorityKey in new[] { priority.First, priority.Second, priority.Third })
        {
            var key = priorityKey.ToUpperInvariant();
            if (CanRankBasic(key, targetLevel, levels))
                return key;
        }

        if (CanRankUltimate(targetLevel, levels["R"]))
            return "R";

        // Reached when neither a basic from the priority list nor the ultimate may rank; the
        // lowest-ranked basic wins, with ties going to Q, then W, then E because OrderBy is
        // stable.
        return BasicKeys.OrderBy(key => levels[key]).First();
    }

    private static bool CanRankBasic(string key, int championLevel, IReadOnlyDictionary<string, int> levels)
    {
        if (!BasicKeys.Contains(key))
            return false;

        // The cap is half the level rounded up, capped at 5: level 1 allows 1, level 4 allows 2,
        // and level 9 and above allow 5.
        var basicCap = Math.Min(5, (championLevel + 1) / 2);
        return levels[key] < basicCap;
    }

    private static bool CanRankUltimate(int championLevel, int currentRank)
    {
        // Level 11 has passed 6 and 11, so 2 ranks are allowed; level 5 allows none.
        var allowedRanks = UltLevels.Count(level => championLevel >= level);
        return currentRank < Math.Min(3, allowedRanks);
    }
}
