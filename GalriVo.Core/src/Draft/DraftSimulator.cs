/*
 * Turns a draft request of champion names into ranked picks. Ally and enemy names are resolved to
 * ids, and names with no match are collected. A candidate pool is chosen, and a recommender ranks
 * picks for the normalized role, with every named champion excluded.
 */
using GalriVo.Core.Models;
using GalriVo.Core.Scoring;

namespace GalriVo.Core.Draft;

public sealed class DraftSimulator(ChampionProfileRepository profiles, IReadOnlyList<string>? championPool = null)
{
    public DraftSimulationResult Simulate(DraftSimulationRequest request)
    {
        List<string> unknown = [];
        List<int> allies = Resolve(request.Allies, unknown);
        List<int> enemies = Resolve(request.Enemies, unknown);
        string role = PatchMetaSnapshot.NormalizeRole(request.Role);
        // A pool passed to the constructor wins. Otherwise the role's own pool is used, and for an
        // unlisted role, all pools are merged with case-insensitive duplicates dropped.
        IReadOnlyList<string> pool = championPool ?? (ChampionPools.ByRole.TryGetValue(role, out IReadOnlyList<string>? value)
            ? value
            : ChampionPools.ByRole.Values.SelectMany(item => item).Distinct(StringComparer.OrdinalIgnoreCase).ToList());

        ChampionRecommender recommender = new(
            profiles,
            pool,
            runtimeContext: new DraftRuntimeContext(LaneOpponentKnown: enemies.Count > 0));
        // Named champions cannot be recommended. The limit is clamped, so 0 becomes 1 and 25
        // becomes 10.
        HashSet<int> used = [.. allies, .. enemies];
        (TeamNeeds needs, IReadOnlyList<ChampionRecommendation> top) =
            recommender.Recommend(role, allies, enemies, new HashSet<int>(), used, Math.Clamp(request.Limit, 1, 10));

        return new(needs, top, unknown.Distinct(StringComparer.OrdinalIgnoreCase).ToList());
    }

    /// <summary>
    /// Blank names are skipped and the rest are trimmed. Misses go to the unknown list and do not
    /// stop resolution.
    /// </summary>
    private List<int> Resolve(IEnumerable<string> names, ICollection<string> unknown)
    {
        List<int> ids = [];
        foreach (string name in names.Where(value => !string.IsNullOrWhiteSpace(value)))
        {
            string normalized = name.Trim();
            ChampionProfile? profile = profiles.GetByName(normalized);
            if (profile is null)
            {
                unknown.Add(normalized);
                continue;
            }
            ids.Add(profile.ChampionId);
        }
        return ids;
    }
}
