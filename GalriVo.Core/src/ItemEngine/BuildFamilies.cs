/*
 * Classifies items into build families, then uses those families to choose a build direction and
 * to score candidate items. BuildFamilies maps an item to families through a fixed name table or,
 * failing that, through its classes and roles. BuildFamilyResolver combines the champion identity
 * from ChampionBuilds with the owned items in three steps: a lock item, then families weighted by
 * owned item cost, then the identity's primary family. BuildPathEvaluator works separately: it
 * turns game time and the completed-item count into a stage, then adds bonus and penalty points
 * for one candidate. Each class reads items through the ItemCatalog given to its constructor.
 */
using GalriVo.Core.Localization;
namespace GalriVo.Core.ItemEngine;

public static class BuildFamilies
{
    /// <summary>
    /// Builds a set from the listed families, so a repeated family collapses into one entry.
    /// </summary>
    private static IReadOnlySet<BuildFamily> F(params BuildFamily[] values) => values.ToHashSet();

    /// <summary>
    /// Exact, case-sensitive name table that replaces the class and role derivation in ItemFamilies
    /// entirely. A listed item gets only these families, with no Boots, Generic or derived
    /// LethalityCrit added.
    /// </summary>
    public static readonly IReadOnlyDictionary<string, IReadOnlySet<BuildFamily>> FamilyItemOverrides = new Dictionary<string, IReadOnlySet<BuildFamily>>
    {
        ["Umbral Glaive"] = F(BuildFamily.Lethality),
        ["Hubris"] = F(BuildFamily.Lethality),
        ["The Collector"] = F(BuildFamily.Crit, BuildFamily.Lethality, BuildFamily.LethalityCrit),
        ["Infinity Edge"] = F(BuildFamily.Crit),
        ["Phantom Dancer"] = F(BuildFamily.Crit),
        ["Runaan's Hurricane"] = F(BuildFamily.Crit),
        ["Rapid Firecannon"] = F(BuildFamily.Crit),
        ["Lord Dominik's Regards"] = F(BuildFamily.Crit),
        ["Mortal Reminder"] = F(BuildFamily.Crit),
        ["Bloodthirster"] = F(BuildFamily.Crit),
        ["Yun Tal Wildarrows"] = F(BuildFamily.Crit),
        ["Essence Reaver"] = F(BuildFamily.Crit, BuildFamily.AdCaster),
        ["Kraken Slayer"] = F(BuildFamily.OnHit),
        ["Guinsoo's Rageblade"] = F(BuildFamily.OnHit, BuildFamily.Hybrid),
        ["Terminus"] = F(BuildFamily.OnHit, BuildFamily.Hybrid),
        ["Blade of The Ruined King"] = F(BuildFamily.OnHit, BuildFamily.Bruiser),
        ["Wit's End"] = F(BuildFamily.OnHit),
        ["Nashor's Tooth"] = F(BuildFamily.ApDps, BuildFamily.OnHit, BuildFamily.Hybrid),
        ["Trinity Force"] = F(BuildFamily.AdCaster, BuildFamily.Bruiser),
        ["Manamune"] = F(BuildFamily.AdCaster),
        ["Muramana"] = F(BuildFamily.AdCaster),
        ["Spear of Shojin"] = F(BuildFamily.AdCaster, BuildFamily.Bruiser),
        ["Eclipse"] = F(BuildFamily.AdCaster, BuildFamily.Bruiser, BuildFamily.Lethality),
        ["Serylda's Grudge"] = F(BuildFamily.AdCaster, BuildFamily.Lethality),
        ["Youmuu's Ghostblade"] = F(BuildFamily.Lethality),
        ["Opportunity"] = F(BuildFamily.Lethality),
        ["Edge of Night"] = F(BuildFamily.Lethality, BuildFamily.Defensive),
        ["Axiom Arc"] = F(BuildFamily.Lethality),
        ["Profane Hydra"] = F(BuildFamily.Lethality),
        ["Serpent's Fang"] = F(BuildFamily.Lethality),
        ["Stridebreaker"] = F(BuildFamily.Bruiser),
        ["Sterak's Gage"] = F(BuildFamily.Bruiser, BuildFamily.Defensive),
        ["Black Cleaver"] = F(BuildFamily.Bruiser, BuildFamily.AdCaster),
        ["Death's Dance"] = F(BuildFamily.Bruiser, BuildFamily.Defensive),
        ["Sundered Sky"] = F(BuildFamily.Bruiser),
        ["Titanic Hydra"] = F(BuildFamily.Bruiser),
        ["Ravenous Hydra"] = F(BuildFamily.Bruiser),
        ["Hullbreaker"] = F(BuildFamily.Bruiser),
        ["Chempunk Chainsword"] = F(BuildFamily.Bruiser),
        ["Maw of Malmortius"] = F(BuildFamily.Defensive),
        ["Guardian Angel"] = F(BuildFamily.Defensive),
        ["Luden's Companion"] = F(BuildFamily.ApBurst),
        ["Stormsurge"] = F(BuildFamily.ApBurst),
        ["Shadowflame"] = F(BuildFamily.ApBurst),
        ["Rabadon's Deathcap"] = F(BuildFamily.ApBurst, BuildFamily.ApDps),
        ["Void Staff"] = F(BuildFamily.ApBurst, BuildFamily.ApDps),
        ["Blackfire Torch"] = F(BuildFamily.ApDps),
        ["Liandry's Torment"] = F(BuildFamily.ApDps),
        ["Riftmaker"] = F(BuildFamily.ApDps),
        ["Rylai's Crystal Scepter"] = F(BuildFamily.ApDps),
        ["Cosmic Drive"] = F(BuildFamily.ApDps),
        ["Zhonya's Hourglass"] = F(BuildFamily.ApBurst, BuildFamily.ApDps, BuildFamily.Defensive),
        ["Banshee's Veil"] = F(BuildFamily.ApBurst, BuildFamily.ApDps, BuildFamily.Defensive),
        ["Morellonomicon"] = F(BuildFamily.ApBurst, BuildFamily.ApDps),
        ["Sunfire Aegis"] = F(BuildFamily.Tank),
        ["Hollow Radiance"] = F(BuildFamily.Tank),
        ["Thornmail"] = F(BuildFamily.Tank),
        ["Randuin's Omen"] = F(BuildFamily.Tank, BuildFamily.Defensive),
        ["Frozen Heart"] = F(BuildFamily.Tank, BuildFamily.Defensive),
        ["Force of Nature"] = F(BuildFamily.Tank, BuildFamily.Defensive),
        ["Kaenic Rookern"] = F(BuildFamily.Tank, BuildFamily.Defensive),
        ["Spirit Visage"] = F(BuildFamily.Tank, BuildFamily.Defensive),
        ["Jak'Sho, The Protean"] = F(BuildFamily.Tank, BuildFamily.Defensive),
        ["Warmog's Armor"] = F(BuildFamily.Tank),
        ["Heartsteel"] = F(BuildFamily.Tank),
        ["Dead Man's Plate"] = F(BuildFamily.Tank, BuildFamily.Bruiser),
        ["Unending Despair"] = F(BuildFamily.Tank),
        ["Abyssal Mask"] = F(BuildFamily.Tank),
        ["Iceborn Gauntlet"] = F(BuildFamily.Tank, BuildFamily.Bruiser),
        ["Moonstone Renewer"] = F(BuildFamily.Enchanter),
        ["Ardent Censer"] = F(BuildFamily.Enchanter),
        ["Redemption"] = F(BuildFamily.Enchanter, BuildFamily.TankSupport),
        ["Mikael's Blessing"] = F(BuildFamily.Enchanter),
        ["Staff of Flowing Water"] = F(BuildFamily.Enchanter),
        ["Echoes of Helia"] = F(BuildFamily.Enchanter),
        ["Shurelya's Battlesong"] = F(BuildFamily.Enchanter),
        ["Locket of the Iron Solari"] = F(BuildFamily.TankSupport),
        ["Knight's Vow"] = F(BuildFamily.TankSupport),
        ["Zeke's Convergence"] = F(BuildFamily.TankSupport)
    };

