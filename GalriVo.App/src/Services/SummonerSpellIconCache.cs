using System.Collections.Generic;

namespace GalriVo.App.Services;

/// <summary>
/// Caches Riot's summoner-spell icons for a game patch and resolves them by spell name,
/// preferring the local cached file and falling back to the remote URL.
/// </summary>
public sealed class SummonerSpellIconCache
{
    private readonly IconCache _cache;
    private Dictionary<string, string> _iconUrlByName = new(StringComparer.OrdinalIgnoreCase);

    public SummonerSpellIconCache(IconCache cache) => _cache = cache;

    public async Task SyncAsync(string patchVersion, CancellationToken ct = default)
    {
        // An empty patch is a no-op that keeps the icons already resolved.
        if (patchVersion.Length == 0) return;

        var entries = await Task.WhenAll(SummonerSpellIcons.Names.Select(async name =>
        {
            var remote = SummonerSpellIcons.RemoteUrl(name, patchVersion);
            var local = remote.Length == 0 ? "" : await _cache.GetLocalPathAsync(remote, ct);
            // An empty local path falls back to the remote URL, so values may be either form.
            return (name, Image: local.Length > 0 ? local : remote);
        }));
        var next = entries
            .Where(row => row.Image.Length > 0)
            .ToDictionary(row => row.name, row => row.Image, StringComparer.OrdinalIgnoreCase);
        // The map is replaced only when at least one spell resolved; otherwise the previous icons
        // stay.
        if (next.Count > 0) _iconUrlByName = next;
    }

    /// <summary>
    /// Returns "" before the first successful sync and for unknown names.
    /// </summary>
    public string IconUrl(string spellName) => _iconUrlByName.GetValueOrDefault(spellName, "");
}
