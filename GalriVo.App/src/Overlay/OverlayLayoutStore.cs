/*
 * Stores card positions as a two-level JSON object in the app data folder: resolution key, then
 * card id, then an object holding x and y. The file is read lazily into _cache on the first
 * Position or SavePosition call. After that only the cache is consulted, so later edits to the
 * file go unseen for the life of the instance. Each save rewrites the whole map.
 */
using System.IO;
using System.Text.Json;
using GalriVo.Core;

namespace GalriVo.App.Overlay;

/// <summary>
/// Persists where each draggable card sits, keyed by the window's resolution, so each resolution gets
/// its own entry.
/// </summary>
public sealed class OverlayLayoutStore
{
    /// <summary>
    /// Stays null until first use. The outer key is a resolution string such as "1920x1080"; the
    /// inner key is a card id.
    /// </summary>
    private System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, (int X, int Y)>>? _cache;

    public string Path { get; }

    public OverlayLayoutStore(string? path = null)
    {
        Path = path ?? DefaultPath();
    }

    public static string DefaultPath() => AppPaths.In("game_overlay_layout.json");

    private System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, (int X, int Y)>> Load()
    {
        var result = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, (int, int)>>();
        // A missing file yields an empty map, so every Position lookup returns null.
        if (!File.Exists(Path))
        {
            return result;
        }

        try
        {
            using var doc = JsonDocument.Parse(File.ReadAllText(Path));
            if (doc.RootElement.ValueKind != JsonValueKind.Object)
            {
                return result;
            }

            // Malformed parts are skipped, not fatal: non-object values at either level, and cards
            // lacking x or y.
            foreach (var resProp in doc.RootElement.EnumerateObject())
            {
                if (resProp.Value.ValueKind != JsonValueKind.Object)
                {
                    continue;
                }

                var cards = new System.Collections.Generic.Dictionary<string, (int, int)>();
                foreach (var cardProp in resProp.Value.EnumerateObject())
                {
                    if (cardProp.Value.ValueKind != JsonValueKind.Object)
                    {
                        continue;
                    }

                    if (cardProp.Value.TryGetProperty("x", out var x)
                        && cardProp.Value.TryGetProperty("y", out var y))
                    {
                        // GetInt32 throws InvalidOperationException or FormatException for
                        // non-integer values; the catch below turns those into an empty map too.
                        cards[cardProp.Name] = (x.GetInt32(), y.GetInt32());
                    }
                }

                // A resolution whose cards were all skipped still gets an empty entry.
                result[resProp.Name] = cards;
            }
        }
        catch (Exception ex) when (ex is IOException or JsonException or InvalidOperationException or FormatException)
        {
            // Any read or parse error discards everything gathered so far, so a single bad number
            // loses every stored position.
            return new System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, (int, int)>>();
        }

        return result;
    }

    public void SavePosition(string resolutionKey, string cardId, int x, int y)
    {
        var map = _cache ?? (_cache = Load());
        if (!map.TryGetValue(resolutionKey, out var cards))
        {
            cards = new System.Collections.Generic.Dictionary<string, (int, int)>();
            map[resolutionKey] = cards;
        }

        // Replaces any earlier position for the same card and resolution.
        cards[cardId] = (x, y);

        // Assumes Path has a directory part; the null-forgiving operator asserts that.
        Directory.CreateDirectory(System.IO.Path.GetDirectoryName(Path)!);
        // Rebuilds the tuples as plain "x"/"y" dictionaries so the written JSON has exactly the
        // shape Load reads back.
        var serializable = map.ToDictionary(
            r => r.Key,
            r => r.Value.ToDictionary(c => c.Key, c => new System.Collections.Generic.Dictionary<string, int> { ["x"] = c.Value.X, ["y"] = c.Value.Y }));
        // Writing to a temporary file and then moving it over Path means an interrupted write
        // never leaves a half-written layout file behind.
        var temp = Path + ".tmp";
        File.WriteAllText(temp, JsonSerializer.Serialize(serializable, new JsonSerializerOptions { WriteIndented = true }));
        File.Move(temp, Path, overwrite: true);
    }

    public System.Windows.Point? Position(string resolutionKey, string cardId)
    {
        var map = _cache ?? (_cache = Load());
        // Returns null when either the resolution or the card is absent.
        return map.TryGetValue(resolutionKey, out var cards)
               && cards.TryGetValue(cardId, out var pos)
            ? new System.Windows.Point(pos.X, pos.Y)
            : null;
    }
}
