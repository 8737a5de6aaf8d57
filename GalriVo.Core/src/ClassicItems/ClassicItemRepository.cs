/*
 * Loads a curated item list and build plans from two JSON files when constructed, and indexes each
 * item under the normalized form of its name and every alias. It then answers lookups for an item,
 * or for the build plan that fits a champion, position and archetype. A later call to
 * SyncClientCatalog replaces the client item catalog with one read from a JSON payload. From then
 * on, ResolveAvailable and CatalogMode report how well that catalog covers the curated items. All
 * name matching goes through NormalizeName, so a curated name and a client name match when they
 * differ only in case, spaces or punctuation.
 */
using System.Text.Json;
using System.Text.RegularExpressions;

namespace GalriVo.Core.ClassicItems;

public sealed partial class ClassicItemRepository
{
    /// <summary>
    /// Keys are NormalizeName results. When two items share a normalized name or alias, the item
    /// later in Items overwrites the earlier entry.
    /// </summary>
    private readonly Dictionary<string, ClassicItemDefinition> _itemByKey = [];
    /// <summary>
    /// Empty until the first SyncClientCatalog call that yields at least one named record; each
    /// such call replaces it whole rather than merging.
    /// </summary>
    private Dictionary<string, (int Id, string Name)> _clientCatalog = [];
    /// <summary>
    /// Set only by SyncClientCatalog. When true, ResolveAvailable returns null for curated items
    /// the client catalog does not list.
    /// </summary>
    private bool _strictClientCatalog;

    public IReadOnlyList<ClassicItemDefinition> Items { get; }
    public IReadOnlyDictionary<ClassicArchetype, ClassicBuildPlan> DefaultPlans { get; }
    public IReadOnlyList<ClassicBuildPlan> ChampionPlans { get; }

    /// <summary>
    /// Null paths fall back to files in a Knowledge folder under the application base directory. A
    /// missing, unreadable or unparsable file gives empty items or plans instead of an exception,
    /// because ReadJsonObject catches those errors.
    /// </summary>
    public ClassicItemRepository(string? itemsPath = null, string? buildsPath = null)
    {
        string knowledgeRoot = Path.Combine(AppContext.BaseDirectory, "Knowledge");
        itemsPath ??= Path.Combine(knowledgeRoot, "classic_items.json");
        buildsPath ??= Path.Combine(knowledgeRoot, "classic_builds.json");

        Items = LoadItems(itemsPath);
        (IReadOnlyDictionary<ClassicArchetype, ClassicBuildPlan> defaults, IReadOnlyList<ClassicBuildPlan> champions) = LoadPlans(buildsPath);
        DefaultPlans = defaults;
        ChampionPlans = champions;

        foreach (ClassicItemDefinition item in Items)
        {
            foreach (string key in new[] { item.Name }.Concat(item.Aliases))
            {
                string normalized = NormalizeName(key);
                // A name made only of spaces or punctuation normalizes to nothing and is not
                // indexed.
                if (normalized.Length > 0)
                {
                    _itemByKey[normalized] = item;
                }
            }
        }
    }

    /// <summary>
    /// Lowercases the value, then deletes every run of characters outside a-z and 0-9, so "Kage's
    /// Lucky Pick" becomes "kagesluckypick".
    /// </summary>
    public static string NormalizeName(string value) => NonAlphaNumericRegex().Replace(value.ToLowerInvariant(), "");

    /// <summary>
    /// Returns null when no curated name or alias normalizes to the same key.
    /// </summary>
    public ClassicItemDefinition? GetItem(string name) => _itemByKey.GetValueOrDefault(NormalizeName(name));
    public IReadOnlyList<ClassicItemDefinition> AllItems() => Items;

