/*
 * Builds a searchable catalog of shop items from a Data Dragon item JSON object and answers
 * lookups by name, by id and by boots membership. FromDataDragon first works out the boot item ids
 * over the whole raw object. It then passes each entry through ParseRecord's chain of rejections
 * and keeps one record per case-insensitive name. The survivors and the boot set go to the
 * constructor, which sorts the records and builds the name and id dictionaries. Invalid structure
 * or an empty result raises ItemCatalogException with a localized message.
 */
using System.Text.Json;
using GalriVo.Core.Localization;

namespace GalriVo.Core.ItemEngine;

/// <summary>
/// Indexed database of purchasable player items built from Data Dragon's item.json:
/// item shop filters, consumable/trinket/jungle/lane exclusion, map filter,
/// boots detection and stat/role classification.
/// </summary>
public sealed class ItemCatalog
{
    /// <summary>Shop-visible feeder items that are transformations, not real recommendations.</summary>
    private static readonly IReadOnlySet<string> NonShopTransformations = new HashSet<string>
    {
        "Muramana", "Armored Advance", "Chainlaced Crushers", "Zephyr",
    };

    private readonly Dictionary<string, ItemRecord> _byName;
    private readonly Dictionary<int, ItemRecord> _byId;
    private readonly IReadOnlySet<int> _bootItemIds;

    public IReadOnlyList<ItemRecord> Records { get; }

    public ItemCatalog(IEnumerable<ItemRecord> records, IReadOnlySet<int>? bootItemIds = null)
    {
        // The name and id dictionaries are filled from this sorted list, so Records order is
        // alphabetical regardless of input order.
        Records = records.OrderBy(r => r.Name, StringComparer.OrdinalIgnoreCase).ToList();
        // ToDictionary throws on a repeated key, so records passed here must have distinct
        // lowercased names; FromDataDragon's deduplication ensures this on its path.
        _byName = Records.ToDictionary(r => r.Name.ToLowerInvariant(), r => r);
        // This also throws if two records share an ItemId.
        _byId = Records.ToDictionary(r => r.ItemId, r => r);
        // Without an explicit set, only records flagged Boots count, with none of the
        // upgrade-graph propagation that ResolveBootItemIds performs.
        _bootItemIds = bootItemIds ?? Records.Where(r => r.Boots).Select(r => r.ItemId).ToHashSet();
    }

    /// <summary>
    /// Matching ignores case because keys were lowercased with the invariant culture, the same way
    /// as the lookup name.
    /// </summary>
    public ItemRecord? GetByName(string name) => _byName.GetValueOrDefault(name.ToLowerInvariant());

    public ItemRecord? GetById(int itemId) => _byId.GetValueOrDefault(itemId);

    /// <summary>Direct upgrades of any boots item are boots too.</summary>
    public bool IsBootItem(OwnedItem item)
    {
        // The id check also finds boots upgrades that ParseRecord rejected and so have no record;
        // ids of zero or less skip straight to the name lookup.
        if (item.ItemId > 0 && _bootItemIds.Contains(item.ItemId)) return true;
        return GetByName(item.Name)?.Boots ?? false;
    }

    /// <summary>name → itemId.</summary>
    public IReadOnlyDictionary<string, int> ItemIdsByName => _byName.ToDictionary(p => p.Key, p => p.Value.ItemId, StringComparer.OrdinalIgnoreCase);

    public static ItemCatalog FromDataDragon(JsonElement itemData)
    {
        // Accepts either the whole file with its "data" wrapper or the inner id-to-item map
        // directly.
        var raw = itemData is { ValueKind: JsonValueKind.Object } && itemData.TryGetProperty("data", out var data)
            ? data
            : itemData;
        if (raw.ValueKind != JsonValueKind.Object)
            throw new ItemCatalogException(Strings.T("itemCatalog.invalidStructure"));

        var allRecords = new List<ItemRecord>();
        // Boot ids are resolved from the unfiltered entries, so a chain can pass through items
        // that ParseRecord later drops.
        var bootItemIds = ResolveBootItemIds(raw);
        foreach (var property in raw.EnumerateObject())
        {
            if (property.Value.ValueKind != JsonValueKind.Object) continue;
            var record = ParseRecord(property.Name, property.Value);
            if (record is not null) allRecords.Add(record);
        }

        // Deduplicate by name keeping the more expensive build path.
        var deduped = new Dictionary<string, ItemRecord>(StringComparer.OrdinalIgnoreCase);
        foreach (var record in allRecords)
        {
            var key = record.Name.ToLowerInvariant();
            // The costlier record wins and ties keep the first one seen; for two "X" entries
            // costing 3000 and 3200, the 3200 one is kept.
            if (!deduped.TryGetValue(key, out var existing) || record.TotalCost > existing.TotalCost)
                deduped[key] = record;
        }

        var catalog = new ItemCatalog(deduped.Values, bootItemIds);
        if (catalog.Records.Count == 0)
            throw new ItemCatalogException(Strings.T("itemCatalog.noEligibleItems"));
        return catalog;
    }

