/*
 * Holds fixed build tables keyed by champion name, by champion and position, and by archetype,
 * plus a rule that decides whether a defensive item may be bought outside the planned build.
 * IdentityFor resolves a ChampionBuildIdentity by trying the position table first, then the
 * champion table, then the archetype table, so a more specific entry hides a broader one. Every
 * table is built once by static initializers through the Set, Forbidden and Names helpers and is
 * exposed through read-only interfaces. EmergencyRuleEvaluator does not read the tables: it
 * compares an item's classes and roles with threat scores and returns an EmergencyDecision
 * carrying a bonus or a penalty.
 */
namespace GalriVo.Core.ItemEngine;

public static class ChampionBuilds
{
    /// <summary>
    /// Nine families count as offensive; Tank, Enchanter, TankSupport, Defensive, Boots and Generic
    /// are not in this set, so no identity's third argument can contain them. Tank-style entries
    /// pass this whole set as that third argument.
    /// </summary>
    public static readonly IReadOnlySet<BuildFamily> AllOffensiveFamilies = new HashSet<BuildFamily>
    { BuildFamily.Crit, BuildFamily.OnHit, BuildFamily.Lethality, BuildFamily.LethalityCrit, BuildFamily.AdCaster,
      BuildFamily.ApBurst, BuildFamily.ApDps, BuildFamily.Bruiser, BuildFamily.Hybrid };

    /// <summary>
    /// Keys are exact champion display names compared with the default ordinal, case-sensitive
    /// string comparison, so spelling and apostrophes must match the caller's names. In every entry
    /// of the three tables, the third argument equals the offensive families named in neither of
    /// the first two arguments; for Jinx, Forbidden(Crit, OnHit) keeps the other seven of the nine,
    /// and new entries must keep the same pattern.
    /// </summary>
    public static readonly IReadOnlyDictionary<string, ChampionBuildIdentity> ChampionIdentities =
        new Dictionary<string, ChampionBuildIdentity>
        {
            ["Miss Fortune"] = new(BuildFamily.LethalityCrit, Set(BuildFamily.Lethality, BuildFamily.Crit),
                Forbidden(BuildFamily.LethalityCrit, BuildFamily.Lethality, BuildFamily.Crit),
                ["Hubris", "Boots of Swiftness", "The Collector", "Infinity Edge", "Lord Dominik's Regards", "Bloodthirster"]),
            ["Kai'Sa"] = new(BuildFamily.OnHit, Set(BuildFamily.Hybrid, BuildFamily.ApDps, BuildFamily.Crit),
                Forbidden(BuildFamily.OnHit, BuildFamily.Hybrid, BuildFamily.ApDps, BuildFamily.Crit),
                ["Kraken Slayer", "Guinsoo's Rageblade", "Nashor's Tooth", "Terminus"]),
            // These champions have their AD/crit build encoded directly in
            // their kit.  Forcing their AP swap options onto them creates
            // implausible hybrid masteries and inflated confidence.
            ["Corki"] = new(BuildFamily.AdCaster, Set(BuildFamily.Crit, BuildFamily.Lethality),
                Forbidden(BuildFamily.AdCaster, BuildFamily.Crit, BuildFamily.Lethality),
                ["Trinity Force", "Manamune", "The Collector", "Infinity Edge"]),
            ["Ezreal"] = new(BuildFamily.AdCaster, Set(BuildFamily.Bruiser),
                Forbidden(BuildFamily.AdCaster, BuildFamily.Bruiser),
                ["Trinity Force", "Manamune", "Spear of Shojin", "Serylda's Grudge"]),
            ["Jinx"] = new(BuildFamily.Crit, Set(BuildFamily.OnHit),
                Forbidden(BuildFamily.Crit, BuildFamily.OnHit),
                ["Kraken Slayer", "Infinity Edge", "Runaan's Hurricane", "Lord Dominik's Regards"]),
            ["Caitlyn"] = new(BuildFamily.Crit, Set(BuildFamily.Lethality, BuildFamily.LethalityCrit),
                Forbidden(BuildFamily.Crit, BuildFamily.Lethality, BuildFamily.LethalityCrit),
                ["The Collector", "Infinity Edge", "Lord Dominik's Regards", "Rapid Firecannon"]),
            ["Ashe"] = new(BuildFamily.OnHit, Set(BuildFamily.Crit, BuildFamily.AdCaster),
                Forbidden(BuildFamily.OnHit, BuildFamily.Crit, BuildFamily.AdCaster),
                ["Kraken Slayer", "Trinity Force", "Phantom Dancer", "Terminus"]),
            ["Vayne"] = new(BuildFamily.OnHit, Set(BuildFamily.Crit),
                Forbidden(BuildFamily.OnHit, BuildFamily.Crit),
                ["Blade of The Ruined King", "Guinsoo's Rageblade", "Terminus", "Wit's End"]),
            ["Darius"] = new(BuildFamily.Bruiser, Set(BuildFamily.Tank),
                Forbidden(BuildFamily.Bruiser), ["Stridebreaker", "Sterak's Gage", "Dead Man's Plate"]),
            ["Sett"] = new(BuildFamily.Bruiser, Set(BuildFamily.Tank),
                Forbidden(BuildFamily.Bruiser), ["Stridebreaker", "Sterak's Gage", "Black Cleaver"]),
            ["Mordekaiser"] = new(BuildFamily.ApDps, Set(BuildFamily.Tank),
                Forbidden(BuildFamily.ApDps), ["Rylai's Crystal Scepter", "Riftmaker", "Liandry's Torment"]),
            ["Dr. Mundo"] = new(BuildFamily.Tank, Set(), AllOffensiveFamilies,
                ["Heartsteel", "Warmog's Armor", "Spirit Visage"]),
            ["Malphite"] = new(BuildFamily.Tank, Set(BuildFamily.ApBurst),
                Forbidden(BuildFamily.ApBurst), ["Sunfire Aegis"]),
            ["Cho'Gath"] = new(BuildFamily.Tank, Set(BuildFamily.ApBurst),
                Forbidden(BuildFamily.ApBurst), ["Heartsteel", "Sunfire Aegis"]),
        };

