using System.Text.Json;
using GalriVo.Core.Models;

namespace GalriVo.Data;

/// <summary>Downloads the latest Data Dragon champion.json and writes it as the new roster.</summary>
public sealed class DataEngineUpdater
{
    private readonly GalriVoDatabase _database;
    private readonly DataDragonDownloader _downloader;

    public DataEngineUpdater(GalriVoDatabase database, DataDragonDownloader downloader)
    {
        _database = database;
        _downloader = downloader;
    }

    /// <summary>
    /// Returns the Data Dragon version, the number of champions written and whether the stored
    /// roster came from another version before.
    /// </summary>
    public async Task<(string Version, int Champions, bool VersionChanged)> UpdateChampionsAsync(
        CancellationToken cancellationToken = default)
    {
        var version = await _downloader.GetLatestVersionAsync(cancellationToken);
        var json = await _downloader.GetChampionDataAsync(version, cancellationToken);
        // Parsing finishes before the database is touched, so a malformed download throws and the
        // stored roster stays as it was.
        var champions = ParseChampions(json, version);
        // Read before the replace. The first stored row stands for all, since ReplaceChampions
        // writes every row with one version. On an empty table previous is null, so VersionChanged
        // is true.
        var previous = _database.GetAllChampions().FirstOrDefault()?.DataDragonVersion;
        _database.ReplaceChampions(champions);
        return (version, champions.Count, previous != version);
    }

    private static List<RiotChampion> ParseChampions(JsonElement json, string version)
    {
        try
        {
            var champions = new List<RiotChampion>();
            foreach (var entry in json.GetProperty("data").EnumerateObject())
            {
                var champion = entry.Value;
                var info = champion.GetProperty("info");
                champions.Add(new RiotChampion(
                    int.Parse(champion.GetProperty("key").GetString()!),
                    champion.GetProperty("id").GetString()!,
                    champion.GetProperty("name").GetString()!,
                    Text(champion, "title"),
                    Text(champion, "blurb"),
                    Text(champion, "partype"),
                    champion.TryGetProperty("tags", out var tags) ? tags.EnumerateArray().Select(t => t.GetString()!).ToList() : [],
                    info.GetProperty("attack").GetInt32(),
                    info.GetProperty("defense").GetInt32(),
                    info.GetProperty("magic").GetInt32(),
                    info.GetProperty("difficulty").GetInt32(),
                    champion.GetProperty("image").GetProperty("full").GetString()!,
                    version));
            }
            // An empty "data" object throws, so an empty roster never replaces the stored one.
            return champions.Count > 0
                ? champions
                : throw new DataUpdateException("Data Dragon champion.json holds no champions.");
        }
        catch (Exception ex) when (ex is KeyNotFoundException or InvalidOperationException or FormatException
                                   or OverflowException or ArgumentException)
        {
            throw new DataUpdateException($"Data Dragon champion.json could not be read: {ex.Message}", ex);
        }
    }

    private static string Text(JsonElement element, string name) =>
        element.TryGetProperty(name, out var value) ? value.GetString() ?? "" : "";
}