    /// <summary>Items tagged Boots plus every item built from one, propagated through the upgrade graph.</summary>
    private static IReadOnlySet<int> ResolveBootItemIds(JsonElement raw)
    {
        // Maps each parsable item id to the ids of the components it is built from.
        var from = new Dictionary<int, IReadOnlyList<int>>();
        var boots = new HashSet<int>();
        foreach (var property in raw.EnumerateObject())
        {
            if (!int.TryParse(property.Name, out var itemId)) continue;
            if (property.Value.ValueKind != JsonValueKind.Object) continue;
            var rawItem = property.Value;

            if (rawItem.TryGetProperty("tags", out var tags) && tags.ValueKind == JsonValueKind.Array
                && tags.EnumerateArray().Any(tag => string.Equals(tag.GetString(), "Boots", StringComparison.OrdinalIgnoreCase)))
            {
                boots.Add(itemId);
            }
            if (rawItem.TryGetProperty("from", out var fromArray) && fromArray.ValueKind == JsonValueKind.Array)
            {
                // Component entries that are not strings or do not parse become 0 and are then
                // filtered out.
                from[itemId] = fromArray.EnumerateArray()
                    .Select(value => value.ValueKind == JsonValueKind.String && int.TryParse(value.GetString(), out var parsed) ? parsed : 0)
                    .Where(value => value > 0)
                    .ToList();
            }
        }

        var changed = true;
        // Passes repeat until one adds nothing, so chains of any depth are covered. For A tagged
        // Boots, B built from A and C built from B, C is marked in the same pass as B or in the
        // next one, depending on iteration order.
        while (changed)
        {
            changed = false;
            foreach (var (itemId, components) in from)
            {
                if (boots.Contains(itemId)) continue;
                if (!components.Any(boots.Contains)) continue;
                boots.Add(itemId);
                changed = true;
            }
        }
        return boots;
    }

