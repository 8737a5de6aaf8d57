/*
 * Serves a fixed table of stat-shard icon URLs: Rows gives the shard names laid out row by row,
 * and IconUrl turns any such name into its full image URL. Names repeat across rows, so the lookup
 * holds each name once.
 */
using System.Collections.Generic;

namespace GalriVo.App.Services;

/// <summary>
/// Riot's fixed stat-shard icons, kept as a small catalog of Data Dragon image URLs.
/// Row and column order are source order.
/// </summary>
public static class RuneShardIcons
{
    private const string BaseImageUrl = "https://ddragon.leagueoflegends.com/cdn/img/";

    /// <summary>
    /// Keys match case-insensitively, so "armor" and "Armor" resolve to the same URL.
    /// </summary>
    private static readonly Dictionary<string, string> IconsByName = new(StringComparer.OrdinalIgnoreCase)
    {
        ["Adaptive Force"] = BaseImageUrl + "perk-images/StatMods/StatModsAdaptiveForceIcon.png",
        ["Attack Speed"] = BaseImageUrl + "perk-images/StatMods/StatModsAttackSpeedIcon.png",
        ["Ability Haste"] = BaseImageUrl + "perk-images/StatMods/StatModsCDRScalingIcon.png",
        ["Armor"] = BaseImageUrl + "perk-images/StatMods/StatModsArmorIcon.png",
        ["Magic Resist"] = BaseImageUrl + "perk-images/StatMods/StatModsMagicResIcon.png",
        ["Health Scaling"] = BaseImageUrl + "perk-images/StatMods/StatModsHealthScalingIcon.png",
        ["Health"] = BaseImageUrl + "perk-images/StatMods/StatModsHealthPlusIcon.png",
        ["Tenacity"] = BaseImageUrl + "perk-images/StatMods/StatModsTenacityIcon.png",
    };

    /// <summary>
    /// Three rows of three names; every name here is a key in IconsByName, so IconUrl returns a
    /// non-empty URL for each entry.
    /// </summary>
    public static readonly IReadOnlyList<IReadOnlyList<string>> Rows =
    [
        new[] { "Adaptive Force", "Attack Speed", "Ability Haste" },
        new[] { "Adaptive Force", "Armor", "Magic Resist" },
        new[] { "Health", "Tenacity", "Health Scaling" },
    ];

    /// <summary>
    /// Unknown names give an empty string, never null.
    /// </summary>
    public static string IconUrl(string name) => IconsByName.GetValueOrDefault(name, "");
}