    /// <summary>
    /// A champion-specific plan wins over the archetype default, which wins over a generated
    /// fallback plan that has empty core and situational lists.
    /// </summary>
    public ClassicBuildPlan GetPlan(string championName, string position, ClassicArchetype archetype)
    {
        string normalizedPosition = NormalizePosition(position);
        string championKey = NormalizeName(championName);
        // A plan qualifies when its champion matches after normalization and its position set is
        // empty, contains the requested position, or contains ANY.
        List<ClassicBuildPlan> candidates = ChampionPlans
            .Where(plan =>
                NormalizeName(plan.ChampionName ?? "") == championKey
                && (plan.Positions.Count == 0 || plan.Positions.Contains(normalizedPosition) || plan.Positions.Contains("ANY")))
            .ToList();
        if (candidates.Count > 0)
        {
            // A plan naming the exact position beats ANY or position-free plans; otherwise the
            // first qualifying plan in file order is used. For example, for "bottom" (normalized
            // to ADC), a plan listing ADC is chosen over an earlier plan listing ANY.
            return candidates.FirstOrDefault(plan => plan.Positions.Contains(normalizedPosition)) ?? candidates[0];
        }

        if (DefaultPlans.TryGetValue(archetype, out ClassicBuildPlan? plan))
        {
            return plan;
        }

        return new ClassicBuildPlan(
            "fallback",
            null,
            new HashSet<string> { "ANY" },
            archetype,
            Array.Empty<string>(),
            Array.Empty<string>(),
            "Fallback Classic fără traseu dedicat.");
    }

    /// <summary>
    /// Returns how many curated items the new catalog confirms, or 0 when no record has a usable
    /// name. In that case the previous catalog and strict flag are left unchanged.
    /// </summary>
    public int SyncClientCatalog(JsonElement payload)
    {
        List<JsonElement> records = ExtractItemRecords(payload);
        Dictionary<string, (int Id, string Name)> catalog = [];
        foreach (JsonElement record in records)
        {
            // Several field names are accepted for the name and the id. Records without a name are
            // dropped, and an id that is missing or not numeric becomes 0.
            string name = (GetString(record, "name") ?? GetString(record, "displayName") ?? GetString(record, "itemName") ?? "").Trim();
            if (name.Length == 0)
            {
                continue;
            }

            int id = GetInt(record, "id") ?? GetInt(record, "itemId") ?? GetInt(record, "itemID") ?? 0;
            string key = NormalizeName(name);
            if (key.Length > 0)
            {
                // Records whose names normalize to the same key overwrite each other, so the last
                // one wins.
                catalog[key] = (id, name);
            }
        }

        if (catalog.Count == 0)
        {
            return 0;
        }

        _clientCatalog = catalog;
        int confirmed = Items.Count(item => FindClientMatch(item) != null);
        // Counts how many of these fixed names appear in the new catalog after normalization. This
        // is a separate check from the curated-item count above.
        int strongMarkers = new[] { "Atma's Impaler", "Deathfire Grasp", "Frozen Mallet", "Heart of Gold", "Kage's Lucky Pick", "Philosopher's Stone", "Wriggle's Lantern", "Zz'Rot Portal" }
            .Select(NormalizeName)
            .ToHashSet()
            .Count(key => catalog.ContainsKey(key));
        // Strict mode needs at least 18 confirmed curated items and at least 3 of the fixed names.
        // For example, 25 confirmed with 2 markers stays non-strict.
        _strictClientCatalog = confirmed >= 18 && strongMarkers >= 3;
        return confirmed;
    }

    /// <summary>
    /// Returns the client id and name when the catalog lists the item. Otherwise it returns null in
    /// strict mode, or the curated name with id 0 and Confirmed false, so a non-strict catalog
    /// leaves every curated item usable.
    /// </summary>
    public (int Id, string Name, bool Confirmed)? ResolveAvailable(ClassicItemDefinition item)
    {
        (int Id, string Name)? match = FindClientMatch(item);
        if (match is { } m)
        {
            return (m.Id, m.Name, true);
        }
        return _strictClientCatalog ? null : (0, item.Name, false);
    }

