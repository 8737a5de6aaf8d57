/*
 * Classifies a champion into a ChampionArchetype and scores how well a single item fits that
 * archetype. Classify tries a position override first, then the four explicit name sets, then
 * separate rules for the ADC and SUPPORT positions, then champion tags, and finally raw attack and
 * magic stats. EvaluateItem takes the archetype Classify produced and runs a fixed chain of
 * checks, returning at the first one that decides. The chain is a champion-specific allowance, the
 * ranged-carry blocklist, a Maw nudge, a lane test for Generic-only items, then the AllowedClasses
 * and PreferredClasses tables.
 */
using GalriVo.Core.Localization;
using GalriVo.Core.Models;

namespace GalriVo.Core.ItemEngine;

// Per-archetype class sets, champion archetype classification by position,
// explicit champion tables and attack/defense/magic thresholds, and the
// per-item compatibility evaluator (EvaluateItem).

/// <summary>
/// Class membership tables. Each archetype allows a fixed set of ItemClass values
/// and prefers a subset.
/// </summary>
public static class ChampionArchetypeData
{
    /// <summary>
    /// These name sets use the default case-sensitive string comparer, so entries must match
    /// champion.Name exactly, including apostrophes and spacing. Classify checks them in the order
    /// AdCaster, Hybrid, ApBruiser, Tank, so a name listed in two sets takes the earlier result.
    /// </summary>
    public static readonly IReadOnlySet<string> AdCasterChampions = new HashSet<string>
    {
        "Corki", "Ezreal", "Smolder",
    };
    public static readonly IReadOnlySet<string> HybridChampions = new HashSet<string>
    {
        "Kai'Sa", "Kayle", "Kog'Maw", "Varus",
    };
    public static readonly IReadOnlySet<string> ApBruiserChampions = new HashSet<string>
    {
        "Diana", "Galio", "Gragas", "Gwen", "Lillia", "Mordekaiser", "Rumble",
        "Singed", "Swain", "Sylas", "Vladimir",
    };
    /// <summary>
    /// This set only applies outside SUPPORT. A listed tank played as support falls through to the
    /// support rules, where the tank tag or defense of 8 or more can still give TankSupport.
    /// </summary>
    public static readonly IReadOnlySet<string> TankChampions = new HashSet<string>
    {
        "Amumu", "Cho'Gath", "Dr. Mundo", "K'Sante", "Malphite", "Maokai",
        "Nautilus", "Nunu & Willump", "Ornn", "Rammus", "Sejuani", "Shen",
        "Sion", "Skarner", "Tahm Kench", "Zac",
    };

    /// <summary>
    /// Every entry includes Boots and Generic, while Defensive appears only for AdBruiser and
    /// ApBruiser. EvaluateItem rejects any item whose classes share nothing with its archetype's
    /// set here.
    /// </summary>
    public static readonly IReadOnlyDictionary<ChampionArchetype, IReadOnlySet<ItemClass>> AllowedClasses =
        new Dictionary<ChampionArchetype, IReadOnlySet<ItemClass>>
        {
            [ChampionArchetype.Marksman]   = C(ItemClass.Marksman, ItemClass.AdCaster, ItemClass.Assassin, ItemClass.Boots, ItemClass.Generic),
            [ChampionArchetype.AdCaster]   = C(ItemClass.AdCaster, ItemClass.Marksman, ItemClass.Assassin, ItemClass.Bruiser, ItemClass.Boots, ItemClass.Generic),
            [ChampionArchetype.AdAssassin] = C(ItemClass.Assassin, ItemClass.AdCaster, ItemClass.Bruiser, ItemClass.Boots, ItemClass.Generic),
            [ChampionArchetype.AdBruiser]  = C(ItemClass.Bruiser, ItemClass.AdCaster, ItemClass.Tank, ItemClass.Defensive, ItemClass.Boots, ItemClass.Generic),
            [ChampionArchetype.ApMage]     = C(ItemClass.Mage, ItemClass.ApBruiser, ItemClass.Enchanter, ItemClass.Boots, ItemClass.Generic),
            [ChampionArchetype.ApAssassin] = C(ItemClass.Mage, ItemClass.ApBruiser, ItemClass.Boots, ItemClass.Generic),
            [ChampionArchetype.ApBruiser]  = C(ItemClass.ApBruiser, ItemClass.Mage, ItemClass.Tank, ItemClass.Defensive, ItemClass.Boots, ItemClass.Generic),
            [ChampionArchetype.Tank]       = C(ItemClass.Tank, ItemClass.ApBruiser, ItemClass.Boots, ItemClass.Generic),
            [ChampionArchetype.Enchanter]  = C(ItemClass.Enchanter, ItemClass.Mage, ItemClass.Boots, ItemClass.Generic),
            [ChampionArchetype.TankSupport] = C(ItemClass.Tank, ItemClass.Enchanter, ItemClass.Boots, ItemClass.Generic),
            [ChampionArchetype.Hybrid]     = C(ItemClass.Marksman, ItemClass.AdCaster, ItemClass.Mage, ItemClass.ApBruiser, ItemClass.Boots, ItemClass.Generic),
        };

