/*
 * Runs the program's data path end to end: DataEngineUpdater downloads the roster from a local
 * static site through DataDragonDownloader into a GalriVoDatabase, and CachedChampionRepository
 * serves lookups once refreshed. The other tests show that a failed download or a failed database
 * write raises its own exception type and leaves the roster stored before it in place. Each test
 * takes a fresh database file from the shared fixture.
 */
using GalriVo.Core.Models;
using GalriVo.Data;
using GalriVo.Stubs;

namespace GalriVo.Tests.Data;

[Collection(DataDragonCollection.Name)]
public sealed class ChampionDataTests(DataDragonFixture fixture)
{
    /// <summary>
    /// Only the id and name vary between calls; the name also fills the second field and the image
    /// file name.
    /// </summary>
    private static RiotChampion Champion(int id, string name) =>
        new(id, name, name, "", "", "Mana", ["Mage"], 1, 2, 3, 4, name + ".png", "1.0.1");

    [Fact]
    public async Task StartUpdatesTheRosterAndTheCacheServesLookups()
    {
        await using var site = await StaticSiteStub.StartAsync(DataDragonFixture.Folder);
        var database = new GalriVoDatabase(fixture.NewDatabasePath());
        database.Initialize();
        var champions = new CachedChampionRepository(database);
        // The program's downloader takes its address from the setting.
        Environment.SetEnvironmentVariable("GALRIVO_DDRAGON_URL", site.Urls.First());
        var updater = new DataEngineUpdater(database, new DataDragonDownloader());
        // Cleared right after construction: the update below still reaches the site, so the
        // address is taken when the downloader is built, and no later test inherits the variable.
        Environment.SetEnvironmentVariable("GALRIVO_DDRAGON_URL", null);

        var (version, count, _) = await updater.UpdateChampionsAsync(cancellationToken: CancellationToken.None);
        // The repository keeps what it read before the update and changes only on Refresh.
        Assert.Empty(champions.GetAllChampions());
        champions.Refresh();

        Assert.Equal("15.24.1", version);
        Assert.Equal(count, database.CountChampions());
        Assert.Equal(count, champions.GetAllChampions().Count);
        var kaisa = champions.GetChampion(145)!;
        // Tags comes from the result because record equality compares a collection member by
        // reference; its contents are checked on the next line.
        Assert.Equal(new RiotChampion(145, "Kaisa", "Kai'Sa", "Daughter of the Void",
            "A hunter in a living Void suit that evolves as she fights.", "Mana", kaisa.Tags,
            8, 5, 3, 6, "Kaisa.png", "15.24.1"), kaisa);
        Assert.Equal(["Marksman"], kaisa.Tags);
        // Name lookups return the very cached instance and ignore case and the apostrophe; the
        // database lookup below also ignores case and the space in Lee Sin.
        Assert.Same(kaisa, champions.GetChampionByName("kai'sa"));
        Assert.Same(kaisa, champions.GetChampionByName("Kaisa"));
        Assert.Equal("Lee Sin", database.GetChampionByName("LEESIN")?.Name);
        Assert.Null(champions.GetChampionByName("Nobody"));
        Assert.Null(champions.GetChampion(9999));
    }

    [Fact]
    public async Task FailedUpdateKeepsTheCachedRosterAndRaisesDataUpdateException()
    {
        // Not under await using, because the site is shut down by hand further on to make the
        // second update fail.
        var site = await StaticSiteStub.StartAsync(DataDragonFixture.Folder);
        var database = new GalriVoDatabase(fixture.NewDatabasePath());
        database.Initialize();
        var champions = new CachedChampionRepository(database);
        var updater = new DataEngineUpdater(database, new DataDragonDownloader(site.Urls.First()));
        await updater.UpdateChampionsAsync();
        champions.Refresh();
        var before = database.CountChampions();
        await site.DisposeAsync();

        // With the site gone the update raises DataUpdateException, and the database and the
        // refreshed cache still hold the first roster.
        await Assert.ThrowsAsync<DataUpdateException>(() => updater.UpdateChampionsAsync());

        champions.Refresh();
        Assert.Equal(before, database.CountChampions());
        Assert.Equal("Jinx", champions.GetChampion(222)?.Name);
    }

    [Fact]
    public async Task DownloaderReportsStatusAndParseFailuresAsDataUpdateException()
    {
        // A site for version 9.1.1 with a champion missing its fields, a truncated item file and
        // an empty runes object.
        var broken = Directory.CreateTempSubdirectory("galrivo-dd-").FullName;
        Directory.CreateDirectory(Path.Combine(broken, "api"));
        Directory.CreateDirectory(Path.Combine(broken, "cdn", "9.1.1", "data", "en_US"));
        File.WriteAllText(Path.Combine(broken, "api", "versions.json"), "[\"9.1.1\"]");
        File.WriteAllText(Path.Combine(broken, "cdn", "9.1.1", "data", "en_US", "champion.json"), "{\"data\":{\"Ahri\":{\"id\":\"Ahri\"}}}");
        File.WriteAllText(Path.Combine(broken, "cdn", "9.1.1", "data", "en_US", "item.json"), "{\"data\":");
        File.WriteAllText(Path.Combine(broken, "cdn", "9.1.1", "data", "en_US", "runesReforged.json"), "{}");
        try
        {
            await using var site = await StaticSiteStub.StartAsync(broken);
            var downloader = new DataDragonDownloader(site.Urls.First());
            var database = new GalriVoDatabase(fixture.NewDatabasePath());
            database.Initialize();
            database.ReplaceChampions([Champion(1, "Annie")]);

            // An unknown version on the shared site is a status failure, the truncated item file
            // and the empty runes object are content failures, and the champion update over this
            // site fails too while the one stored champion stays.
            await Assert.ThrowsAsync<DataUpdateException>(() => fixture.Downloader.GetItemDataAsync("0.0.0"));
            await Assert.ThrowsAsync<DataUpdateException>(() => downloader.GetItemDataAsync("9.1.1"));
            await Assert.ThrowsAsync<DataUpdateException>(() => downloader.GetRunesDataAsync("9.1.1"));
            await Assert.ThrowsAsync<DataUpdateException>(() => new DataEngineUpdater(database, downloader).UpdateChampionsAsync());
            Assert.Equal("Annie", Assert.Single(database.GetAllChampions()).Name);
        }
        finally
        {
            Directory.Delete(broken, recursive: true);
        }
    }

    [Fact]
    public void DatabaseFailuresRaiseDatabaseExceptionAndKeepTheEarlierRoster()
    {
        var path = fixture.NewDatabasePath();
        var database = new GalriVoDatabase(path);
        database.Initialize();
        database.ReplaceChampions([Champion(1, "Annie"), Champion(2, "Olaf")]);

        // Two rows with id 3 fail the whole replacement and the earlier two champions stay, so the
        // write is all or nothing.
        Assert.Throws<DatabaseException>(() => database.ReplaceChampions([Champion(3, "Galio"), Champion(3, "Galio")]));
        Assert.Equal(["Annie", "Olaf"], database.GetAllChampions().Select(c => c.Name));

        // A folder path given as the database file makes Initialize fail with DatabaseException.
        Assert.Throws<DatabaseException>(() => new GalriVoDatabase(Path.GetDirectoryName(path)).Initialize());
    }
}