    /// <summary>
    /// IdentityFor checks this table first. An entry matches only when the normalized position
    /// equals "SUPPORT" exactly, so these champions keep their ChampionIdentities or archetype
    /// build in every other position; Ashe, for instance, resolves to AdCaster here but to OnHit
    /// elsewhere.
    /// </summary>
    public static readonly IReadOnlyDictionary<(string Champion, string Position), ChampionBuildIdentity> PositionBuilds =
        new Dictionary<(string, string), ChampionBuildIdentity>
        {
            [("Pantheon", "SUPPORT")] = new(BuildFamily.Lethality, Set(BuildFamily.Bruiser, BuildFamily.AdCaster),
                Forbidden(BuildFamily.Lethality, BuildFamily.Bruiser, BuildFamily.AdCaster), ["Umbral Glaive", "Black Cleaver", "Edge of Night"]),
            [("Pyke", "SUPPORT")] = new(BuildFamily.Lethality, Set(),
                Forbidden(BuildFamily.Lethality), ["Umbral Glaive", "Youmuu's Ghostblade", "Edge of Night"]),
            [("Senna", "SUPPORT")] = new(BuildFamily.LethalityCrit, Set(BuildFamily.Lethality, BuildFamily.Crit),
                Forbidden(BuildFamily.LethalityCrit, BuildFamily.Lethality, BuildFamily.Crit), ["Umbral Glaive", "The Collector", "Infinity Edge"]),
            [("Ashe", "SUPPORT")] = new(BuildFamily.AdCaster, Set(BuildFamily.Lethality),
                Forbidden(BuildFamily.AdCaster, BuildFamily.Lethality), ["Umbral Glaive", "Black Cleaver", "Serylda's Grudge"]),
            [("Brand", "SUPPORT")] = new(BuildFamily.ApDps, Set(BuildFamily.ApBurst),
                Forbidden(BuildFamily.ApDps, BuildFamily.ApBurst), ["Blackfire Torch", "Liandry's Torment", "Morellonomicon"]),
            [("Morgana", "SUPPORT")] = new(BuildFamily.ApDps, Set(BuildFamily.ApBurst, BuildFamily.Enchanter),
                Forbidden(BuildFamily.ApDps, BuildFamily.ApBurst), ["Blackfire Torch", "Zhonya's Hourglass", "Liandry's Torment"]),
            [("Lux", "SUPPORT")] = new(BuildFamily.ApBurst, Set(BuildFamily.Enchanter),
                Forbidden(BuildFamily.ApBurst), ["Luden's Companion", "Horizon Focus", "Shadowflame"]),
            [("Swain", "SUPPORT")] = new(BuildFamily.ApDps, Set(BuildFamily.Tank),
                Forbidden(BuildFamily.ApDps), ["Rylai's Crystal Scepter", "Liandry's Torment", "Riftmaker"]),
        };