    /// <summary>
    /// Precedence is the override table, then boots, then derivation. Example: an unlisted item
    /// with roles CriticalStrike and Lethality gets Crit and Lethality, then LethalityCrit. One
    /// with MagicOffense and AttackSpeed gets Hybrid instead of ApDps, and one matching nothing
    /// gets Generic.
    /// </summary>
    public static IReadOnlySet<BuildFamily> ItemFamilies(ItemRecord item)
    {
        // The stored set instance is returned as is, so every call for that name yields the same
        // object.
        if (FamilyItemOverrides.TryGetValue(item.Name, out var overrideFamilies)) return overrideFamilies;
        // A boots item is only Boots, whatever other classes or roles it carries.
        if (item.Boots || item.Classes.Contains(ItemClass.Boots)) return new HashSet<BuildFamily> { BuildFamily.Boots };
        var families = new HashSet<BuildFamily>();
        var roles = item.Roles;
        if (item.Classes.Contains(ItemClass.Defensive)) families.Add(BuildFamily.Defensive);
        if (item.Classes.Contains(ItemClass.Tank)) families.Add(BuildFamily.Tank);
        if (item.Classes.Contains(ItemClass.Enchanter)) families.Add(BuildFamily.Enchanter);
        if (item.Classes.Contains(ItemClass.Bruiser)) families.Add(BuildFamily.Bruiser);
        if (item.Classes.Contains(ItemClass.Assassin) || roles.Contains(ItemRole.Lethality)) families.Add(BuildFamily.Lethality);
        if (item.Classes.Contains(ItemClass.AdCaster) || roles.Contains(ItemRole.Spellblade)) families.Add(BuildFamily.AdCaster);
        if (roles.Contains(ItemRole.CriticalStrike)) families.Add(BuildFamily.Crit);
        if (roles.Contains(ItemRole.OnHit)) families.Add(BuildFamily.OnHit);
        // MagicOffense yields exactly one of Hybrid or ApDps. ApBurst and TankSupport are never
        // derived here; they come only from the override table.
        if (roles.Contains(ItemRole.MagicOffense)) families.Add(roles.Contains(ItemRole.AttackSpeed) || roles.Contains(ItemRole.OnHit) ? BuildFamily.Hybrid : BuildFamily.ApDps);
        // Must follow the Crit and Lethality checks so that both are already in the set.
        if (families.Contains(BuildFamily.Crit) && families.Contains(BuildFamily.Lethality)) families.Add(BuildFamily.LethalityCrit);
        // Guarantees a non-empty result for items with no recognised class or role.
        if (families.Count == 0) families.Add(BuildFamily.Generic);
        return families;
    }

