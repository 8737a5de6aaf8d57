/*
 * Holds the mode-detection settings and loads them from a JSON file, filling every missing or
 * malformed part with defaults. Its OverrideVariant property turns the free-text override into a
 * variant, or null for automatic detection.
 */
using System.Text.Json;

namespace GalriVo.Core.ModeEngine;

public sealed record ModeDetectionConfig(
    string Override = "auto",
    IReadOnlyList<int>? ClassicQueueIds = null,
    IReadOnlyList<int>? ClassicMapIds = null,
    IReadOnlyList<string>? ClassicMarkerPhrases = null,
    GameVariant SafeFallback = GameVariant.Modern)
{
    private static readonly IReadOnlyList<string> DefaultMarkerPhrases =
    [
        "league classic", "league of legends classic", "classic rift",
        "classic draft", "lol classic"
    ];

    /// <summary>
    /// Each list property replaces a null constructor argument with a default, so readers never see
    /// null.
    /// </summary>
    public IReadOnlyList<int> ClassicQueueIds { get; init; } = ClassicQueueIds ?? [];

    public IReadOnlyList<int> ClassicMapIds { get; init; } = ClassicMapIds ?? [];

    public IReadOnlyList<string> ClassicMarkerPhrases { get; init; } = ClassicMarkerPhrases ?? DefaultMarkerPhrases;

    /// <summary>
    /// The value is trimmed and lowercased before matching, so " Classic " forces LeagueClassic.
    /// "auto" and any unrecognised text give null, which leaves detection automatic.
    /// </summary>
    public GameVariant? OverrideVariant => Override.Trim().ToLowerInvariant() switch
    {
        "classic" or "league_classic" or "league classic" => GameVariant.LeagueClassic,
        "modern" or "current" or "league modern" => GameVariant.Modern,
        _ => null
    };

    public static ModeDetectionConfig Load(string? path = null)
    {
        // With no path given, the file is read from a Knowledge folder under the application's
        // base directory.
        path ??= Path.Combine(AppContext.BaseDirectory, "Knowledge", "game_mode_config.json");
        try
        {
            using var document = JsonDocument.Parse(File.ReadAllText(path));
            var root = document.RootElement;
            // A root that is not an object, or an IO, JSON or access error, yields an all-default
            // configuration rather than an exception.
            if (root.ValueKind != JsonValueKind.Object)
                return new ModeDetectionConfig();

            return new ModeDetectionConfig(
                GetString(root, "override") ?? "auto",
                IntList(root, "classic_queue_ids"),
                IntList(root, "classic_map_ids"),
                StringList(root, "classic_marker_phrases", DefaultMarkerPhrases),
                (GetString(root, "safe_fallback") ?? "modern").ToLowerInvariant() == "unknown"
                    ? GameVariant.Unknown
                    : GameVariant.Modern);
        }
        catch (Exception ex) when (ex is IOException or JsonException or UnauthorizedAccessException)
        {
            return new ModeDetectionConfig();
        }
    }

    private static string? GetString(JsonElement element, string property)
        => element.TryGetProperty(property, out var value) && value.ValueKind == JsonValueKind.String
            ? value.GetString()
            : null;

    /// <summary>
    /// Accepts integers and numeric strings, drops everything else and keeps the first copy of each
    /// value. For example, [420, "420", "abc", 1.5] becomes [420].
    /// </summary>
    private static List<int> IntList(JsonElement element, string property)
    {
        var result = new List<int>();
        if (!element.TryGetProperty(property, out var value) || value.ValueKind != JsonValueKind.Array)
            return result;
        foreach (var item in value.EnumerateArray())
        {
            var parsed = item.ValueKind switch
            {
                JsonValueKind.String => int.TryParse(item.GetString(), out var n) ? n : (int?)null,
                JsonValueKind.Number => item.TryGetInt32(out var number) ? number : (int?)null,
                _ => null
            };
            if (parsed is { } valid && !result.Contains(valid)) result.Add(valid);
        }
        return result;
    }

    /// <summary>
    /// Entries are lowercased to match the lowercased text the detector searches. Non-string
    /// entries become empty and are dropped, and a missing, non-array or fully empty list returns
    /// the fallback, so an empty array cannot remove the default phrases.
    /// </summary>
    private static IReadOnlyList<string> StringList(
        JsonElement element, string property, IReadOnlyList<string> fallback)
    {
        if (!element.TryGetProperty(property, out var value) || value.ValueKind != JsonValueKind.Array)
            return fallback;
        var result = value.EnumerateArray()
            .Select(v => (v.ValueKind == JsonValueKind.String ? v.GetString()! : "").Trim().ToLowerInvariant())
            .Where(s => s.Length > 0).ToList();
        return result.Count > 0 ? result : fallback;
    }
}
