/*
 * Decides whether a game is League Classic or the modern game by checking evidence from strongest
 * to weakest and returning at the first that matches: a manual override from configuration, then
 * the queue ID, then the map ID, then marker phrases found anywhere in the JSON payloads, then
 * Classic-only item names, then modern champion names. If nothing matches, it returns the
 * configured safe fallback with low confidence. Queue and map IDs are read from fixed JSON paths,
 * and the free text is built by walking both payloads recursively.
 */
using System.Text.Json;
using GalriVo.Core.LiveGame;

namespace GalriVo.Core.ModeEngine;

/// <summary>Detectează rapid modul de joc curent: Clasic sau Modern.</summary>
public sealed class GameModeDetector
{
    private readonly ModeDetectionConfig _config;
    private readonly ClassicDataRepository _classicData;

    /// <summary>
    /// With no arguments, the configuration is loaded from its default file and the Classic data
    /// repository is built with a null argument.
    /// </summary>
    public GameModeDetector(ModeDetectionConfig? config = null, ClassicDataRepository? classicData = null)
    {
        _config = config ?? ModeDetectionConfig.Load();
        _classicData = classicData ?? new ClassicDataRepository(null);
    }

    /// <summary>
    /// Flattens every player's champion name and every item name into lists, then passes them with
    /// the game's raw JSON to Detect.
    /// </summary>
    public GameModeDetection DetectLiveGame(LiveGameSummary game,
        JsonElement? gameflowSession = null)
    {
        var championNames = game.Players.Select(p => p.ChampionName).ToList();
        var itemNames = game.Players.SelectMany(p => p.Items.Select(i => i.Name)).ToList();
        return Detect(game.RawData, gameflowSession, championNames, itemNames);
    }

    public GameModeDetection Detect(
        JsonElement? livePayload = null,
        JsonElement? gameflowSession = null,
        IReadOnlyList<string>? championNames = null,
        IReadOnlyList<string>? itemNames = null)
    {
        // Null lists are treated as empty, so the item and champion checks find no matches and
        // fall through.
        championNames ??= [];
        itemNames ??= [];

        // A recognised override wins over every other signal with confidence 1.0; the seventh
        // argument is true only on this path.
        if (_config.OverrideVariant is { } forcedVariant)
            return new GameModeDetection(
                forcedVariant,
                1.0,
                ["Mod ales manual în Knowledge/game_mode_config.json"],
                null,
                null,
                false,
                true);

        // Both IDs are extracted before any check, so every non-override result reports them,
        // including results decided by markers, items, champions or the fallback.
        var queueId = ExtractQueueId(gameflowSession);
        var mapId = ExtractMapId(gameflowSession, livePayload);
        // A configured queue ID scores 1.0, slightly above a configured map ID (0.98), and is
        // checked first.
        if (queueId is int q && _config.ClassicQueueIds.Contains(q))
            return new GameModeDetection(
                GameVariant.LeagueClassic,
                1.0,
                [$"Queue ID {q} este configurat ca League Classic"],
                queueId,
                mapId,
                false,
                false);
        if (mapId is int m && _config.ClassicMapIds.Contains(m))
            return new GameModeDetection(
                GameVariant.LeagueClassic,
                0.98,
                [$"Map ID {m} este configurat ca League Classic"],
                queueId,
                mapId,
                false,
                false);

        // Configuration phrases are tried before the repository's markers, and the first non-empty
        // phrase found as a substring decides the result; empty phrases are skipped because they
        // would match any text.
        var searchableText = CollectText(livePayload, gameflowSession);
        var explicitMarker = _config.ClassicMarkerPhrases
            .Concat(_classicData.ExplicitModeMarkers)
            .FirstOrDefault(marker => marker.Length > 0 && searchableText.Contains(marker));
        if (explicitMarker is not null)
            return new GameModeDetection(
                GameVariant.LeagueClassic,
                0.97,
                ["Marker explicit detectat: " + explicitMarker],
                queueId,
                mapId,
                false,
                false);

        // Names are trimmed, lowercased and deduplicated, then intersected with the Classic item
        // markers. Sorting makes the preview stable, and it shows at most three names. Because
        // items are checked before champions, a Classic item outranks a modern champion.
        var itemMatches = itemNames
            .Select(n => n.Trim().ToLowerInvariant())
            .Where(n => n.Length > 0)
            .ToHashSet()
            .Intersect(_classicData.ClassicItemMarkers)
            .OrderBy(s => s)
            .ToList();
        if (itemMatches.Count > 0)
        {
            var preview = string.Join(", ", itemMatches.Take(3));
            return new GameModeDetection(
                GameVariant.LeagueClassic,
                0.99,
                ["Item exclusiv Classic detectat: " + preview],
                queueId,
                mapId,
                false,
                false);
        }

        var championMatches = championNames
            .Select(n => n.Trim().ToLowerInvariant())
            .Where(n => n.Length > 0)
            .ToHashSet()
            .Intersect(_classicData.ModernChampionMarkers)
            .OrderBy(s => s)
            .ToList();
        if (championMatches.Count > 0)
        {
            var preview = string.Join(", ", championMatches.Take(3));
            return new GameModeDetection(
                GameVariant.Modern,
                0.99,
                ["Campion modern detectat: " + preview],
                queueId,
                mapId,
                false,
                false);
        }

        // The sixth argument is true only on this path. The confidence is 0.35 when the fallback
        // is Modern and 0.1 for any other variant.
        var safe = _config.SafeFallback;
        return new GameModeDetection(
            safe,
            safe == GameVariant.Modern ? 0.35 : 0.1,
            ["Nu există un marker explicit; este folosit fallback-ul sigur"],
            queueId,
            mapId,
            true,
            false);
    }