    /// <summary>
    /// Owning any of these names, matched exactly against OwnedItem.Name, fixes the family in
    /// Resolve via LockedFamily.
    /// </summary>
    public static readonly IReadOnlyDictionary<string, BuildFamily> FamilyLockItems = new Dictionary<string, BuildFamily>
    {
        ["Infinity Edge"] = BuildFamily.Crit,
        ["Guinsoo's Rageblade"] = BuildFamily.OnHit,
        ["Trinity Force"] = BuildFamily.AdCaster,
        ["Manamune"] = BuildFamily.AdCaster,
        ["Muramana"] = BuildFamily.AdCaster,
        ["Rabadon's Deathcap"] = BuildFamily.ApBurst,
        ["Riftmaker"] = BuildFamily.ApDps,
        ["Stridebreaker"] = BuildFamily.Bruiser,
        ["Heartsteel"] = BuildFamily.Tank,
        ["Moonstone Renewer"] = BuildFamily.Enchanter
    };
}

/// <summary>
/// Chooses the build family to follow from the champion identity and the owned items. It returns
/// the choice together with the allowed and forbidden families, a localized reason and the
/// identity.
/// </summary>
public sealed class BuildFamilyResolver
{
    private readonly ItemCatalog _catalog;
    public BuildFamilyResolver(ItemCatalog catalog) => _catalog = catalog;

