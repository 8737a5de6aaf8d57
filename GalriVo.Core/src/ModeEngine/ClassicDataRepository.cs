/*
 * Loads one JSON manifest at construction and exposes its string arrays as trimmed, lowercased
 * marker collections, plus a status string. If reading or parsing fails, the payload stays a
 * default element, so each accessor returns an empty collection or "starter-safe" instead of
 * throwing. Each property rebuilds its collection from the stored element on every access.
 */
using System.Text.Json;

namespace GalriVo.Core.ModeEngine;

public sealed class ClassicDataRepository
{
    private readonly JsonElement _payload;

    public ClassicDataRepository(string? manifestPath = null)
    {
        manifestPath ??= Path.Combine(AppContext.BaseDirectory, "Knowledge", "classic_manifest.json");
        _payload = LoadPayload(manifestPath);
    }

    public IReadOnlySet<string> ClassicItemMarkers => StringSet("classic_item_markers");
    public IReadOnlySet<string> ModernChampionMarkers => StringSet("modern_champion_markers");
    public IReadOnlyList<string> ExplicitModeMarkers => StringList("explicit_mode_markers");
    public string DataStatus => _payload.ValueKind == JsonValueKind.Object && _payload.TryGetProperty("data_status", out var status) && status.ValueKind == JsonValueKind.String ? status.GetString() ?? "starter-safe" : "starter-safe";

    private HashSet<string> StringSet(string property) => StringList(property).ToHashSet();
    private List<string> StringList(string property)
    {
        if (_payload.ValueKind != JsonValueKind.Object || !_payload.TryGetProperty(property, out var root) || root.ValueKind != JsonValueKind.Array) return new();
        // Null and blank entries are dropped, so [" Foo ", " "] becomes ["foo"].
        return root.EnumerateArray().Select(v => (v.GetString() ?? "").Trim().ToLowerInvariant()).Where(s => s.Length > 0).ToList();
    }
    private static JsonElement LoadPayload(string path)
    {
        try
        {
            using var doc = JsonDocument.Parse(File.ReadAllText(path));
            // Clone detaches the root from the document, which is disposed when this scope ends.
            return doc.RootElement.Clone();
        }
        catch (Exception e) when (e is IOException or JsonException or UnauthorizedAccessException) { return default; }
    }
}
