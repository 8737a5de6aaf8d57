/*
 * Runs a finished game through the post-game chain. PostGameAnalyzer builds a report from a live
 * summary, PostGameEnricher fills it from the client's summoner, ranked, match-history and version
 * calls, and PostGameHistoryAnalyzer compares it with three seeded reports before the store
 * appends it. The client is found through a lockfile whose path is set in an environment variable,
 * and GameClientStub answers it from scenario.json.
 */
using GalriVo.Core.CoachSuite;
using GalriVo.Core.LiveGame;
using GalriVo.Data;
using GalriVo.LeagueClient;
using GalriVo.Stubs;
using static GalriVo.Tests.Stores.StoreTests;

namespace GalriVo.Tests.Stores;

/// <summary>The AppPaths collection runs alone, so the stand-in's fixed Live Client port is free.</summary>
[Collection("AppPaths")]
public sealed class PostGameTests : DataRootTest
{
    [Fact]
    public async Task AFinishedGameIsEnrichedFromTheClientComparedWithTheHistoryAndStored()
    {
        var store = new PostGameHistoryStore();
        await store.AppendRangeAsync([Report("lcu-1", 3), Report("lcu-2", 2), Report("lcu-3", 1)]);
        // The lockfile sits in the per-test temp folder beside the data root, so DataRootTest's
        // Dispose deletes it with the rest.
        var lockfile = Path.Combine(Path.GetDirectoryName(Environment.GetEnvironmentVariable("GALRIVO_DATA_ROOT"))!, "lockfile");
        Environment.SetEnvironmentVariable(LeagueClientDiscovery.LockfileVariable, lockfile);
        await using var stub = await GameClientStub.StartAsync(Path.Combine(AppContext.BaseDirectory, "scenario.json"), lockfile);
        var local = new LivePlayerSummary("Player", "Player#EUW", "Ahri", "ORDER", 16, "MIDDLE", false, false, 0, new LiveScoreSummary(6, 2, 8, 170, 20), []);

        var report = new PostGameAnalyzer().Analyze(new LiveGameSummary(1500, null, [local], default), local);
        using var client = new GalriVo.LeagueClient.LeagueClient(LeagueClientDiscovery.Find()!);
        var enriched = new PostGameEnricher().Enrich(
            report,
            await client.GetCurrentSummonerAsync(),
            await client.GetCurrentRankedStatsAsync(),
            await client.GetRecentMatchHistoryAsync(20),
            await client.GetClientVersionAsync());
        var compared = new PostGameHistoryAnalyzer().AddComparison(enriched, await store.LoadAsync());
        await store.AppendAsync(compared);

        Assert.True(compared.OfficialData);
        Assert.Equal(("7001", "WIN", 420, "GOLD", "II", 188), (compared.MatchId, compared.Result, compared.QueueId, compared.Tier, compared.Division, compared.CreepScore));
        // Scope champion_role_queue with sample size 3 means that all three seeded Ahri reports,
        // all in queue 420, counted toward the comparison.
        Assert.Equal(("champion_role_queue", 3), (compared.Comparison.Scope, compared.Comparison.SampleSize));
        var stored = await new PostGameHistoryStore().LoadAsync();
        Assert.Equal(4, stored.Count);
        Assert.Equal(compared.ReportId, stored[^1].ReportId);
        // The expected delta is the enriched 188 creep score over 25 minutes, which is 7.52 per
        // minute, minus the 7 from history, giving 0.52 within three decimals.
        Assert.Equal(188 / 25d - 7, stored[^1].Comparison.CsPerMinuteDelta, 3);
    }
}