    /// <summary>
    /// The first two tiers narrow the allowed set to CompatibleForLock plus the chosen family and
    /// Boots. The last tier keeps the identity's full allowed set.
    /// </summary>
    public BuildSelection Resolve(string championName, ChampionArchetype archetype, IReadOnlyList<OwnedItem> ownedItems, string position = "")
    {
        var identity = ChampionBuilds.IdentityFor(championName, archetype, position);
        var locked = LockedFamily(ownedItems);
        // A lock item whose family the identity does not allow is ignored, and control falls
        // through to the evidence step.
        if (locked.HasValue && identity.Allowed.Contains(locked.Value))
        {
            var family = locked.Value;
            var allowed = CompatibleForLock(identity, family).ToHashSet();
            allowed.Add(family);
            allowed.Add(BuildFamily.Boots);
            return new BuildSelection(family, allowed, identity.Forbidden, Strings.T("buildFamilyResolver.buildLockedToFamily", EnumLabels.Label(family)), identity);
        }

        // Enchanter, TankSupport and Generic never count as evidence, so item evidence alone
        // cannot switch the build to them.
        var evidence = FamilyEvidence(ownedItems)
            .Where(pair => identity.Allowed.Contains(pair.Key) && pair.Key is not (BuildFamily.Enchanter or BuildFamily.TankSupport or BuildFamily.Generic))
            .ToList();
        if (evidence.Count > 0)
        {
            // OrderByDescending is stable, so equal scores keep the evidence dictionary's
            // enumeration order.
            var (bestFamily, bestPoints) = evidence.OrderByDescending(p => p.Value).First();
            // Reaching 2.0 takes two items costing 2000 or more, or one such item plus three
            // cheaper ones (1.0 + 3 × 0.35 = 2.05), or six cheap ones (2.1). If the strongest
            // family is already the primary, execution falls to the default return instead.
            if (bestPoints >= 2.0 && bestFamily != identity.Primary)
            {
                var allowed = CompatibleForLock(identity, bestFamily).ToHashSet();
                allowed.Add(bestFamily);
                allowed.Add(BuildFamily.Boots);
                return new BuildSelection(bestFamily, allowed, identity.Forbidden, Strings.T("buildFamilyResolver.itemsLockedFamily", EnumLabels.Label(bestFamily)), identity);
            }
        }

        return new BuildSelection(identity.Primary, identity.Allowed, identity.Forbidden, Strings.T("buildFamilyResolver.defaultChampionDirection", EnumLabels.Label(identity.Primary)), identity);
    }

    /// <summary>
    /// Returns the family of the first lock item in list order. Any later lock items are not
    /// considered.
    /// </summary>
    private static BuildFamily? LockedFamily(IReadOnlyList<OwnedItem> ownedItems)
    {
        foreach (var item in ownedItems)
        {
            if (BuildFamilies.FamilyLockItems.TryGetValue(item.Name, out var family)) return family;
        }
        return null;
    }

    /// <summary>
    /// Sums a weight per family over owned items that are non-consumable, found in the catalog and
    /// not boots. An item adds its full weight to every family it belongs to, so one override item
    /// can feed three families at once.
    /// </summary>
    private Dictionary<BuildFamily, double> FamilyEvidence(IReadOnlyList<OwnedItem> ownedItems)
    {
        var evidence = new Dictionary<BuildFamily, double>();
        foreach (var owned in ownedItems)
        {
            if (owned.Consumable) continue;
            var item = _catalog.GetByName(owned.Name);
            if (item is null || item.Boots) continue;
            // Example: a 2000-cost item adds 1.0, while a 1999-cost item adds 0.35.
            var weight = item.TotalCost >= 2000 ? 1.0 : 0.35;
            foreach (var family in BuildFamilies.ItemFamilies(item))
            {
                evidence[family] = evidence.GetValueOrDefault(family) + weight;
            }
        }
        return evidence;
    }

