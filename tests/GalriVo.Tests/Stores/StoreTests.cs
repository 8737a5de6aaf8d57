/*
 * Checks the persistent stores under a per-test data root. It covers post-game history trimming,
 * deduplication and recovery from a corrupt file, favourites keyed by champion and role, moving
 * the legacy data folder, and patch statistics cached per patch. Report builds a fixed Ahri MID
 * report whose id, age, champion and result vary; PostGameTests reuses it through a static import.
 */
using GalriVo.Core;
using GalriVo.Core.CoachSuite;
using GalriVo.Core.Draft;
using GalriVo.Data;

namespace GalriVo.Tests.Stores;

[Collection("AppPaths")]
public sealed class StoreTests : DataRootTest
{
    /// <summary>
    /// A larger daysAgo gives an older timestamp. The NextGoal target 8 and Strengths ["farm"] are
    /// the values that the reload test reads back.
    /// </summary>
    internal static PostGameReport Report(string id, int daysAgo, string champion = "Ahri", string result = "WIN") =>
        new(id, DateTimeOffset.UtcNow.AddDays(-daysAgo), champion, "MID", 1800, 5, 2, 7, 210, 24, 7, 0.8, 60, 0.7,
            Result: result, QueueId: 420, Strengths: ["farm"], NextGoal: new NextMatchGoal("cs", "CS", "cs/min", 8, "up", 7));

    [Fact]
    public async Task HistoryKeepsTheNewestRecordsOnceEachAcrossReloads()
    {
        // With a limit of 3, live-1, lcu-2 and lcu-3 are stored and the repeated lcu-2 in the same
        // batch is dropped. The LOSS copy of lcu-3 then replaces the earlier one and lcu-4 is
        // added, which makes four ids. Only the newest three remain: lcu-2, lcu-3, lcu-4.
        var store = new PostGameHistoryStore(maximumRecords: 3);
        await store.AppendAsync(Report("live-1", 5));
        await store.AppendRangeAsync([Report("lcu-2", 4), Report("lcu-3", 3), Report("lcu-2", 4)]);
        await store.AppendRangeAsync([Report("lcu-3", 3, result: "LOSS"), Report("lcu-4", 1)]);

        var reloaded = await new PostGameHistoryStore(maximumRecords: 3).LoadAsync();
        Assert.Equal(["lcu-2", "lcu-3", "lcu-4"], reloaded.Select(value => value.ReportId));
        Assert.Equal("LOSS", reloaded[1].Result);
        Assert.Equal(8, reloaded[0].NextGoal.Target);
        Assert.Equal(["farm"], reloaded[0].Strengths);

        await store.ClearAsync();
        Assert.Empty(await new PostGameHistoryStore().LoadAsync());
    }

    [Fact]
    public async Task AGameReportedLiveIsNotAddedAgainByTheHistoryImport()
    {
        var store = new PostGameHistoryStore();
        // The live report and the imported lcu-7001 share MatchId 7001. The import is dropped and
        // the live entry keeps its Strengths, while 7002 is added.
        await store.AppendAsync(Report("live-1", 2) with { MatchId = "7001", Strengths = ["coach"] });
        await store.AppendRangeAsync([Report("lcu-7001", 2) with { MatchId = "7001" }, Report("lcu-7002", 1) with { MatchId = "7002" }]);

        var stored = await store.LoadAsync();
        Assert.Equal(["live-1", "lcu-7002"], stored.Select(value => value.ReportId));
        Assert.Equal(["coach"], stored[0].Strengths);
    }

    [Fact]
    public async Task ACorruptStoreFileReadsAsEmptyAndIsReplacedOnTheNextWrite()
    {
        // The unparsable file exists before any store call, so LoadAsync must return empty rather
        // than throw, and the next append writes over it.
        var path = AppPaths.In("history", "post_game_history.json");
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        await File.WriteAllTextAsync(path, "{ not json");
        var store = new PostGameHistoryStore();

        Assert.Empty(await store.LoadAsync());
        await store.AppendAsync(Report("live-1", 1));
        Assert.Single(await store.LoadAsync());
    }

