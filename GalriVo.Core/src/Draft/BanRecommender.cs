/*
 * Ranks champions worth banning for a player in a given role, so that threats to the player's own
 * picks and to the allied draft rise to the top. Candidates come from three sources: the role's
 * own pool, names that recur across role pools, and champions with a high patch ban rate. Each
 * candidate gets a base score and then additive bonuses from patch data, counter knowledge, ally
 * weaknesses and role flexibility. Each bonus also records a reason, and the best-scoring few are
 * returned. The optional patch snapshot only adds bonuses, so the recommender still works without
 * one.
 */
using GalriVo.Core.Knowledge;
using GalriVo.Core.Models;

namespace GalriVo.Core.Draft;

public sealed record BanRecommendation(int ChampionId, string ChampionName, double Score, IReadOnlyList<string> Reasons);

public sealed class BanRecommender
{
    private readonly ChampionProfileRepository _profiles;
    private readonly PatchMetaSnapshot? _patchMeta;

    public BanRecommender(ChampionProfileRepository profiles, PatchMetaSnapshot? patchMeta = null)
    {
        _profiles = profiles;
        _patchMeta = patchMeta;
    }

    public IReadOnlyList<BanRecommendation> Recommend(
        string role,
        IReadOnlyList<ChampionProfile> allies,
        IReadOnlyList<ChampionRecommendation> preferredPicks,
        IReadOnlySet<int> unavailableIds,
        int limit = 3)
    {
        var normalizedRole = PatchMetaSnapshot.NormalizeRole(role);
        // Roles are normalized before lookup, and a role with no pool yields an empty list rather
        // than falling back to other pools.
        if (!ChampionPools.ByRole.TryGetValue(normalizedRole, out var primaryPool))
        {
            return Array.Empty<BanRecommendation>();
        }

        // With no allies both averages default to 5, which fails the later "< 5" checks, so an
        // empty draft never earns the peel or frontline bonuses.
        var averageFrontline = allies.Count == 0 ? 5 : allies.Average(value => value.Frontline);
        var averagePeel = allies.Count == 0 ? 5 : allies.Average(value => value.Peel);
        var counterKnowledge = KnowledgeBase.Default;
        // Names appearing at least twice across all role pools are added as flex candidates, and
        // patch entries with a ban rate of 10 or more are added too. A null ban rate does not meet
        // that test. Duplicates are removed without regard to case.
        var candidateNames = primaryPool
            .Concat(ChampionPools.ByRole.Values
                .SelectMany(pool => pool)
                .GroupBy(name => name, StringComparer.OrdinalIgnoreCase)
                .Where(group => group.Count() >= 2)
                .Select(group => group.Key))
            .Concat(_patchMeta?.Entries.Where(value => value.BanRate >= 10).Select(value => value.ChampionName) ?? [])
            .Distinct(StringComparer.OrdinalIgnoreCase);

        var scored = new List<BanRecommendation>();
        foreach (var name in candidateNames)
        {
            var profile = _profiles.GetByName(name);
            // Names without a profile and champions already banned or picked are dropped before
            // any scoring.
            if (profile is null || unavailableIds.Contains(profile.ChampionId))
            {
                continue;
            }
            var inPrimaryPool = primaryPool.Contains(name, StringComparer.OrdinalIgnoreCase);
            // Off-role candidates start almost 12 points lower and must earn a reason later or
            // they are skipped.
            var score = inPrimaryPool ? 25.0 : 13.0;
            var reasons = new List<string>();
            // The role-specific patch entry is preferred. Otherwise the candidate's strongest
            // entry in any role is used, ranked by ban rate plus its positive score adjustment.
            var patch = _patchMeta?.Get(name, normalizedRole) ?? _patchMeta?.Entries
                .Where(value => value.ChampionName.Equals(name, StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(value => (value.BanRate ?? 0) + Math.Max(0, value.ScoreAdjustment))
                .FirstOrDefault();
            if (patch is not null)
            {
                score += Math.Max(0, patch.ScoreAdjustment) * 1.5;
                // The ban-rate bonus is capped at 14. For example, an adjustment of 4 and a ban
                // rate of 20 add 6 + min(14, 9) = 15.
                score += Math.Min(14, (patch.BanRate ?? 0) * 0.45);
                if ((patch.BanRate ?? 0) >= 8)
                {
                    reasons.Add("High " + patch.Role + " ban pressure on this patch");
                }
                if ((patch.WinRate ?? 0) >= 51.5)
                {
                    reasons.Add($"Strong patch win rate ({patch.WinRate:0.0}%)");
                }
            }

            // Only the first three preferred picks are checked. Each pick the candidate counters
            // adds pressure × 2.2 and its own reason.
            foreach (var pick in preferredPicks.Take(3))
            {
                if (counterKnowledge.Counters.TryGetValue(pick.Champion.Name, out var counters)
                    && counters.TryGetValue(name, out var pressure))
                {
                    score += pressure * 2.2;
                    reasons.Add("Direct threat to " + pick.Champion.Name);
                }
            }

            if (averagePeel < 5 && profile.Mobility >= 7)
            {
                // A mobility of 9 against low peel adds (9 − 5) × 1.4 = 5.6.
                score += (profile.Mobility - 5) * 1.4;
                reasons.Add("Your current draft has limited peel against this threat");
            }

            if (averageFrontline < 5 && profile.Engage >= 7)
            {
                score += (profile.Engage - 5) * 1.3;
                reasons.Add("Punishes a draft with limited frontline");
            }

            var roleCoverage = ChampionPools.ByRole.Count(pair =>
                pair.Value.Contains(name, StringComparer.OrdinalIgnoreCase));
            // The bonus is capped at 6: three roles give 4.5, and four or more give 6.
            if (roleCoverage >= 3)
            {
                score += Math.Min(6, roleCoverage * 1.5);
                reasons.Add($"Flexible across {roleCoverage} roles and difficult to read in draft");
            }

            // This check must run before the fallback reason below is added, or off-role
            // candidates would never be skipped.
            if (!inPrimaryPool && reasons.Count == 0)
            {
                continue;
            }

            // Profile stats are added only for candidates that survived the filter, so they
            // separate champions with similar situational scores.
            score += profile.EarlyGame * 0.35 + profile.Teamfight * 0.25 + profile.CrowdControl * 0.20;
            if (reasons.Count == 0)
            {
                reasons.Add("High-impact role threat for the current draft");
            }

            scored.Add(new BanRecommendation(
                profile.ChampionId,
                profile.Name,
                Math.Clamp(score, 0, 100),
                reasons.Distinct().Take(3).ToList()));
        }

        // Equal scores are ordered by name. A limit of zero or less still returns one
        // recommendation.
        return scored
            .OrderByDescending(value => value.Score)
            .ThenBy(value => value.ChampionName)
            .Take(Math.Max(1, limit))
            .ToList();
    }
}