    /// <summary>
    /// "client-partial" means a catalog was synced but did not meet the strict thresholds.
    /// "curated-fallback" means no non-empty catalog has been synced yet.
    /// </summary>
    public string CatalogMode => _strictClientCatalog ? "client-confirmed" : (_clientCatalog.Count > 0 ? "client-partial" : "curated-fallback");

    /// <summary>
    /// Tries the item name first, then each alias in order, and returns the first catalog hit.
    /// </summary>
    private (int Id, string Name)? FindClientMatch(ClassicItemDefinition item)
    {
        foreach (string key in new[] { item.Name }.Concat(item.Aliases))
        {
            string normalized = NormalizeName(key);
            if (_clientCatalog.TryGetValue(normalized, out var hit))
            {
                return hit;
            }
        }
        return null;
    }

    /// <summary>
    /// Maps client position names onto the labels plans use. For example, " bottom " gives ADC, and
    /// an empty or NONE value gives UNKNOWN; any other value comes back trimmed and uppercased.
    /// </summary>
    public static string NormalizePosition(string position)
    {
        string upper = position.Trim().ToUpperInvariant();
        return upper switch
        {
            "MIDDLE" => "MID",
            "BOTTOM" => "ADC",
            "UTILITY" => "SUPPORT",
            "NONE" or "" => "UNKNOWN",
            _ => upper,
        };
    }

    /// <summary>
    /// Accepts a bare array of records, an object holding them under items, data or catalog (as an
    /// array or as an object of records), or an object whose every value is a record. Anything else
    /// yields no records.
    /// </summary>
    private static List<JsonElement> ExtractItemRecords(JsonElement payload)
    {
        if (payload.ValueKind == JsonValueKind.Array)
        {
            return payload.EnumerateArray().Where(v => v.ValueKind == JsonValueKind.Object).ToList();
        }
        if (payload.ValueKind != JsonValueKind.Object)
        {
            return [];
        }
        foreach (string key in new[] { "items", "data", "catalog" })
        {
            // A key that holds neither an array nor an object is ignored, and the next key is
            // tried.
            if (payload.TryGetProperty(key, out JsonElement value))
            {
                if (value.ValueKind == JsonValueKind.Array)
                {
                    return value.EnumerateArray().Where(v => v.ValueKind == JsonValueKind.Object).ToList();
                }
                if (value.ValueKind == JsonValueKind.Object)
                {
                    return value.EnumerateObject().Select(p => p.Value).Where(v => v.ValueKind == JsonValueKind.Object).ToList();
                }
            }
        }
        // The payload is treated as a map of records only when every value is an object. An empty
        // object passes this test and yields an empty list.
        return payload.EnumerateObject().All(p => p.Value.ValueKind == JsonValueKind.Object)
            ? payload.EnumerateObject().Select(p => p.Value).ToList()
            : [];
    }

    private static JsonElement ReadJsonObject(string path)
    {
        try
        {
            using JsonDocument document = JsonDocument.Parse(File.ReadAllText(path));
            // Clone detaches the element from the document, which is disposed when this block
            // exits.
            return document.RootElement.Clone();
        }
        catch (Exception ex) when (ex is IOException or JsonException or UnauthorizedAccessException)
        {
            // default has ValueKind Undefined, which every caller checks for and treats as no
            // data.
            return default;
        }
    }