    /// <summary>
    /// This is IdentityFor's final fallback and is read with the indexer rather than TryGetValue,
    /// so any archetype passed in must have an entry here or the lookup throws
    /// KeyNotFoundException. All eleven archetypes that EnumLabels names are present.
    /// </summary>
    public static readonly IReadOnlyDictionary<ChampionArchetype, ChampionBuildIdentity> ArchetypeBuilds =
        new Dictionary<ChampionArchetype, ChampionBuildIdentity>
        {
            [ChampionArchetype.Marksman] = new(BuildFamily.Crit, Set(BuildFamily.OnHit),
                Forbidden(BuildFamily.Crit, BuildFamily.OnHit), ["Kraken Slayer", "Infinity Edge", "Phantom Dancer"]),
            [ChampionArchetype.AdCaster] = new(BuildFamily.AdCaster, Set(BuildFamily.Crit, BuildFamily.Lethality),
                Forbidden(BuildFamily.AdCaster, BuildFamily.Crit, BuildFamily.Lethality), ["Trinity Force", "Manamune", "Spear of Shojin"]),
            [ChampionArchetype.AdAssassin] = new(BuildFamily.Lethality, Set(BuildFamily.Bruiser),
                Forbidden(BuildFamily.Lethality, BuildFamily.Bruiser), ["Youmuu's Ghostblade", "Opportunity", "Edge of Night"]),
            [ChampionArchetype.AdBruiser] = new(BuildFamily.Bruiser, Set(BuildFamily.Tank, BuildFamily.AdCaster),
                Forbidden(BuildFamily.Bruiser, BuildFamily.AdCaster), ["Stridebreaker", "Black Cleaver", "Sundered Sky"]),
            [ChampionArchetype.ApMage] = new(BuildFamily.ApBurst, Set(BuildFamily.ApDps),
                Forbidden(BuildFamily.ApBurst, BuildFamily.ApDps), ["Luden's Companion", "Blackfire Torch", "Rabadon's Deathcap"]),
            [ChampionArchetype.ApAssassin] = new(BuildFamily.ApBurst, Set(),
                Forbidden(BuildFamily.ApBurst), ["Luden's Companion", "Stormsurge", "Shadowflame"]),
            [ChampionArchetype.ApBruiser] = new(BuildFamily.ApDps, Set(BuildFamily.Tank),
                Forbidden(BuildFamily.ApDps), ["Rylai's Crystal Scepter", "Riftmaker", "Liandry's Torment"]),
            [ChampionArchetype.Tank] = new(BuildFamily.Tank, Set(), AllOffensiveFamilies,
                ["Sunfire Aegis", "Hollow Radiance", "Heartsteel"]),
            [ChampionArchetype.Enchanter] = new(BuildFamily.Enchanter, Set(BuildFamily.ApBurst),
                Forbidden(BuildFamily.ApBurst), ["Moonstone Renewer", "Redemption", "Ardent Censer"]),
            [ChampionArchetype.TankSupport] = new(BuildFamily.TankSupport, Set(BuildFamily.Tank, BuildFamily.Enchanter),
                AllOffensiveFamilies, ["Locket of the Iron Solari", "Knight's Vow", "Zeke's Convergence"]),
            [ChampionArchetype.Hybrid] = new(BuildFamily.Hybrid, Set(BuildFamily.OnHit, BuildFamily.ApDps, BuildFamily.Crit),
                Forbidden(BuildFamily.Hybrid, BuildFamily.OnHit, BuildFamily.ApDps, BuildFamily.Crit), ["Kraken Slayer", "Guinsoo's Rageblade", "Nashor's Tooth"]),
        };

