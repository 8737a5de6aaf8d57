using System.Collections.Generic;
using System.Text.Json;

namespace GalriVo.App.Services;

/// <summary>
/// Resolves Riot rune and rune-tree icon URLs from Data Dragon's runesReforged.json and serves
/// them from the local icon cache, falling back to the remote URL when no local file is available.
/// Tree order is the dataset's own.
/// </summary>
public sealed class RuneIconCatalog
{
    private const string BaseImageUrl = "https://ddragon.leagueoflegends.com/cdn/img/";

    private Dictionary<string, RuneTreeIcons> _trees = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>True once the catalog holds resolved rune icons.</summary>
    public bool Validated => _trees.Count > 0;

    /// <summary>The icon set for a rune tree, or null (the reader hides the icons).</summary>
    public RuneTreeIcons? Tree(string name) => _trees.GetValueOrDefault(name);

    /// <summary>
    /// Resolves every tree/rune icon URL in the payload and warms the local cache with them.
    /// Anything unavailable keeps its remote URL.
    /// </summary>
    public async Task SyncAsync(JsonElement payload, IconCache cache, CancellationToken ct = default)
    {
        // A payload that is not an array leaves the current catalog as it is.
        if (payload.ValueKind != JsonValueKind.Array) return;

        // Dataset: Data Dragon's runesReforged.json. Each tree has a `name`, an `icon` path
        // relative to BaseImageUrl, and `slots` — an ordered list of slots, each a `runes` array of
        // { name, icon }.
        var trees = new List<(string Name, string? IconUrl, List<List<(string Name, string Url)>> Rows)>();
        foreach (var treeJson in payload.EnumerateArray())
        {
            if (treeJson.ValueKind != JsonValueKind.Object) continue;
            // A tree without a string name cannot be looked up, so it is skipped entirely.
            if (GetString(treeJson, "name") is not { } name) continue;

            var rows = new List<List<(string Name, string Url)>>();
            if (treeJson.TryGetProperty("slots", out var slots) && slots.ValueKind == JsonValueKind.Array)
            {
                foreach (var slot in slots.EnumerateArray())
                {
                    if (!slot.TryGetProperty("runes", out var runes) || runes.ValueKind != JsonValueKind.Array)
                        continue;
                    var row = new List<(string Name, string Url)>();
                    foreach (var rune in runes.EnumerateArray())
                    {
                        var runeName = GetString(rune, "name");
                        var icon = GetString(rune, "icon");
                        // Runes missing a name or icon are dropped. A slot left empty is dropped
                        // too, so row indices can differ from the dataset's slot indices.
                        if (runeName is { } && icon is { })
                            row.Add((runeName, BaseImageUrl + icon));
                    }
                    if (row.Count > 0) rows.Add(row);
                }
            }
            // A tree with no usable rows is skipped even if it has its own icon.
            if (rows.Count > 0)
            {
                var icon = GetString(treeJson, "icon");
                trees.Add((name, icon is null ? null : BaseImageUrl + icon, rows));
            }
        }
        // Nothing usable keeps the previous catalog, so a bad payload never clears Validated.
        if (trees.Count == 0) return;

        // A missing tree icon becomes "" and is filtered out here. Distinct fetches a shared URL
        // once and keeps the ToDictionary in DownloadAllAsync free of duplicate keys.
        var localByRemote = await DownloadAllAsync(
            trees
                .SelectMany(tree =>
                    (tree.Rows.SelectMany(row => row.Select(option => option.Url))).Append(tree.IconUrl ?? ""))
                .Where(url => url.Length > 0)
                .Distinct()
                .ToList(),
            cache,
            ct);

        var resolved = new Dictionary<string, RuneTreeIcons>(StringComparer.OrdinalIgnoreCase);
        foreach (var tree in trees)
        {
            var resolvedRows = tree.Rows
                .Select(row => row
                    .Select(option => new RuneIconOption(option.Name, Resolve(option.Url, localByRemote)))
                    .ToList())
                .ToList();
            // A tree without an icon gets "" rather than null.
            var resolvedIcon = tree.IconUrl is null ? "" : Resolve(tree.IconUrl, localByRemote);
            // Names compare case-insensitively, so a later tree whose name differs only in case
            // replaces an earlier one.
            resolved[tree.Name] = new RuneTreeIcons(
                tree.Name,
                resolvedIcon,
                resolvedRows);
        }
        // The whole map is swapped in one assignment, so readers never see a half-built catalog.
        _trees = resolved;
    }

    /// <summary>Concurrent cache warm-up returning a remote-URL → local-path map.</summary>
    private static async Task<Dictionary<string, string>> DownloadAllAsync(
        IReadOnlyList<string> remoteUrls,
        IconCache cache,
        CancellationToken ct)
    {
        // All downloads start at once. If any one faults or is cancelled, WhenAll throws, and
        // SyncAsync exits before _trees is replaced.
        var pairs = await Task.WhenAll(remoteUrls.Select(async url =>
        {
            var local = await cache.GetLocalPathAsync(url, ct);
            return (url, local);
        }));
        return pairs.ToDictionary(r => r.url, r => r.local);
    }

    /// <summary>The cached local path when present, else the remote URL.</summary>
    private static string Resolve(string remoteUrl, IReadOnlyDictionary<string, string> localByRemote) =>
        localByRemote.TryGetValue(remoteUrl, out var local) && local.Length > 0 ? local : remoteUrl;

    private static string? GetString(JsonElement element, string property) =>
        element.TryGetProperty(property, out var child) && child.ValueKind == JsonValueKind.String
            ? child.GetString()
            : null;
}