    /// <summary>
    /// Keeps only those of the identity's compatible families that are the locked family or one of
    /// Crit, Lethality, LethalityCrit and Hybrid. Callers add the locked family and Boots back
    /// afterwards because either may be absent from Compatible.
    /// </summary>
    private static IReadOnlySet<BuildFamily> CompatibleForLock(ChampionBuildIdentity identity, BuildFamily locked)
    {
        var required = new HashSet<BuildFamily> { locked, BuildFamily.Crit, BuildFamily.Lethality, BuildFamily.LethalityCrit, BuildFamily.Hybrid };
        return identity.Compatible.Where(required.Contains).ToHashSet();
    }
}

/// <summary>
/// Scores one candidate item against the champion's core path, the current build stage and enemy
/// threat levels. Bonus and penalty are kept as separate sums, each with localized reasons or
/// warnings.
/// </summary>
public sealed class BuildPathEvaluator
{
    private readonly ItemCatalog _catalog;
    public BuildPathEvaluator(ItemCatalog catalog) => _catalog = catalog;

    /// <summary>
    /// Thresholds are 840 and 1800 (14 × 60 and 30 × 60). Example: 900 with one completed item
    /// fails the first test on time and passes the second, giving Mid. 600 with two completed items
    /// is also Mid, and four or more completed items always give Late.
    /// </summary>
    public BuildStage DetectStage(double gameTime, IReadOnlyList<OwnedItem> ownedItems)
    {
        var completed = CompletedItemCount(ownedItems);
        if (gameTime < 14.0 * 60 && completed <= 1) return BuildStage.Early;
        if (gameTime < 30.0 * 60 && completed <= 3) return BuildStage.Mid;
        return BuildStage.Late;
    }

    public BuildEvaluation Evaluate(
        string championName,
        ChampionArchetype archetype,
        ItemRecord candidate,
        IReadOnlyList<OwnedItem> ownedItems,
        double gameTime,
        ThreatAnalysis threats,
        string position = "")
    {
        var stage = DetectStage(gameTime, ownedItems);
        // Lower-cased so that NextAvailableCore matches core path names ignoring case. The
        // candidate name itself is compared to path entries exactly.
        var owned = ownedItems.Select(i => i.Name.ToLowerInvariant()).ToHashSet();
        var why = new List<string>();
        var warnings = new List<string>();
        var bonus = 0.0;
        var penalty = 0.0;

        var identity = ChampionBuilds.IdentityFor(championName, archetype, position);
        var nextCore = NextAvailableCore(identity.CorePath, owned);
        // Only the first unowned core item gets 27. Every other core path entry, including one
        // already owned, gets 10.
        if (nextCore == candidate.Name)
        {
            bonus += 27;
            why.Add(Strings.T("buildPathEvaluator.nextCoreItem"));
        }
        else if (identity.CorePath.Contains(candidate.Name))
        {
            bonus += 10;
            why.Add(Strings.T("buildPathEvaluator.partOfCorePath"));
        }

        // Mid-stage boots get no stage adjustment, and the Late penalty adds no warning.
        if (candidate.Boots)
        {
            if (stage == BuildStage.Early)
            {
                bonus += 9;
                why.Add(Strings.T("buildPathEvaluator.bootsGoodEarlyGame"));
            }
            else if (stage == BuildStage.Late)
            {
                penalty += 5;
            }

            // These name-specific bonuses stack with the stage bonus. For example, treads in Early
            // facing 0.6 crowd-control threat get 9 + 20 = 29.
            if (candidate.Name == "Mercury's Treads" && (threats.CrowdControlThreat >= 0.6 || threats.MagicShare >= 0.62))
            {
                bonus += 20;
                why.Add(Strings.T("buildPathEvaluator.mercuryTreadsAnswerMagicCc"));
            }
            if (candidate.Name == "Plated Steelcaps" && threats.PhysicalShare >= 0.72)
            {
                bonus += 16;
                why.Add(Strings.T("buildPathEvaluator.steelcapsAnswerPhysicalPressure"));
            }
        }

        // The emergency test only changes the outcome in Early and Mid; Late defensive items
        // always get +8.
        var defensive = candidate.Classes.Contains(ItemClass.Defensive);
        var emergency = IsEmergency(candidate, threats);
        if (defensive && stage == BuildStage.Early)
        {
            if (emergency)
            {
                bonus += 12;
                why.Add(Strings.T("buildPathEvaluator.threatBigEnoughForDefensiveDeviation"));
            }
            else
            {
                // Example: a defensive item in Early nets 22 penalty without an emergency, versus
                // a 12 bonus with one.
                penalty += 22;
                warnings.Add(Strings.T("buildPathEvaluator.earlyDefensiveItemWarning"));
            }
        }
        else if (defensive && stage == BuildStage.Mid)
        {
            if (emergency)
            {
                bonus += 9;
                why.Add(Strings.T("buildPathEvaluator.justifiedByMainThreat"));
            }
            else penalty += 4;
        }
        else if (defensive && stage == BuildStage.Late)
        {
            bonus += 8;
            why.Add(Strings.T("buildPathEvaluator.suitableForLateGame"));
        }

        // Bonus and penalty are returned as separate non-negative totals, not netted.
        return new BuildEvaluation(stage, bonus, penalty, why, warnings);
    }