    private static ItemRecord? ParseRecord(string rawId, JsonElement rawItem)
    {
        if (!int.TryParse(rawId, out var itemId)) return null;
        if (itemId >= 10000) return null; // mode-specific items, not shop inventory
        var name = GetString(rawItem, "name")?.Trim() ?? "";
        if (name.Length == 0) return null;
        if (NonShopTransformations.Contains(name)) return null;

        // Only a present, non-empty maps object is checked, and only an explicit false for map 11
        // excludes the item; a missing "11" entry passes.
        if (rawItem.TryGetProperty("maps", out var maps) && maps.ValueKind == JsonValueKind.Object
            && maps.EnumerateObject().Any())
        {
            // Map 11 is Summoner's Rift.
            if (maps.TryGetProperty("11", out var summonersRift) && summonersRift.ValueKind == JsonValueKind.False)
                return null;
        }
        // Items with no gold object are rejected outright.
        if (!rawItem.TryGetProperty("gold", out var gold) || gold.ValueKind != JsonValueKind.Object) return null;
        if (!GetBool(gold, "purchasable")) return null;
        // Unlike the other flags, a missing inStore counts as true.
        if (!GetBool(rawItem, "inStore", fallback: true)) return null;
        if (GetBool(rawItem, "hideFromAll")) return null;
        // The mere presence of either property rejects the item, whatever its value.
        if (rawItem.TryGetProperty("requiredChampion", out _) || rawItem.TryGetProperty("requiredAlly", out _)) return null;
        if (GetBool(rawItem, "specialRecipe")) return null;

        var tags = rawItem.TryGetProperty("tags", out var tagsElement) && tagsElement.ValueKind == JsonValueKind.Array
            ? tagsElement.EnumerateArray().Select(t => t.GetString() ?? "").Where(t => t.Length > 0).ToList()
            : [];
        var lowerTags = tags.Select(t => t.ToLowerInvariant()).ToHashSet();
        // Tags are compared in lowercase, so "Consumable" and "consumable" both exclude.
        if (lowerTags.Overlaps(["consumable", "trinket", "jungle", "lane"])) return null;
        // Items that build into something else are treated as components and dropped, except those
        // tagged boots, so lower boots tiers stay.
        if (rawItem.TryGetProperty("into", out var into) && into.ValueKind == JsonValueKind.Array
            && into.GetArrayLength() > 0 && !lowerTags.Contains("boots")) return null;

        var totalCost = GetInt(gold, "total");
        // A missing or non-numeric total reads as 0 and is therefore rejected here too.
        if (totalCost < 1000) return null;
        var baseCost = GetInt(gold, "base");
        var builtFrom = rawItem.TryGetProperty("from", out var fromElement) && fromElement.ValueKind == JsonValueKind.Array
            ? fromElement.GetArrayLength() : 0;
        // An item with components but no combine cost of its own is rejected.
        if (baseCost <= 0 && builtFrom > 0) return null;

        var description = ItemRoles.CleanDescription(GetString(rawItem, "description"));
        var stats = new Dictionary<string, double>();
        // Stats that are absent read as 0 through GetValueOrDefault.
        double Stat(string key) => stats.GetValueOrDefault(key);

        if (rawItem.TryGetProperty("stats", out var rawStats) && rawStats.ValueKind == JsonValueKind.Object)
        {
            foreach (var property in rawStats.EnumerateObject())
            {
                // Non-numeric stat values are skipped rather than failing the item.
                if (property.Value.ValueKind == JsonValueKind.Number)
                    stats[property.Name] = property.Value.GetDouble();
            }
        }

        var itemClasses = ItemRoles.ItemClasses(name, tags);
        var rolesSet = ItemRoles.Roles(name, tags, description, stats);
        var boots = itemClasses.Contains(ItemClass.Boots);
        // Rejection needs both conditions: no roles at all, and Generic as the only class.
        if (rolesSet.Count == 0 && itemClasses.Count == 1 && itemClasses.Contains(ItemClass.Generic))
            return null; // no known function – skip rather than guess

        // Fractional percent stats are scaled to whole percents, so a PercentAttackSpeedMod of
        // 0.25 becomes an AttackSpeed of 25.
        return new ItemRecord(
            ItemId: itemId,
            Name: name,
            TotalCost: totalCost,
            Description: description,
            Classes: itemClasses,
            Roles: rolesSet,
            PrimaryRole: ItemRoles.PrimaryRole(name, rolesSet),
            Armor: Stat("FlatArmorMod"),
            MagicResist: Stat("FlatSpellBlockMod"),
            Health: Stat("FlatHPPoolMod"),
            AttackDamage: Stat("FlatPhysicalDamageMod"),
            AbilityPower: Stat("FlatMagicDamageMod"),
            AttackSpeed: 100.0 * Stat("PercentAttackSpeedMod"),
            CriticalStrike: 100.0 * Stat("FlatCritChanceMod"),
            LifeSteal: 100.0 * Stat("PercentLifeStealMod"),
            MoveSpeed: Stat("FlatMovementSpeedMod"),
            Boots: boots);
    }

    private static string? GetString(JsonElement element, string property)
        => element.TryGetProperty(property, out var value) && value.ValueKind == JsonValueKind.String ? value.GetString() : null;

    /// <summary>
    /// Absent or non-boolean values both yield the fallback.
    /// </summary>
    private static bool GetBool(JsonElement element, string property, bool fallback = false)
    {
        if (!element.TryGetProperty(property, out var value)) return fallback;
        return value.ValueKind switch
        {
            JsonValueKind.True => true,
            JsonValueKind.False => false,
            _ => fallback,
        };
    }

    private static int GetInt(JsonElement element, string property)
    {
        // A non-object element, a missing property or a non-number all give 0, which the callers
        // treat as no cost.
        if (element.ValueKind != JsonValueKind.Object
            || !element.TryGetProperty(property, out var value)
            || value.ValueKind != JsonValueKind.Number)
            return 0;
        return value.GetInt32();
    }
}