    /// <summary>
    /// Each preferred set is a subset of the same archetype's allowed set. A preferred class
    /// outside the allowed set would never be reached, because the allowed check rejects the item
    /// first. Any overlap here yields the score 13.
    /// </summary>
    public static readonly IReadOnlyDictionary<ChampionArchetype, IReadOnlySet<ItemClass>> PreferredClasses =
        new Dictionary<ChampionArchetype, IReadOnlySet<ItemClass>>
        {
            [ChampionArchetype.Marksman]    = C(ItemClass.Marksman),
            [ChampionArchetype.AdCaster]    = C(ItemClass.AdCaster, ItemClass.Marksman),
            [ChampionArchetype.AdAssassin]  = C(ItemClass.Assassin),
            [ChampionArchetype.AdBruiser]   = C(ItemClass.Bruiser),
            [ChampionArchetype.ApMage]      = C(ItemClass.Mage),
            [ChampionArchetype.ApAssassin]  = C(ItemClass.Mage),
            [ChampionArchetype.ApBruiser]   = C(ItemClass.ApBruiser),
            [ChampionArchetype.Tank]        = C(ItemClass.Tank),
            [ChampionArchetype.Enchanter]   = C(ItemClass.Enchanter),
            [ChampionArchetype.TankSupport] = C(ItemClass.Tank, ItemClass.Enchanter),
            [ChampionArchetype.Hybrid]      = C(ItemClass.Marksman, ItemClass.Mage, ItemClass.ApBruiser),
        };

    /// <summary>
    /// Builds a hash set, so a class repeated in the arguments collapses to one entry.
    /// </summary>
    private static IReadOnlySet<ItemClass> C(params ItemClass[] values)
        => values.ToHashSet();
}

