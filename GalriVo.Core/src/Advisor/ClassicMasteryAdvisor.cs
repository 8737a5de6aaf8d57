/*
 * Picks a mastery preset for a champion and position and turns its JSON entry into a
 * MasteryRecommendation. The preset file is parsed once in the constructor and kept as a detached
 * JsonElement. Recommend first tries a champion-and-role override, otherwise classifies the
 * champion into an archetype mapped to a preset id, then reads that preset's point split, focus
 * list and note. A missing file, section or field yields empty or zero values instead of an error.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.IO;
using GalriVo.Core.ItemEngine;

namespace GalriVo.Core.Advisor;

public sealed class ClassicMasteryAdvisor
{
    private readonly IChampionRepository? _champions;
    private readonly JsonElement _payload;
    private readonly ChampionClassifier _classifier = new();

    public ClassicMasteryAdvisor(IChampionRepository? champions = null, string? presetsPath = null)
    {
        _champions = champions;
        // A failed load leaves _payload as default (Undefined), so every later lookup misses and
        // the recommendation has zero points and the "Balanced" title.
        _payload = LoadPayload(presetsPath ?? Path.Combine(AppContext.BaseDirectory,
            "Knowledge", "mastery_presets.json"));
    }

    public MasteryRecommendation Recommend(string? championName, string? position)
    {
        var role = RoleProfiles.NormalizePosition(position);
        // Override keys are the lowercased "champion|role" with the normalized role; a null
        // champion name gives "|role".
        var key = ($"{championName}|{role}").ToLowerInvariant();
        string presetId = "";

        if (TryGetObject(_payload, "champion_role_overrides", out var overrides) &&
            overrides.TryGetProperty(key, out var overridePreset) &&
            overridePreset.ValueKind == JsonValueKind.String)
        {
            // An empty override string leaves presetId empty, so the archetype path below still
            // runs.
            presetId = overridePreset.GetString() ?? "";
        }

        if (presetId.Length == 0)
            presetId = PresetFromArchetype(championName, role);

        JsonElement raw = default;
        // An unknown id falls back to the "balanced" entry, but the returned PresetId stays the
        // requested id; if "balanced" is also absent, raw stays default and all values come out
        // empty.
        if (TryGetObject(_payload, "presets", out var presets) &&
            !presets.TryGetProperty(presetId, out raw))
        {
            presets.TryGetProperty("balanced", out raw);
        }

        return ToRecommendation(presetId, raw);
    }

    private string PresetFromArchetype(string? championName, string role)
    {
        // Without a repository the classifier receives a null champion.
        var champion = _champions?.GetChampionByName(championName);
        var archetype = _classifier.Classify(champion, role);

        return archetype switch
        {
            ChampionArchetype.Marksman or ChampionArchetype.AdCaster or
                ChampionArchetype.AdAssassin or ChampionArchetype.AdBruiser => "ad_aggressive",
            ChampionArchetype.ApMage or ChampionArchetype.ApAssassin => "ap_mage",
            ChampionArchetype.ApBruiser => "tank_ap",
            ChampionArchetype.Tank => "tank",
            ChampionArchetype.Enchanter => "enchanter",
            ChampionArchetype.TankSupport => "tank_support",
            ChampionArchetype.Hybrid => "ad_aggressive",
            _ => "balanced"
        };
    }

    private static MasteryRecommendation ToRecommendation(string presetId, JsonElement raw)
    {
        int off = GetInt(raw, "offense");
        int def = GetInt(raw, "defense");
        int util = GetInt(raw, "utility");
        var focus = new List<string>();

        if (raw.ValueKind == JsonValueKind.Object &&
            raw.TryGetProperty("focus", out var f) &&
            f.ValueKind == JsonValueKind.Array)
        {
            foreach (var item in f.EnumerateArray())
            {
                var text = item.GetString();
                // Null and empty focus entries are skipped.
                if (!string.IsNullOrEmpty(text))
                    focus.Add(text);
            }
        }

        // Example: offense 21, defense 0 and utility 9 give the Distribution "21/0/9".
        return new MasteryRecommendation(
            presetId,
            GetString(raw, "title") ?? "Balanced",
            $"{off}/{def}/{util}",
            off,
            def,
            util,
            focus,
            GetString(raw, "note") ?? "");
    }

    /// <summary>
    /// Succeeds only when both the container and the named property are JSON objects.
    /// </summary>
    private static bool TryGetObject(JsonElement element, string property, out JsonElement value)
    {
        if (element.ValueKind == JsonValueKind.Object &&
            element.TryGetProperty(property, out value) &&
            value.ValueKind == JsonValueKind.Object)
        {
            return true;
        }

        value = default;
        return false;
    }

    private static string? GetString(JsonElement element, string property)
    {
        if (element.ValueKind != JsonValueKind.Object ||
            !element.TryGetProperty(property, out var value) ||
            value.ValueKind != JsonValueKind.String)
        {
            return null;
        }

        return value.GetString();
    }

    private static int GetInt(JsonElement element, string property)
    {
        if (element.ValueKind != JsonValueKind.Object ||
            !element.TryGetProperty(property, out var value) ||
            value.ValueKind != JsonValueKind.Number)
        {
            return 0;
        }

        // A number that is not an integer in Int32 range makes GetInt32 throw FormatException.
        return value.GetInt32();
    }

    private static JsonElement LoadPayload(string path)
    {
        try
        {
            var json = File.ReadAllText(path);
            using var doc = JsonDocument.Parse(json);
            // Clone detaches the root from the document disposed by the using, so _payload stays
            // readable after this method returns.
            return doc.RootElement.Clone();
        }
        catch (Exception ex) when (ex is IOException or JsonException or UnauthorizedAccessException)
        {
            return default;
        }
    }
}