    /// <summary>
    /// Needs a root object with an items array. Entries that are not objects, have no name, or
    /// carry an unknown class, role or stage token are skipped one by one rather than failing the
    /// whole load.
    /// </summary>
    private static List<ClassicItemDefinition> LoadItems(string path)
    {
        JsonElement root = ReadJsonObject(path);
        List<ClassicItemDefinition> items = [];
        if (root.ValueKind != JsonValueKind.Object || !root.TryGetProperty("items", out JsonElement itemsElement) || itemsElement.ValueKind != JsonValueKind.Array)
        {
            return items;
        }

        foreach (JsonElement raw in itemsElement.EnumerateArray())
        {
            if (raw.ValueKind != JsonValueKind.Object)
            {
                continue;
            }
            string name = (GetString(raw, "name") ?? "").Trim();
            if (name.Length == 0)
            {
                continue;
            }
            // A missing classes property defaults to GENERIC. An explicit empty array gives an
            // empty set, which is replaced by Generic below.
            HashSet<ClassicItemClass>? classes = ParseEnumSet<ClassicItemClass>(raw, "classes", new[] { "GENERIC" });
            HashSet<ClassicItemRole>? roles = ParseEnumSet<ClassicItemRole>(raw, "roles");
            if (classes == null || roles == null)
            {
                continue;
            }
            // A missing stage defaults to CORE; an unrecognized stage drops the item.
            if (!TryParseToken(GetString(raw, "stage") ?? "CORE", out ClassicItemStage stage))
            {
                continue;
            }
            items.Add(new ClassicItemDefinition(
                name,
                GetStringArray(raw, "aliases"),
                classes.Count > 0 ? classes : [ClassicItemClass.Generic],
                roles,
                stage,
                GetBool(raw, "boots"),
                GetString(raw, "note") ?? ""));
        }
        return items;
    }

    /// <summary>
    /// Reads archetype_defaults as an object keyed by archetype token and champion_overrides as an
    /// array. Either section may be absent, which leaves its result empty.
    /// </summary>
    private static (Dictionary<ClassicArchetype, ClassicBuildPlan> defaults, List<ClassicBuildPlan> champions) LoadPlans(string path)
    {
        JsonElement root = ReadJsonObject(path);
        Dictionary<ClassicArchetype, ClassicBuildPlan> defaults = new();
        if (root.ValueKind == JsonValueKind.Object
            && root.TryGetProperty("archetype_defaults", out JsonElement defaultsElement)
            && defaultsElement.ValueKind == JsonValueKind.Object)
        {
            foreach (JsonProperty prop in defaultsElement.EnumerateObject())
            {
                if (prop.Value.ValueKind != JsonValueKind.Object)
                {
                    continue;
                }
                if (TryParseToken(prop.Name, out ClassicArchetype archetype))
                {
                    // Keys that differ only in case or underscores parse to the same archetype,
                    // and the later key replaces the earlier one.
                    defaults[archetype] = PlanFromRaw("default_" + archetype.ToString().ToLowerInvariant(), null, archetype, prop.Value);
                }
            }
        }

        List<ClassicBuildPlan> champions = [];
        if (root.ValueKind == JsonValueKind.Object
            && root.TryGetProperty("champion_overrides", out JsonElement championElement)
            && championElement.ValueKind == JsonValueKind.Array)
        {
            int index = 0;
            foreach (JsonElement raw in championElement.EnumerateArray())
            {
                // Incremented before the skip checks, so a generated id reflects the entry's
                // 1-based position in the array, skipped entries included. For example, the third
                // entry without an id becomes champion_3.
                index++;
                if (raw.ValueKind != JsonValueKind.Object)
                {
                    continue;
                }
                string champion = (GetString(raw, "champion") ?? "").Trim();
                if (champion.Length == 0)
                {
                    continue;
                }
                // A missing archetype defaults to HYBRID; an unrecognized archetype drops the
                // entry.
                if (!TryParseToken(GetString(raw, "archetype") ?? "HYBRID", out ClassicArchetype archetype))
                {
                    continue;
                }
                champions.Add(PlanFromRaw(GetString(raw, "id") ?? $"champion_{index}", champion, archetype, raw));
            }
        }

        return (defaults, champions);
    }