/// <summary>
/// Position-driven archetype override first,
/// then explicit champion tables, then attack/defense/magic stat thresholds.
/// </summary>
public sealed class ChampionClassifier
{
    /// <summary>
    /// A null champion gives an empty name, no tags and stats of 5/5/5. Outside ADC and SUPPORT,
    /// that falls through to Hybrid unless the position override applies, because 5 is not more
    /// than 5 + 2.
    /// </summary>
    public ChampionArchetype Classify(RiotChampion champion, string position)
    {
        var normPos = RoleProfiles.NormalizePosition(position);
        var name = champion?.Name ?? string.Empty;
        // The override wins over everything below, including the explicit name tables.
        var posOverride = RoleProfiles.PositionArchetypeOverride(name, normPos);
        if (posOverride != null) return posOverride.Value;

        // Tags are lowercased so they match the lowercase literals below whatever their original
        // case.
        var tags = champion?.Tags.Select(t => t.ToLowerInvariant()).ToHashSet() ?? [];
        var atk = champion?.Attack ?? 5;
        var def = champion?.Defense ?? 5;
        var mag = champion?.Magic ?? 5;

        if (ChampionArchetypeData.AdCasterChampions.Contains(name)) return ChampionArchetype.AdCaster;
        if (ChampionArchetypeData.HybridChampions.Contains(name))   return ChampionArchetype.Hybrid;
        if (ChampionArchetypeData.ApBruiserChampions.Contains(name)) return ChampionArchetype.ApBruiser;
        if (ChampionArchetypeData.TankChampions.Contains(name) && normPos != "SUPPORT") return ChampionArchetype.Tank;

        if (normPos == "ADC")
        {
            // For example, magic 8 with attack 4 gives ApMage, while magic 8 with attack 6 stays
            // Marksman.
            if (mag >= 8 && atk <= 5) return ChampionArchetype.ApMage;
            return ChampionArchetype.Marksman;
        }
        if (normPos == "SUPPORT")
        {
            // Order matters here: the tank test runs before the assassin, marksman and fighter
            // tests. A champion with defense 8 and no tank tag still becomes TankSupport.
            if (tags.Contains("tank") || def >= 8) return ChampionArchetype.TankSupport;
            if (tags.Contains("assassin")) return mag > atk ? ChampionArchetype.ApAssassin : ChampionArchetype.AdAssassin;
            if (tags.Contains("marksman")) return ChampionArchetype.Marksman;
            // A fighter whose magic exceeds its attack skips this line and is judged by the
            // support and mage tag rules.
            if (tags.Contains("fighter") && atk >= mag) return ChampionArchetype.AdBruiser;
            if (tags.Contains("support") && !tags.Contains("mage")) return ChampionArchetype.Enchanter;
            return ChampionArchetype.ApMage;
        }

        // Only positions other than ADC and SUPPORT reach these general rules.
        if (tags.Contains("assassin")) return mag > atk ? ChampionArchetype.ApAssassin : ChampionArchetype.AdAssassin;
        if (tags.Contains("marksman")) return ChampionArchetype.Marksman;
        // The tank tag alone is not enough: with defense below 7, the champion falls on to the
        // fighter and mage tag checks.
        if (tags.Contains("tank") && def >= 7) return ChampionArchetype.Tank;
        // Magic must beat attack by more than one point. Attack 6 with magic 7 gives AdBruiser;
        // magic 8 gives ApBruiser.
        if (tags.Contains("fighter")) return mag > atk + 1 ? ChampionArchetype.ApBruiser : ChampionArchetype.AdBruiser;
        if (tags.Contains("mage")) return ChampionArchetype.ApMage;

        // This is the stat fallback for champions without a decisive tag. Attack 3 with magic 6
        // gives ApMage since 6 > 5. Attack 4 with magic 6 gives neither margin, so it ends as
        // Hybrid.
        if (mag > atk + 2) return ChampionArchetype.ApMage;
        if (atk > mag + 2) return ChampionArchetype.AdBruiser;
        return ChampionArchetype.Hybrid;
    }

