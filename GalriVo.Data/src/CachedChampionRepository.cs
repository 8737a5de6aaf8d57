using GalriVo.Core;
using GalriVo.Core.Models;

namespace GalriVo.Data;

/// <summary>
/// An in-memory snapshot of the champion database. Readers on any thread see one whole snapshot;
/// Refresh builds a new one and swaps it in.
/// </summary>
public sealed class CachedChampionRepository : IChampionRepository
{
    private sealed record Snapshot(
        IReadOnlyList<RiotChampion> All,
        IReadOnlyDictionary<int, RiotChampion> ById,
        IReadOnlyDictionary<string, RiotChampion> ByName);

    private readonly GalriVoDatabase _database;
    private volatile Snapshot _snapshot = null!;

    public CachedChampionRepository(GalriVoDatabase database)
    {
        _database = database;
        Refresh();
    }

    public void Refresh()
    {
        var all = _database.GetAllChampions();
        var byName = new Dictionary<string, RiotChampion>(StringComparer.OrdinalIgnoreCase);
        foreach (var champion in all)
        {
            byName.TryAdd(champion.InternalName, champion);
        }
        // Display names win over internal names, as in the database lookup.
        foreach (var champion in all)
        {
            byName[champion.Name] = champion;
        }
        _snapshot = new Snapshot(all, all.ToDictionary(c => c.ChampionId), byName);
    }

    public RiotChampion? GetChampion(int championId) =>
        _snapshot.ById.GetValueOrDefault(championId);

    public RiotChampion? GetChampionByName(string name) =>
        _snapshot.ByName.GetValueOrDefault(name);

    public IReadOnlyList<RiotChampion> GetAllChampions() => _snapshot.All;
}
