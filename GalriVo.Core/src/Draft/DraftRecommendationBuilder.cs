/*
 * Turns one recommender run into what a draft screen shows: general top picks, top owned picks, a
 * focused pick, up to four labelled alternatives and up to eight exclusions. Build calls Recommend
 * once, then reads LastContext and LastExclusions from the same recommender, so those must reflect
 * that call. Every section is cut from the single ranked list.
 */
namespace GalriVo.Core.Draft;

public static class DraftRecommendationBuilder
{
    public static DraftRecommendationSections Build(
        ChampionRecommender recommender,
        string role,
        IReadOnlyList<int> allyIds,
        IReadOnlyList<int> enemyIds,
        IReadOnlySet<int> bannedIds,
        IReadOnlySet<int> selectedIds,
        IEnumerable<int>? ownedChampionIds,
        int generalLimit = 3,
        int ownedLimit = 3,
        string patchVersion = "",
        string metaSource = "",
        int focusedChampionId = 0)
    {
        generalLimit = Math.Max(0, generalLimit);
        ownedLimit = Math.Max(0, ownedLimit);
        // Fetch enough candidates for the larger section, and at least one; for example,
        // CandidateCount 10 with both limits 3 fetches 10, and CandidateCount 0 with both limits 0
        // still fetches 1.
        var fetchLimit = Math.Max(1, Math.Max(recommender.CandidateCount, Math.Max(generalLimit, ownedLimit)));
        var (needs, ranked) = recommender.Recommend(role, allyIds, enemyIds, bannedIds, selectedIds, fetchLimit);
        var ownershipAvailable = ownedChampionIds is not null;
        // A null pool gives an empty set but sets OwnershipAvailable to false, so callers can tell
        // "no data" from "owns none". Ids of zero or less are dropped.
        var owned = (ownedChampionIds ?? [])
            .Where(id => id > 0)
            .ToHashSet();
        var context = recommender.LastContext;
        var alternatives = BuildAlternatives(ranked, owned);

        // Owned picks are filtered from the ranked list, so they keep rank order. Focused is null
        // when focusedChampionId is not in the ranked list.
        return new(
            needs,
            ranked.Take(generalLimit).ToList(),
            ranked.Where(value => owned.Contains(value.Champion.ChampionId))
                .Take(ownedLimit)
                .ToList(),
            ownershipAvailable,
            context.Confidence,
            context.KnownAllies,
            context.KnownEnemies,
            patchVersion.Length > 0 ? patchVersion : context.PatchVersion,
            metaSource.Length > 0 ? metaSource : context.MetaSource,
            ranked.FirstOrDefault(value => value.Champion.ChampionId == focusedChampionId),
            alternatives,
            recommender.LastExclusions.Take(8).ToList());
    }

    private static IReadOnlyList<DraftAlternative> BuildAlternatives(
        IReadOnlyList<ChampionRecommendation> ranked,
        IReadOnlySet<int> owned)
    {
        if (ranked.Count == 0)
            return [];

        var values = new List<DraftAlternative>();
        // Each category is kept at most once, so at most four alternatives result.
        void Add(string category, ChampionRecommendation value, string reason)
        {
            if (values.Any(existing => existing.Category == category))
                return;
            values.Add(new(category, value.Champion.Name, value.Score, reason));
        }

        static double Defensive(ChampionRecommendation value)
            => value.Champion.Frontline + value.Champion.Mobility + value.Champion.WaveClear;
        static double Tempo(ChampionRecommendation value)
            => value.Champion.EarlyGame + value.Champion.Engage + value.Champion.Mobility;
        static double Scaling(ChampionRecommendation value)
            => value.Champion.Scaling + value.Champion.Teamfight;

        // One champion may lead several categories. Ties keep ranked order because
        // OrderByDescending is stable.
        Add("Safe", ranked.OrderByDescending(Defensive).First(), "Most resilient blind-pick profile");
        Add("Aggressive", ranked.OrderByDescending(Tempo).First(), "Highest early pressure and playmaking");
        Add("Scaling", ranked.OrderByDescending(Scaling).First(), "Best late-game and teamfight ceiling");
        var comfort = ranked.FirstOrDefault(value => owned.Contains(value.Champion.ChampionId));
        if (comfort is not null)
            Add("Comfort", comfort, "Best-ranked champion from your owned pool");
        return values;
    }
}