    /// <summary>
    /// Every item listed here also appears in that champion's own item list or in its SUPPORT
    /// entry, for example Umbral Glaive for Pyke. The key carries no position, so Ashe's entry is
    /// found whatever her position, even though Umbral Glaive appears only in her SUPPORT item
    /// list.
    /// </summary>
    public static readonly IReadOnlyDictionary<string, IReadOnlySet<string>> ChampionSpecialAllowedItems =
        new Dictionary<string, IReadOnlySet<string>>
        {
            ["Miss Fortune"] = Names("Hubris"),
            ["Pantheon"] = Names("Umbral Glaive"),
            ["Pyke"] = Names("Umbral Glaive"),
            ["Senna"] = Names("Umbral Glaive"),
            ["Ashe"] = Names("Umbral Glaive"),
        };

    /// <summary>
    /// Only Miss Fortune has an entry. Its items are drawn from the Kai'Sa and Vayne lists, and
    /// none of them is in her own item list; lookups for any other name find no key.
    /// </summary>
    public static readonly IReadOnlyDictionary<string, IReadOnlySet<string>> ChampionOffStyleItems =
        new Dictionary<string, IReadOnlySet<string>>
        {
            ["Miss Fortune"] = Names("Kraken Slayer", "Guinsoo's Rageblade", "Nashor's Tooth",
                "Terminus", "Wit's End", "Blade of The Ruined King"),
        };

    /// <summary>
    /// Takes the families a build may use and returns their complement within AllOffensiveFamilies,
    /// so non-offensive arguments such as Tank have no effect; Forbidden(ApDps) returns the other
    /// eight. AllOffensiveFamilies is declared above the tables that call this helper, so it is
    /// initialized before they run, and moving it below them would make these calls fail during
    /// static initialization.
    /// </summary>
    private static IReadOnlySet<BuildFamily> Forbidden(params BuildFamily[] allowed) =>
        AllOffensiveFamilies.Except(allowed).ToHashSet();

    /// <summary>
    /// Each call builds a new HashSet with the default comparer, so duplicates collapse and Set()
    /// yields an empty set.
    /// </summary>
    private static IReadOnlySet<BuildFamily> Set(params BuildFamily[] values) => values.ToHashSet();
    /// <summary>
    /// Item names are compared ordinally and case-sensitively, so they must match the caller's item
    /// names exactly.
    /// </summary>
    private static IReadOnlySet<string> Names(params string[] values) => values.ToHashSet();

    /// <summary>
    /// The archetype is consulted only when both name lookups miss. With archetype Marksman, Ashe
    /// at SUPPORT gets the AdCaster identity, Ashe in any other position gets her OnHit champion
    /// entry, and an unlisted marksman gets the Crit archetype entry.
    /// </summary>
    public static ChampionBuildIdentity IdentityFor(string championName, ChampionArchetype archetype, string position = "") =>
        PositionBuilds.TryGetValue((championName, RoleProfiles.NormalizePosition(position)), out var positionIdentity) ? positionIdentity :
        ChampionIdentities.TryGetValue(championName, out var identity) ? identity : ArchetypeBuilds[archetype];
}

