/*
 * Checks that stored recommendation feedback and a stored favourite reach the recommender.
 * NextDraftAsync rebuilds the mid-lane recommendations from the stores. The test builds once,
 * writes two dislikes for Ahri and a favourite Lux, builds again and compares the two scores. It
 * shares the AppPaths collection so that no parallel test changes the data root that DataRootTest
 * sets.
 */
using GalriVo.Core;
using GalriVo.Core.Draft;
using GalriVo.Core.Localization;
using GalriVo.Data;
using GalriVo.Tests.Data;

namespace GalriVo.Tests.Stores;

[Collection("AppPaths")]
public sealed class DraftFeedbackTests(DataDragonFixture fixture) : DataRootTest
{
    /// <summary>The next draft as ChampSelectPollingService builds it: stores read once, then the recommender.</summary>
    private async Task<IReadOnlyList<ChampionRecommendation>> NextDraftAsync()
    {
        // New store instances are read on every call, so the second build reflects what the test
        // wrote through other instances.
        var feedback = new RecommendationFeedbackAnalyzer().Analyze(await new RecommendationFeedbackStore().LoadAsync());
        var favorites = (await new FavoriteChampionStore().LoadAsync())
            .Select(value => PersonalDraftAnalyzer.Key(value.ChampionName, value.Role))
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
        var profiles = new ChampionProfileRepository(fixture.Champions);
        // The pool keeps only MID names that have a profile. Score looks up Ahri and Lux with
        // Single, so both must be in this pool and in the returned recommendations, or the test
        // throws instead of failing an assertion.
        var pool = ChampionPools.ByRole["MID"].Where(name => profiles.GetByName(name) is not null).ToList();
        var context = new DraftRuntimeContext(FeedbackBias: feedback, FavoriteChampionRoles: favorites);
        return new ChampionRecommender(profiles, pool, null, "15.3", context)
            .Recommend("MID", [], [], new HashSet<int>(), new HashSet<int>(), pool.Count).Recommendations;
    }

    [Fact]
    public async Task FeedbackAndAFavouriteChangeTheNextDraftsRecommendations()
    {
        var before = await NextDraftAsync();
        var feedback = new RecommendationFeedbackStore();
        await feedback.AppendAsync(new RecommendationFeedback("Ahri", "MID", "dont_play", DateTimeOffset.UtcNow));
        await feedback.AppendAsync(new RecommendationFeedback("Ahri", "middle", "not_for_me", DateTimeOffset.UtcNow));
        await new FavoriteChampionStore().SetAsync("Lux", "MID", true);

        var after = await NextDraftAsync();

        double Score(IReadOnlyList<ChampionRecommendation> list, string name) => list.Single(value => value.Champion.Name == name).Score;
        Assert.True(Score(after, "Ahri") < Score(before, "Ahri"));
        Assert.True(Score(after, "Lux") > Score(before, "Lux"));
        // Besides the higher score, Lux must carry the favoriteComfort reason in the current
        // language.
        Assert.Contains(Strings.T("draft.favoriteComfort"), after.Single(value => value.Champion.Name == "Lux").Reasons);
    }
}