    private static ClassicBuildPlan PlanFromRaw(string planId, string? championName, ClassicArchetype archetype, JsonElement raw)
    {
        // A missing positions array means ANY. Listed positions go through NormalizePosition, so
        // they compare equal to what GetPlan looks up. An explicitly empty array leaves the set
        // empty, and GetPlan treats that as matching any position.
        HashSet<string> positions = GetStringArray(raw, "positions", new[] { "ANY" })
            .Select(NormalizePosition)
            .ToHashSet();
        return new ClassicBuildPlan(
            planId,
            championName,
            positions,
            archetype,
            GetStringArray(raw, "core"),
            GetStringArray(raw, "situational"),
            GetString(raw, "note") ?? "");
    }

    /// <summary>
    /// Returns null as soon as any token fails to parse, which makes LoadItems skip the whole item.
    /// defaultTokens apply only when the property is absent or not an array.
    /// </summary>
    private static HashSet<TEnum>? ParseEnumSet<TEnum>(JsonElement raw, string property, string[]? defaultTokens = null)
        where TEnum : struct, Enum
    {
        string[] tokens = raw.TryGetProperty(property, out JsonElement value) && value.ValueKind == JsonValueKind.Array
            ? value.EnumerateArray().Select(v => v.GetString() ?? "").ToArray()
            : defaultTokens ?? Array.Empty<string>();
        HashSet<TEnum> result = [];
        foreach (string token in tokens)
        {
            if (!TryParseToken(token, out TEnum parsed))
            {
                return null;
            }
            result.Add(parsed);
        }
        return result;
    }

    private static bool TryParseToken<TEnum>(string raw, out TEnum result) where TEnum : struct, Enum
    {
        // Underscores are removed and case is ignored before comparing with enum member names, so
        // PHYSICAL_OFFENSE matches PhysicalOffense.
        string normalized = raw.Replace("_", "");
        foreach (string name in Enum.GetNames<TEnum>())
        {
            if (string.Equals(name, normalized, StringComparison.OrdinalIgnoreCase))
            {
                result = Enum.Parse<TEnum>(name);
                return true;
            }
        }
        result = default;
        return false;
    }

    private static string? GetString(JsonElement element, string property)
    {
        if (element.ValueKind != JsonValueKind.Object || !element.TryGetProperty(property, out JsonElement value) || value.ValueKind != JsonValueKind.String)
        {
            return null;
        }
        return value.GetString();
    }

    private static int? GetInt(JsonElement element, string property)
    {
        if (element.ValueKind != JsonValueKind.Object || !element.TryGetProperty(property, out JsonElement value))
        {
            return null;
        }
        // Both JSON numbers and numeric strings yield a value; any other kind yields null.
        return value.ValueKind switch
        {
            JsonValueKind.Number => value.GetInt32(),
            JsonValueKind.String when int.TryParse(value.GetString(), out int parsed) => parsed,
            _ => null,
        };
    }

    /// <summary>
    /// Returns false unless the property exists and is the JSON literal true.
    /// </summary>
    private static bool GetBool(JsonElement element, string property) =>
        element.ValueKind == JsonValueKind.Object
        && element.TryGetProperty(property, out JsonElement value)
        && value.ValueKind is JsonValueKind.True or JsonValueKind.False
        && value.GetBoolean();

    /// <summary>
    /// Entries are trimmed and blank ones dropped. The fallback is used only when the property is
    /// absent or not an array.
    /// </summary>
    private static List<string> GetStringArray(JsonElement element, string property, string[]? fallback = null)
    {
        if (element.ValueKind != JsonValueKind.Object || !element.TryGetProperty(property, out JsonElement value) || value.ValueKind != JsonValueKind.Array)
        {
            return (fallback ?? Array.Empty<string>()).ToList();
        }
        return value.EnumerateArray()
            .Select(v => v.GetString() ?? "")
            .Where(s => s.Trim().Length > 0)
            .Select(s => s.Trim())
            .ToList();
    }

    [GeneratedRegex("[^a-z0-9]+")]
    private static partial Regex NonAlphaNumericRegex();
}