/// <summary>
/// Evaluate either allows an item with a Bonus and a Reason, or rejects it with a Penalty and a
/// Warning, and it never sets both Bonus and Penalty.
/// </summary>
public sealed record EmergencyDecision(bool Allowed, double Bonus = 0, double Penalty = 0, string? Reason = null, string? Warning = null);

public sealed class EmergencyRuleEvaluator
{
    /// <summary>
    /// Rules are tried in a fixed order and the first one met returns, so later rules are never
    /// checked once an earlier one passes. Each comparison uses &gt;=, so a score exactly at its
    /// threshold passes.
    /// </summary>
    public EmergencyDecision Evaluate(ItemRecord item, ThreatAnalysis threats, BuildStage stage, ChampionArchetype archetype)
    {
        var roles = item.Roles;
        // Early-stage purchases need stronger threats because every threshold below is raised by
        // 0.10; healing, for example, must reach 0.82 instead of 0.72.
        var earlyGate = stage == BuildStage.Early ? 0.10 : 0;
        // This gate also admits Tank and Enchanter items, not only Defensive ones.
        var genericDefensive = item.Classes.Contains(ItemClass.Defensive)
            || item.Classes.Contains(ItemClass.Tank)
            || item.Classes.Contains(ItemClass.Enchanter);

        // An item with none of the three classes is rejected with the heaviest penalty, 100,
        // before any threat is examined. It reuses the warning key of the final fallback.
        if (!genericDefensive)
            return new(false, Penalty: 100, Warning: Localization.Strings.T("emergencyRules.defensiveItemOutsideBuildNoThreat"));
        if (roles.Contains(ItemRole.AntiHeal) && threats.HealingThreat >= 0.72 + earlyGate) return new(true, Bonus: 18, Reason: Localization.Strings.T("emergencyRules.healingJustifiesEmergencyDeviation"));
        if (roles.Contains(ItemRole.AntiCrit) && threats.CriticalStrikeThreat >= 0.68 + earlyGate) return new(true, Bonus: 18, Reason: Localization.Strings.T("emergencyRules.critJustifiesImmediateResponse"));
        if (roles.Contains(ItemRole.AntiAttackSpeed) && threats.AttackSpeedThreat >= 0.70 + earlyGate) return new(true, Bonus: 18, Reason: Localization.Strings.T("emergencyRules.attackSpeedJustifiesImmediateResponse"));
        // This rule needs both roles and both scores. At Mid stage, MagicShare 0.60 with
        // BurstThreat 0.65 fails because burst is below 0.66; it is the only rule that pays 20.
        if (roles.Contains(ItemRole.MagicResist) && roles.Contains(ItemRole.AntiBurst) && threats.MagicShare >= 0.56 + earlyGate && threats.BurstThreat >= 0.66 + earlyGate) return new(true, Bonus: 20, Reason: Localization.Strings.T("emergencyRules.magicBurstBigEnough"));
        // The physical version asks for a higher damage share (0.64 against 0.56) and more burst
        // (0.68 against 0.66) than the magic rule.
        if (roles.Contains(ItemRole.Armor) && roles.Contains(ItemRole.AntiBurst) && threats.PhysicalShare >= 0.64 + earlyGate && threats.BurstThreat >= 0.68 + earlyGate) return new(true, Bonus: 18, Reason: Localization.Strings.T("emergencyRules.physicalBurstBigEnough"));
        if (roles.Contains(ItemRole.Tenacity) && threats.CrowdControlThreat >= 0.68 + earlyGate) return new(true, Bonus: 18, Reason: Localization.Strings.T("emergencyRules.ccJustifiesImmediateTenacity"));
        // A defensive item whose roles meet no threshold is still rejected, but with the lighter
        // penalty of 28.
        return new(false, Penalty: 28, Warning: Localization.Strings.T("emergencyRules.defensiveItemOutsideBuildNoThreat"));
    }
}