    [Fact]
    public async Task AFavouriteIsStoredOncePerChampionAndRoleAndCanBeRemoved()
    {
        var store = new FavoriteChampionStore();
        await store.SetAsync("Ahri", "MID", true);
        // The padded name and the role spellings "middle" and "Mid" match the existing Ahri MID
        // entry, so only two entries exist and the false call removes the MID one.
        await store.SetAsync(" Ahri ", "middle", true);
        await store.SetAsync("Ahri", "SUPPORT", true);
        Assert.Equal(2, (await store.LoadAsync()).Count);

        await store.SetAsync("Ahri", "Mid", false);
        Assert.Equal([new FavoriteChampion("Ahri", "SUPPORT")], await new FavoriteChampionStore().LoadAsync());
    }

    [Fact]
    public void TheFormerDataFolderMovesIntoTheNewOneWithoutOverwritingIt()
    {
        // Both folders hold settings.json. The migration brings over the history file but keeps
        // the newer settings and removes the legacy folder. A second call returns false because
        // nothing is left to move.
        var legacy = AppPaths.LegacyDataRoot;
        Directory.CreateDirectory(Path.Combine(legacy, "history"));
        File.WriteAllText(Path.Combine(legacy, "history", "post_game_history.json"), "[]");
        File.WriteAllText(Path.Combine(legacy, "settings.json"), "old");
        Directory.CreateDirectory(AppPaths.DataRoot);
        File.WriteAllText(AppPaths.In("settings.json"), "new");

        Assert.True(AppPaths.MigrateLegacyDataFolder());
        Assert.Equal("[]", File.ReadAllText(AppPaths.In("history", "post_game_history.json")));
        Assert.Equal("new", File.ReadAllText(AppPaths.In("settings.json")));
        Assert.False(Directory.Exists(legacy));
        Assert.False(AppPaths.MigrateLegacyDataFolder());
    }

    private sealed class CountingProvider : IPatchMetaProvider
    {
        public int Calls;

        public Task<PatchMetaSnapshot?> FetchAsync(string patchKey, CancellationToken ct)
        {
            Calls++;
            return Task.FromResult<PatchMetaSnapshot?>(new PatchMetaSnapshot
            {
                Patch = patchKey,
                Source = "test",
                UpdatedAt = DateTimeOffset.UtcNow,
                Entries = [new ChampionPatchMeta(103, "Ahri", "MID", WinRate: 52, Tier: "S")],
            });
        }
    }

    [Fact]
    public async Task TheDisabledProviderLeavesDraftsWithoutStatistics()
    {
        var service = new PatchMetaService(new DisabledPatchMetaProvider());

        Assert.Null(await service.EnsureFreshAsync("15.3", ct: CancellationToken.None));
        var meta = await service.LoadAsync("15.3", CancellationToken.None);
        Assert.Contains(DraftDataHealth.Evaluate("15.3", meta, "MID", []), issue => issue.Code == "meta-missing");
    }

    [Fact]
    public async Task PatchStatisticsAreCachedPerPatchUntilTheyAge()
    {
        var provider = new CountingProvider();
        var service = new PatchMetaService(provider);

        // A full client version reads the same cache as "15.3". Before any fetch it is null; after
        // one fetch the long version is served with no second call. A service with the disabled
        // provider still reads the cached file, 15.4 stays empty, and a zero maxAge forces a new
        // fetch.
        Assert.Null(await service.LoadAsync("15.3.612.1234"));
        await service.EnsureFreshAsync("15.3");
        var cached = await service.EnsureFreshAsync("15.3.612.1234");
        Assert.Equal(1, provider.Calls);
        Assert.Equal(52, cached!.Get("Ahri", "mid")!.WinRate);
        Assert.Equal("15.3", (await new PatchMetaService(new DisabledPatchMetaProvider()).LoadAsync("15.3"))!.Patch);
        Assert.Null(await service.LoadAsync("15.4"));

        await service.EnsureFreshAsync("15.3", maxAge: TimeSpan.Zero);
        Assert.Equal(2, provider.Calls);
        Assert.NotNull(await new PatchMetaService(new DisabledPatchMetaProvider()).EnsureFreshAsync("15.3", TimeSpan.Zero));
    }
}
