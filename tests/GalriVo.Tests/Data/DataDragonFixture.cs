/*
 * Shared by every test in the collection: one static site over the output folder's datadragon
 * files and one database filled by DataEngineUpdater and loaded into CachedChampionRepository,
 * both set up once in InitializeAsync and torn down in DisposeAsync.
 */
using GalriVo.Data;
using GalriVo.Stubs;
using Microsoft.AspNetCore.Builder;

namespace GalriVo.Tests.Data;

/// <summary>
/// Starts the Data Dragon stand-in and fills a fresh database from it the way the program's start
/// does, so the engine tests read the program's own CachedChampionRepository.
/// </summary>
public sealed class DataDragonFixture : IAsyncLifetime
{
    public static string Folder => Path.Combine(AppContext.BaseDirectory, "datadragon");

    private readonly string _temp = Directory.CreateTempSubdirectory("galrivo-data-").FullName;
    private WebApplication? _site;

    public DataDragonDownloader Downloader { get; private set; } = null!;
    public GalriVoDatabase Database { get; private set; } = null!;
    public CachedChampionRepository Champions { get; private set; } = null!;
    public string Version { get; private set; } = "";

    /// <summary>
    /// Each call gives a unique file in the fixture's temporary folder, so tests get separate
    /// databases that DisposeAsync removes with the folder.
    /// </summary>
    public string NewDatabasePath() => Path.Combine(_temp, Guid.NewGuid().ToString("N") + ".db");

    public async Task InitializeAsync()
    {
        _site = await StaticSiteStub.StartAsync(Folder);
        Downloader = new DataDragonDownloader(_site.Urls.First());
        Database = new GalriVoDatabase(NewDatabasePath());
        Database.Initialize();
        Champions = new CachedChampionRepository(Database);
        (Version, _, _) = await new DataEngineUpdater(Database, Downloader).UpdateChampionsAsync();
        // The cache is refreshed only after the update, because it does not pick up rows written
        // later on its own.
        Champions.Refresh();
    }

    public async Task DisposeAsync()
    {
        // The site is null if start-up stopped before it was assigned.
        if (_site is not null) await _site.DisposeAsync();
        Directory.Delete(_temp, recursive: true);
    }
}

[CollectionDefinition(Name)]
public sealed class DataDragonCollection : ICollectionFixture<DataDragonFixture>
{
    public const string Name = "Data Dragon stand-in";
}