    /// <summary>
    /// An item counts as completed when the catalog knows it, it is not boots and it costs at least
    /// 2000. This is the same cost line that gives full weight in FamilyEvidence.
    /// </summary>
    private int CompletedItemCount(IReadOnlyList<OwnedItem> ownedItems)
    {
        var count = 0;
        foreach (var owned in ownedItems)
        {
            if (owned.Consumable) continue;
            var item = _catalog.GetByName(owned.Name);
            if (item is not null && !item.Boots && item.TotalCost >= 2000) count++;
        }
        return count;
    }

    /// <summary>
    /// Returns null when every path entry is owned or the path is empty. Null never equals a
    /// candidate name, so no 27 bonus is given in that case.
    /// </summary>
    private static string? NextAvailableCore(IReadOnlyList<string> path, HashSet<string> ownedNames)
    {
        foreach (var name in path)
        {
            if (!ownedNames.Contains(name.ToLowerInvariant())) return name;
        }
        return null;
    }

    /// <summary>
    /// Returns on the first match. With burst threat at 0.78 or more, an anti-burst item qualifies
    /// at lower share thresholds (0.58 magic, 0.62 physical); otherwise it needs 0.76 or 0.8, like
    /// any resist item.
    /// </summary>
    private static bool IsEmergency(ItemRecord candidate, ThreatAnalysis threats)
    {
        var roles = candidate.Roles;
        if (roles.Contains(ItemRole.AntiHeal) && threats.HealingThreat >= 0.72) return true;
        if (roles.Contains(ItemRole.AntiCrit) && threats.CriticalStrikeThreat >= 0.68) return true;
        if (roles.Contains(ItemRole.AntiAttackSpeed) && threats.AttackSpeedThreat >= 0.7) return true;
        if (roles.Contains(ItemRole.AntiBurst) && threats.BurstThreat >= 0.78)
        {
            if (roles.Contains(ItemRole.MagicResist) && threats.MagicShare >= 0.58) return true;
            if (roles.Contains(ItemRole.Armor) && threats.PhysicalShare >= 0.62) return true;
        }
        if (roles.Contains(ItemRole.MagicResist) && threats.MagicShare >= 0.76) return true;
        if (roles.Contains(ItemRole.Armor) && threats.PhysicalShare >= 0.8) return true;
        return false;
    }
}
