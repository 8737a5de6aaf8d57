/*
 * Holds static item rules: whether a champion's ChampionBuilds entry lists an item as specially
 * allowed or off-style, and item combinations that conflict. ItemConflictReason returns a
 * localized reason for the first conflict between a candidate and the owned items, or null.
 */
namespace GalriVo.Core.ItemEngine;

using GalriVo.Core.Localization;
public static class BuildRules
{
    /// <summary>
    /// Members are mutually exclusive: owning any other member blocks the candidate.
    /// </summary>
    private static readonly IReadOnlySet<string> PercentArmorPenetrationGroup = new HashSet<string>
    {
        "Lord Dominik's Regards", "Mortal Reminder", "Terminus", "Serylda's Grudge"
    };
    private static readonly IReadOnlySet<string> CritConverterGroup = new HashSet<string>
    {
        "Infinity Edge", "Guinsoo's Rageblade"
    };
    /// <summary>
    /// These conflict with Infinity Edge in both directions.
    /// </summary>
    private static readonly IReadOnlySet<string> OnHitCoreItems = new HashSet<string>
    {
        "Guinsoo's Rageblade", "Nashor's Tooth", "Terminus", "Wit's End", "Blade of The Ruined King"
    };

    /// <summary>
    /// False both when the champion has no entry and when the item is not listed.
    /// </summary>
    public static bool IsSpecialAllowed(string championName, string itemName)
    {
        return ChampionBuilds.ChampionSpecialAllowedItems.TryGetValue(championName, out var allowed)
            && allowed.Contains(itemName);
    }

    public static bool IsOffStyle(string championName, string itemName)
    {
        return ChampionBuilds.ChampionOffStyleItems.TryGetValue(championName, out var offStyle)
            && offStyle.Contains(itemName);
    }

    public static string? ItemConflictReason(string candidateName, IEnumerable<string> ownedNames)
    {
        // Ownership matching ignores case because both sides are lower-cased, but candidateName
        // must match group entries exactly.
        var owned = ownedNames.Select(n => n.ToLowerInvariant()).ToHashSet();
        if (PercentArmorPenetrationGroup.Contains(candidateName))
        {
            foreach (var item in PercentArmorPenetrationGroup)
            {
                if (item != candidateName && owned.Contains(item.ToLowerInvariant()))
                    return Strings.T("buildRules.armorPenAlreadyOwned");
            }
        }
        if (CritConverterGroup.Contains(candidateName))
        {
            foreach (var item in CritConverterGroup)
            {
                if (item != candidateName && owned.Contains(item.ToLowerInvariant()))
                    return Strings.T("buildRules.infinityEdgeGuinsooConflict");
            }
        }
        // Example: offering Guinsoo's Rageblade while owning Infinity Edge returns the converter
        // conflict reason instead, since that check runs first.
        if (OnHitCoreItems.Contains(candidateName) && owned.Contains("infinity edge"))
            return Strings.T("buildRules.buildIsCritOriented");
        if (candidateName == "Infinity Edge" && OnHitCoreItems.Any(item => owned.Contains(item.ToLowerInvariant())))
            return Strings.T("buildRules.buildIsOnHitOriented");
        return null;
    }
}