    private static string CollectText(params JsonElement?[] payloads)
    {
        var values = new List<string>();
        foreach (var payload in payloads)
        {
            // Null and Undefined payloads are skipped, so either payload can be absent.
            if (payload is not { ValueKind: not JsonValueKind.Undefined } value)
                continue;
            Collect(value, "", values);
        }
        return string.Join(" | ", values);
    }

    /// <summary>
    /// Flattens a JSON tree into lowercased scalar strings. Array items inherit the key of their
    /// parent property, so a gameMode array is filtered like a single value.
    /// </summary>
    private static void Collect(JsonElement value, string key, List<string> values)
    {
        switch (value.ValueKind)
        {
            case JsonValueKind.Object:
                foreach (var property in value.EnumerateObject())
                    Collect(property.Value, property.Name, values);
                break;
            case JsonValueKind.Array:
                foreach (var item in value.EnumerateArray())
                    Collect(item, key, values);
                break;
            case JsonValueKind.Undefined or JsonValueKind.Null:
                break;
            default:
                // A gameMode value of CLASSIC is left out of the searchable text, so that value
                // alone never counts toward a marker phrase.
                if (string.Equals(key, "gamemode", StringComparison.OrdinalIgnoreCase) &&
                    RawText(value).Trim().Equals("CLASSIC", StringComparison.OrdinalIgnoreCase))
                    break;
                var text = RawText(value).Trim().ToLowerInvariant();
                if (text.Length > 0) values.Add(text);
                break;
        }
    }

    /// <summary>
    /// Numbers keep their raw JSON text, and objects, arrays and null map to an empty string, which
    /// Collect then drops.
    /// </summary>
    private static string RawText(JsonElement value) => value.ValueKind switch
    {
        JsonValueKind.String => value.GetString() ?? "",
        JsonValueKind.Number => value.GetRawText(),
        JsonValueKind.True => "true",
        JsonValueKind.False => "false",
        _ => ""
    };

    /// <summary>
    /// Paths are tried in order, and the first that yields a non-negative integer wins. For
    /// example, with gameData.queue.id = -1 and gameData.queueId = 420, the first path is rejected
    /// and 420 is returned.
    /// </summary>
    private static int? ExtractQueueId(JsonElement? payload)
    {
        if (payload is not { ValueKind: JsonValueKind.Object } value) return null;
        string[][] paths =
        [
            ["gameData", "queue", "id"],
            ["gameData", "queueId"],
            ["queue", "id"],
            ["queueId"]
        ];
        foreach (var path in paths)
        {
            var queueId = ToNonNegativeInt(GetPath(value, path));
            if (queueId is not null) return queueId;
        }
        return null;
    }

    /// <summary>
    /// Gameflow paths are tried before live-payload paths. A source whose payload is not a JSON
    /// object is skipped without stopping the search.
    /// </summary>
    private static int? ExtractMapId(JsonElement? gameflowPayload, JsonElement? livePayload)
    {
        (JsonElement? Payload, string[] Path)[] sources =
        [
            (gameflowPayload, ["gameData", "map", "id"]),
            (gameflowPayload, ["gameData", "mapId"]),
            (gameflowPayload, ["map", "id"]),
            (livePayload, ["gameData", "mapNumber"]),
            (livePayload, ["gameData", "mapId"])
        ];
        foreach (var (payload, path) in sources)
        {
            if (payload is not { ValueKind: JsonValueKind.Object } value) continue;
            var mapId = ToNonNegativeInt(GetPath(value, path));
            if (mapId is not null) return mapId;
        }
        return null;
    }

    /// <summary>
    /// Returns null as soon as a step meets a non-object or a missing property; an empty path
    /// returns the payload itself.
    /// </summary>
    private static JsonElement? GetPath(JsonElement payload, string[] path)
    {
        var current = payload;
        foreach (var step in path)
        {
            if (current.ValueKind != JsonValueKind.Object ||
                !current.TryGetProperty(step, out var next))
                return null;
            current = next;
        }
        return current;
    }

    /// <summary>
    /// Accepts JSON numbers and numeric strings. For example, "12" gives 12, while "-3", "abc" and
    /// booleans give null.
    /// </summary>
    private static int? ToNonNegativeInt(JsonElement? value)
    {
        if (value is null) return null;
        var parsed = value.Value.ValueKind switch
        {
            JsonValueKind.String => int.TryParse(value.Value.GetString(), out var n) ? n : (int?)null,
            JsonValueKind.Number => value.Value.GetInt32(),
            _ => null
        };
        return parsed is >= 0 ? parsed : null;
    }
}
