using GalriVo.Core;
using GalriVo.Core.Draft;

namespace GalriVo.Data;

public sealed record FavoriteChampion(string ChampionName, string Role);

/// <summary>
/// Favourite champions per role, in favorite_champions.json. A champion and role pair is stored
/// once, compared the way PersonalDraftAnalyzer.Key compares them.
/// </summary>
public sealed class FavoriteChampionStore
{
    private readonly string _path = AppPaths.In("favorite_champions.json");

    public async Task<IReadOnlyList<FavoriteChampion>> LoadAsync(CancellationToken ct = default) =>
        await JsonListFile.ReadAsync<FavoriteChampion>(_path, ct);

    public Task SetAsync(string championName, string role, bool favorite, CancellationToken ct = default)
    {
        var key = PersonalDraftAnalyzer.Key(championName, role);
        return JsonListFile.UpdateAsync<FavoriteChampion>(_path, values =>
        {
            // Every stored entry that matches the key is dropped first. Setting a pair twice
            // leaves one entry, and unsetting an absent pair changes nothing.
            var kept = values
                .Where(value => !PersonalDraftAnalyzer.Key(value.ChampionName, value.Role).Equals(key, StringComparison.OrdinalIgnoreCase))
                .ToList();
            if (favorite)
            {
                // Stored trimmed. Lookups compare keys with OrdinalIgnoreCase, so the casing of
                // the last call is kept.
                kept.Add(new FavoriteChampion(championName.Trim(), role.Trim()));
            }

            return kept;
        }, ct);
    }
}