    // -------------------------------------------------------------------------
    // Per-item compatibility score with the matching archetype.
    // -------------------------------------------------------------------------
    public CompatibilityResult EvaluateItem(ChampionArchetype archetype, ItemRecord item, string championName = "")
    {
        // A champion-specific allowance bypasses every later check, the melee blocklist included,
        // and returns score 11.
        if (BuildRules.IsSpecialAllowed(championName, item.Name))
            return new CompatibilityResult(true, 11, 0, Strings.T("championArchetypes.partOfChampionSpecificDirection"), null);

        // Block melee-style items on ranged carries.
        var rangedCarry = archetype is ChampionArchetype.Marksman
            or ChampionArchetype.AdCaster
            or ChampionArchetype.Hybrid;
        // The blocklist is matched by exact item name, and only for the three ranged-carry
        // archetypes.
        if (rangedCarry && ItemRoles.MeleeStyleBlocklist.Contains(item.Name))
            return new CompatibilityResult(false, 0, 100, null, Strings.T("championArchetypes.incompatibleWithRangedCarry"));

        // Maw positive nudge for ranged carries.
        if (item.Name == "Maw of Malmortius" && (archetype is ChampionArchetype.Marksman or ChampionArchetype.AdCaster or ChampionArchetype.Hybrid))
            return new CompatibilityResult(true, 2, 0, Strings.T("championArchetypes.adDefensiveResponseToMagicBurst"), null);

        // Non-special generic items must match a concrete archetype lane.
        // They cannot boost carries through the Generic class alone;
        // champion-specific exceptions are handled above.
        if (item.Classes.Count == 1 && item.Classes.Contains(ItemClass.Generic))
        {
            // Hybrid sits in both the AD and AP families, and both bruiser archetypes also sit in
            // the frontline family. A Generic-only item with only an Armor role is rejected for a
            // Marksman. On a Tank the same item passes, then scores 0 below unless its classes
            // overlap the preferred set or include Defensive. These sets are rebuilt on every
            // call.
            var adFamily = new HashSet<ChampionArchetype> { ChampionArchetype.Marksman, ChampionArchetype.AdCaster, ChampionArchetype.AdAssassin, ChampionArchetype.AdBruiser, ChampionArchetype.Hybrid };
            var apFamily = new HashSet<ChampionArchetype> { ChampionArchetype.ApMage, ChampionArchetype.ApAssassin, ChampionArchetype.ApBruiser, ChampionArchetype.Enchanter, ChampionArchetype.Hybrid };
            var frontlineFamily = new HashSet<ChampionArchetype> { ChampionArchetype.AdBruiser, ChampionArchetype.ApBruiser, ChampionArchetype.Tank, ChampionArchetype.TankSupport };
            var adRoles = new HashSet<ItemRole> { ItemRole.PhysicalOffense, ItemRole.AttackSpeed, ItemRole.OnHit, ItemRole.Lethality };
            var apRoles = new HashSet<ItemRole> { ItemRole.MagicOffense, ItemRole.MagicPenetration };
            var frontlineRoles = new HashSet<ItemRole> { ItemRole.Health, ItemRole.Armor, ItemRole.MagicResist, ItemRole.AntiBurst, ItemRole.Peel };
            var matchesLane = (adFamily.Contains(archetype) && item.Roles.Overlaps(adRoles))
                || (apFamily.Contains(archetype) && item.Roles.Overlaps(apRoles))
                || (frontlineFamily.Contains(archetype) && item.Roles.Overlaps(frontlineRoles));
            // A Generic-only item that matches a lane continues to the allowed and preferred table
            // checks rather than returning here.
            if (!matchesLane)
                return new CompatibilityResult(false, 0, 100, null,
                    Strings.T("championArchetypes.genericNoClearSynergy"));
        }

        // Generic items are allowed on every archetype.
        var allowed = ChampionArchetypeData.AllowedClasses.GetValueOrDefault(archetype, new HashSet<ItemClass> { ItemClass.Generic });
        // The Generic-only fallback set matters only for an archetype missing from AllowedClasses.
        if (!item.Classes.Overlaps(allowed))
            return new CompatibilityResult(false, 0, 100, null,
                Strings.T("championArchetypes.incompatibleWithArchetype", EnumLabels.Label(archetype)));

        var preferred = ChampionArchetypeData.PreferredClasses.GetValueOrDefault(archetype, new HashSet<ItemClass>());
        // A preferred match takes priority over the Defensive bonus below.
        if (item.Classes.Overlaps(preferred))
            return new CompatibilityResult(true, 13, 0, Strings.T("championArchetypes.matchesArchetype", EnumLabels.Label(archetype)), null);
        // An item reaches here only after passing the allowed check, so Defensive gives its 2 on
        // any archetype where another of its classes is allowed. Otherwise, an allowed item scores
        // 0.
        if (item.Classes.Contains(ItemClass.Defensive))
            return new CompatibilityResult(true, 2, 0, null, null);
        return new CompatibilityResult(true, 0, 0, null, null);
    }
}
