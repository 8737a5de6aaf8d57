/*
 * Ranks item suggestions for a live player and builds short build previews. Recommend classifies
 * the local champion into an archetype and fetches a plan from the item repository. It then
 * analyzes the enemy team's threats and filters the plan's candidates: it drops unknown or
 * unavailable items, owned items, extra boots and items whose class the archetype does not allow.
 * ScoreItem adds up a base value, plan-position bonuses, threat-weighted role bonuses and the
 * adjustments from the helper scorers for each remaining candidate. Candidates with a positive
 * score are capped at 100, sorted and cut to the limit, while Preview only lists the first
 * available core items of the same plan.
 */
using System.Text.Json;
using GalriVo.Core.LiveGame;

namespace GalriVo.Core.ClassicItems;

public sealed class ClassicItemRecommender
{
    private readonly IChampionRepository _champions;
    private readonly ClassicItemRepository _repository;
    private readonly ChampionProfileRepository _profiles;
    private readonly ClassicChampionClassifier _classifier = new();
    private readonly ClassicThreatAnalyzer _threatAnalyzer;

    /// <summary>
    /// Compatible uses this table to gate items: an item passes only if one of its classes is in
    /// its archetype's set. An archetype missing from the table gets an empty set, so it rejects
    /// every item. Every listed archetype allows Defensive, Boots and Generic items.
    /// </summary>
    private static readonly IReadOnlyDictionary<ClassicArchetype, IReadOnlySet<ClassicItemClass>> AllowedClasses =
        new Dictionary<ClassicArchetype, IReadOnlySet<ClassicItemClass>>
        {
            [ClassicArchetype.Marksman] = Set(ClassicItemClass.Marksman, ClassicItemClass.AdCaster, ClassicItemClass.Defensive, ClassicItemClass.Boots, ClassicItemClass.Generic),
            [ClassicArchetype.AdCaster] = Set(ClassicItemClass.AdCaster, ClassicItemClass.Assassin, ClassicItemClass.Bruiser, ClassicItemClass.Defensive, ClassicItemClass.Boots, ClassicItemClass.Generic),
            [ClassicArchetype.AdAssassin] = Set(ClassicItemClass.Assassin, ClassicItemClass.AdCaster, ClassicItemClass.Bruiser, ClassicItemClass.Defensive, ClassicItemClass.Boots, ClassicItemClass.Generic),
            [ClassicArchetype.AdBruiser] = Set(ClassicItemClass.Bruiser, ClassicItemClass.AdCaster, ClassicItemClass.Tank, ClassicItemClass.Defensive, ClassicItemClass.Boots, ClassicItemClass.Generic),
            [ClassicArchetype.Tank] = Set(ClassicItemClass.Tank, ClassicItemClass.ApBruiser, ClassicItemClass.Defensive, ClassicItemClass.Boots, ClassicItemClass.Generic),
            [ClassicArchetype.ApMage] = Set(ClassicItemClass.Mage, ClassicItemClass.ApBruiser, ClassicItemClass.Defensive, ClassicItemClass.Boots, ClassicItemClass.Generic),
            [ClassicArchetype.ApAssassin] = Set(ClassicItemClass.Mage, ClassicItemClass.ApBruiser, ClassicItemClass.Defensive, ClassicItemClass.Boots, ClassicItemClass.Generic),
            [ClassicArchetype.ApBruiser] = Set(ClassicItemClass.ApBruiser, ClassicItemClass.Mage, ClassicItemClass.Tank, ClassicItemClass.Defensive, ClassicItemClass.Boots, ClassicItemClass.Generic),
            [ClassicArchetype.Enchanter] = Set(ClassicItemClass.Enchanter, ClassicItemClass.Mage, ClassicItemClass.Defensive, ClassicItemClass.Boots, ClassicItemClass.Generic),
            [ClassicArchetype.TankSupport] = Set(ClassicItemClass.SupportTank, ClassicItemClass.Tank, ClassicItemClass.Enchanter, ClassicItemClass.Defensive, ClassicItemClass.Boots, ClassicItemClass.Generic),
            [ClassicArchetype.Hybrid] = Set(ClassicItemClass.Marksman, ClassicItemClass.ApBruiser, ClassicItemClass.Mage, ClassicItemClass.Bruiser, ClassicItemClass.Defensive, ClassicItemClass.Boots, ClassicItemClass.Generic)
        };

    /// <summary>
    /// Overlap with this table earns +14 in ScoreItem instead of the +5 for a merely allowed class.
    /// Every preferred class also appears in the same archetype's allowed set, so a preferred item
    /// always passes Compatible.
    /// </summary>
    private static readonly IReadOnlyDictionary<ClassicArchetype, IReadOnlySet<ClassicItemClass>> PreferredClasses =
        new Dictionary<ClassicArchetype, IReadOnlySet<ClassicItemClass>>
        {
            [ClassicArchetype.Marksman] = Set(ClassicItemClass.Marksman),
            [ClassicArchetype.AdCaster] = Set(ClassicItemClass.AdCaster, ClassicItemClass.Assassin),
            [ClassicArchetype.AdAssassin] = Set(ClassicItemClass.Assassin),
            [ClassicArchetype.AdBruiser] = Set(ClassicItemClass.Bruiser),
            [ClassicArchetype.Tank] = Set(ClassicItemClass.Tank),
            [ClassicArchetype.ApMage] = Set(ClassicItemClass.Mage),
            [ClassicArchetype.ApAssassin] = Set(ClassicItemClass.Mage),
            [ClassicArchetype.ApBruiser] = Set(ClassicItemClass.ApBruiser),
            [ClassicArchetype.Enchanter] = Set(ClassicItemClass.Enchanter),
            [ClassicArchetype.TankSupport] = Set(ClassicItemClass.SupportTank, ClassicItemClass.Enchanter),
            [ClassicArchetype.Hybrid] = Set(ClassicItemClass.Marksman, ClassicItemClass.ApBruiser)
        };

    /// <summary>
    /// OffenseScore reads these two sets. Tank, Enchanter and TankSupport are in neither set and
    /// are not Hybrid, so they get no offense adjustment.
    /// </summary>
    private static readonly IReadOnlySet<ClassicArchetype> PhysicalArchetypes = Set(ClassicArchetype.Marksman, ClassicArchetype.AdCaster, ClassicArchetype.AdAssassin, ClassicArchetype.AdBruiser);
    private static readonly IReadOnlySet<ClassicArchetype> MagicArchetypes = Set(ClassicArchetype.ApMage, ClassicArchetype.ApAssassin, ClassicArchetype.ApBruiser);

    public ClassicItemRepository Repository => _repository;

    /// <summary>
    /// The profile repository and the threat analyzer share this item repository, so catalog
    /// updates from SyncClientCatalog reach threat analysis too.
    /// </summary>
    public ClassicItemRecommender(IChampionRepository champions, ClassicItemRepository? repository = null)
    {
        _champions = champions;
        _repository = repository ?? new ClassicItemRepository();
        _profiles = new ChampionProfileRepository(champions);
        _threatAnalyzer = new ClassicThreatAnalyzer(_profiles, _repository);
    }

    public int SyncClientCatalog(JsonElement payload) => _repository.SyncClientCatalog(payload);

    public (ClassicThreatAnalysis Threats, IReadOnlyList<ClassicItemRecommendation> Recommendations) Recommend(
        LivePlayerSummary localPlayer,
        IReadOnlyList<LivePlayerSummary> allPlayers,
        int limit = 3)
    {
        var champion = _champions.GetChampionByName(localPlayer.ChampionName);
        var archetype = _classifier.Classify(champion, localPlayer.Position);
        var plan = _repository.GetPlan(localPlayer.ChampionName, localPlayer.Position, archetype);
        // Enemies are all players whose Team differs from the local player's.
        var enemyPlayers = allPlayers.Where(p => p.Team != localPlayer.Team).ToList();
        var threats = _threatAnalyzer.Analyze(enemyPlayers);
        // Owned items are kept as normalized names, and every later ownership check normalizes the
        // other side too.
        var owned = localPlayer.Items.Select(i => ClassicItemRepository.NormalizeName(i.Name)).ToHashSet();
        // Boots detection uses a substring match on the raw item name, not a catalog lookup.
        var hasBoots = localPlayer.Items.Any(i => LooksLikeBoots(i.Name));
        // A non-consumable item priced at 1200 or more counts as completed; for example, an item
        // priced 1100 does not.
        var completedItems = localPlayer.Items.Count(i => !i.Consumable && i.Price >= 1_200);
        // Core items come before situational ones, and UniqueNames keeps the first occurrence. An
        // item listed in both lists therefore keeps its core position, and that index later
        // decides the late-candidate penalty in ScoreItem.
        var candidateNames = UniqueNames(plan.CoreItems.Concat(plan.SituationalItems));
        var recommendations = new List<ClassicItemRecommendation>();

        for (var i = 0; i < candidateNames.Count; i++)
        {
            var definition = _repository.GetItem(candidateNames[i]);
            if (definition is null) continue;
            var available = _repository.ResolveAvailable(definition);
            if (available is null) continue;
            var (itemId, displayName, catalogConfirmed) = available.Value;
            // The item is skipped if either the resolved display name or the definition name is
            // already owned.
            if (owned.Contains(ClassicItemRepository.NormalizeName(displayName)) ||
                owned.Contains(ClassicItemRepository.NormalizeName(definition.Name)))
                continue;
            if (definition.Boots && hasBoots) continue;
            if (!Compatible(archetype, definition)) continue;

            var (score, reasons, warnings) = ScoreItem(definition, displayName, localPlayer, archetype, threats, plan.CoreItems, i, owned, hasBoots, completedItems);
            // Heavy penalties can push a score to zero or below, and such items are dropped
            // entirely rather than shown with a low score.
            if (score <= 0) continue;
            recommendations.Add(new ClassicItemRecommendation
            {
                ItemId = itemId,
                Name = displayName,
                Score = Math.Max(0, Math.Min(100, score)),
                Reasons = reasons.Take(6).ToList(),
                Warnings = warnings.Take(4).ToList(),
                CatalogConfirmed = catalogConfirmed
            });
        }

        // List.Sort is not stable, so items with equal scores may not keep their plan order.
        recommendations.Sort((a, b) => b.Score.CompareTo(a.Score));
        // A limit of zero or less still allows one recommendation. The result is empty only when
        // no candidate survived.
        return (threats, recommendations.Take(Math.Max(1, limit)).ToList());
    }

    /// <summary>
    /// Only core items are listed here, with no ownership or compatibility filtering. With a limit
    /// of zero or less, the check after the first add stops the loop, so one name is returned.
    /// </summary>
    public ClassicBuildPreview Preview(string championName, string position, int limit = 5)
    {
        var champion = _champions.GetChampionByName(championName);
        var archetype = _classifier.Classify(champion, position);
        var plan = _repository.GetPlan(championName, position, archetype);
        var names = new List<string>();
        foreach (var candidate in plan.CoreItems)
        {
            var definition = _repository.GetItem(candidate);
            if (definition is null) continue;
            var available = _repository.ResolveAvailable(definition);
            if (available is null) continue;
            names.Add(available.Value.Name);
            if (names.Count >= limit) break;
        }
        return new ClassicBuildPreview(archetype, names, plan.Note);
    }

    private (double Score, List<string> Reasons, List<string> Warnings) ScoreItem(
        ClassicItemDefinition item,
        string displayName,
        LivePlayerSummary localPlayer,
        ClassicArchetype archetype,
        ClassicThreatAnalysis threats,
        IReadOnlyList<string> planCore,
        int candidateIndex,
        HashSet<string> owned,
        bool hasBoots,
        int completedItems)
    {
        var reasons = new List<string>();
        var warnings = new List<string>();
        // Every candidate starts at 10 before any bonus or penalty.
        var score = 10.0;

        if (item.Classes.Overlaps(PreferredClasses.GetValueOrDefault(archetype, Set<ClassicItemClass>())))
        {
            score += 14;
            reasons.Add("Se potrivește arhetipului Classic al campionului");
        }
        else if (item.Classes.Overlaps(AllowedClasses.GetValueOrDefault(archetype, Set<ClassicItemClass>())))
        {
            score += 5;
        }

        // nextIndex is the first core item the player does not own yet, or the core count if all
        // are owned.
        var nextIndex = NextCoreIndex(planCore, owned);
        var normalizedPlan = planCore.Select(ClassicItemRepository.NormalizeName).ToList();
        var normalized = ClassicItemRepository.NormalizeName(item.Name);
        if (normalizedPlan.Contains(normalized))
        {
            var planIndex = normalizedPlan.IndexOf(normalized);
            // The next core item gets +42. Later core items get 27 minus 4 per step past it, with
            // a floor of 12: with nextIndex 1, planIndex 3 gives 19, and planIndex 6 gives 7,
            // raised to 12.
            if (planIndex == nextIndex)
            {
                score += 42;
                reasons.Add("Este următorul item din traseul Classic");
            }
            else if (planIndex > nextIndex)
            {
                score += Math.Max(12, 27 - (planIndex - nextIndex) * 4);
                reasons.Add("Face parte din buildul de bază Classic");
            }
        }

        // Returning a zero score when boots are already owned makes Recommend drop the item.
        if (item.Boots)
        {
            if (hasBoots)
                return (0, new List<string>(), new List<string>());
            // Boots gain +10 from level 5 and +8 once at least one completed item is owned, before
            // the threat-based BootsScore.
            if (localPlayer.Level >= 5) score += 10;
            if (completedItems >= 1) score += 8;
            score += BootsScore(item, archetype, threats, reasons);
        }

        if (item.Roles.Contains(ClassicItemRole.Armor))
        {
            // Armor scales with the enemy physical share: a share of 0.6 adds 10.2 and also adds
            // the reason, since it is at least 0.58.
            score += threats.PhysicalShare * 17;
            if (threats.PhysicalShare >= 0.58) reasons.Add("Echipa adversă produce predominant damage fizic");
        }
        if (item.Roles.Contains(ClassicItemRole.MagicResist))
        {
            score += threats.MagicShare * 18;
            if (threats.MagicShare >= 0.45) reasons.Add("Ajută împotriva damage-ului magic advers");
        }
        // Health always gives 4, plus up to 5 more from burst threat.
        if (item.Roles.Contains(ClassicItemRole.Health))
            score += 4 + threats.BurstThreat * 5;
        if (item.Roles.Contains(ClassicItemRole.AntiBurst))
            score += threats.BurstThreat * 15;
        if (item.Roles.Contains(ClassicItemRole.ArmorPenetration))
        {
            score += threats.FrontlineThreat * 18;
            if (threats.FrontlineThreat >= 0.5) reasons.Add("Ajută împotriva frontline-ului advers");
        }
        if (item.Roles.Contains(ClassicItemRole.MagicPenetration))
            score += threats.FrontlineThreat * 18;
        if (item.Roles.Contains(ClassicItemRole.Sustain))
            score += 5;
        if (item.Roles.Contains(ClassicItemRole.Teamfight))
            score += 4;

        // The situational, role-specific and offense adjustments are added after the threat
        // bonuses, and each can be negative.
        score += SituationalScore(item, threats, reasons, warnings);
        score += RoleSpecificScore(item, localPlayer.Position, archetype, reasons);
        score += OffenseScore(item, archetype);

        // Late-stage items lose 16 while the player has no completed item.
        if (item.Stage == ClassicItemStage.Late && completedItems == 0)
        {
            score -= 16;
            warnings.Add("De regulă este un item de mai târziu");
        }
        // This match uses the exact definition name, and the penalty applies until an owned item
        // carries the Health role.
        if (item.Name == "Atma's Impaler" && !OwnsHealthItem(owned))
        {
            score -= 18;
            warnings.Add("Atma devine mai bun după ce ai acumulat health");
        }
        if (item.Name == "Warmog's Armor" && completedItems == 0)
            score -= 12;

        // Candidates past index 8 lose 1.2 per step, capped at 12: index 10 loses 2.4, and index
        // 18 onward loses the full 12.
        if (candidateIndex > 8)
            score -= Math.Min(12, (candidateIndex - 8) * 1.2);

        // This fallback guarantees that every returned recommendation has at least one reason.
        if (reasons.Count == 0)
            reasons.Add("Potrivire generală bună pentru buildul Classic");

        return (score, Unique(reasons), Unique(warnings));
    }

    /// <summary>
    /// Each role uses three threat tiers: a strong bonus with a reason, a small bonus, or a large
    /// penalty with a warning. Each else chain belongs to the threshold test, so items without the
    /// role are untouched. For example, a HealingThreat of 0.4 adds 10, while 0.2 subtracts 42,
    /// which usually drives the item's score to zero or below.
    /// </summary>
    private static double SituationalScore(ClassicItemDefinition item, ClassicThreatAnalysis threats, List<string> reasons, List<string> warnings)
    {
        double score = 0;
        if (item.Roles.Contains(ClassicItemRole.AntiHeal))
            if (threats.HealingThreat >= 0.55) { score += 30; reasons.Add("Adversarii au healing important"); }
            else if (threats.HealingThreat >= 0.35) score += 10;
            else { score -= 42; warnings.Add("Anti-heal nu este necesar acum"); }

        if (item.Roles.Contains(ClassicItemRole.AntiCrit))
            if (threats.CriticalStrikeThreat >= 0.5) { score += 30; reasons.Add("Adversarii au amenințare mare de critical strike"); }
            else if (threats.CriticalStrikeThreat >= 0.3) score += 8;
            else { score -= 35; warnings.Add("Nu există suficient crit pentru acest răspuns"); }

        if (item.Roles.Contains(ClassicItemRole.AntiAttackSpeed))
            if (threats.AttackSpeedThreat >= 0.5) { score += 27; reasons.Add("Reduce eficiența campionilor bazați pe attack speed"); }
            else if (threats.AttackSpeedThreat >= 0.3) score += 8;
            else { score -= 30; warnings.Add("Attack speed-ul advers nu justifică itemul"); }
        return score;
    }

    /// <summary>
    /// Support and gold-income items count once, because of the OR. They gain 18 only for the
    /// normalized SUPPORT position and lose 24 anywhere else. Jungle items work the same way with
    /// +20 and -30.
    /// </summary>
    private static double RoleSpecificScore(ClassicItemDefinition item, string position, ClassicArchetype archetype, List<string> reasons)
    {
        var normalizedPosition = ClassicItemRepository.NormalizePosition(position);
        double score = 0;
        if (item.Roles.Contains(ClassicItemRole.Support) || item.Roles.Contains(ClassicItemRole.GoldIncome))
        {
            if (normalizedPosition == "SUPPORT") { score += 18; reasons.Add("Oferă economie și utilitate pentru support Classic"); }
            else score -= 24;
        }
        if (item.Roles.Contains(ClassicItemRole.Jungle))
        {
            if (normalizedPosition == "JUNGLE") { score += 20; reasons.Add("Este potrivit pentru progresia junglerului Classic"); }
            else score -= 30;
        }
        // TankSupport gets 8 extra for support-tank items, on top of the +14 preferred-class
        // bonus.
        if (archetype == ClassicArchetype.TankSupport && item.Classes.Contains(ClassicItemClass.SupportTank))
            score += 8;
        return score;
    }

    /// <summary>
    /// For physical archetypes, purely magic items lose 18, and for magic archetypes, purely
    /// physical items lose 18. An item carrying both offense roles avoids the penalty in either
    /// case.
    /// </summary>
    private static double OffenseScore(ClassicItemDefinition item, ClassicArchetype archetype)
    {
        double score = 0;
        if (PhysicalArchetypes.Contains(archetype))
        {
            if (item.Roles.Contains(ClassicItemRole.PhysicalOffense)) score += 12;
            // The crit bonus applies only to Marksman, not to the other physical archetypes.
            if (item.Roles.Contains(ClassicItemRole.CriticalStrike) && archetype == ClassicArchetype.Marksman) score += 7;
            if (item.Roles.Contains(ClassicItemRole.MagicOffense) && !item.Roles.Contains(ClassicItemRole.PhysicalOffense)) score -= 18;
        }
        else if (MagicArchetypes.Contains(archetype))
        {
            if (item.Roles.Contains(ClassicItemRole.MagicOffense)) score += 12;
            if (item.Roles.Contains(ClassicItemRole.PhysicalOffense) && !item.Roles.Contains(ClassicItemRole.MagicOffense)) score -= 18;
        }
        else if (archetype == ClassicArchetype.Hybrid)
        {
            if (item.Roles.Contains(ClassicItemRole.PhysicalOffense) || item.Roles.Contains(ClassicItemRole.MagicOffense))
                score += 10;
        }
        return score;
    }

    /// <summary>
    /// Only boots reach this method. For example, a CrowdControlThreat of 0.5 with a MagicShare of
    /// 0.4 adds 9 + 3.2 = 12.2 for tenacity boots and also adds the reason.
    /// </summary>
    private static double BootsScore(ClassicItemDefinition item, ClassicArchetype archetype, ClassicThreatAnalysis threats, List<string> reasons)
    {
        double score = 0;
        if (item.Roles.Contains(ClassicItemRole.Tenacity))
        {
            score += threats.CrowdControlThreat * 18 + threats.MagicShare * 8;
            if (threats.CrowdControlThreat >= 0.5) reasons.Add("Mercury's Treads ajută împotriva crowd control-ului");
        }
        if (item.Roles.Contains(ClassicItemRole.Armor))
            score += threats.PhysicalShare * 11 + threats.AttackSpeedThreat * 6;
        // Attack speed, magic penetration and movement boots add flat bonuses only for the
        // archetypes listed in each test.
        if (item.Roles.Contains(ClassicItemRole.AttackSpeed) && (archetype == ClassicArchetype.Marksman || archetype == ClassicArchetype.Hybrid))
            score += 12;
        if (item.Roles.Contains(ClassicItemRole.MagicPenetration) && (archetype == ClassicArchetype.ApMage || archetype == ClassicArchetype.ApAssassin || archetype == ClassicArchetype.ApBruiser))
            score += 12;
        if (item.Roles.Contains(ClassicItemRole.Movement) && (archetype == ClassicArchetype.AdCaster || archetype == ClassicArchetype.AdAssassin || archetype == ClassicArchetype.TankSupport))
            score += 6;
        return score;
    }

    private static bool Compatible(ClassicArchetype archetype, ClassicItemDefinition item) =>
        item.Classes.Overlaps(AllowedClasses.GetValueOrDefault(archetype, Set<ClassicItemClass>()));

    /// <summary>
    /// The check matches owned names against the definition name and every alias. Plan entries the
    /// repository does not know are skipped, so they never count as the next item.
    /// </summary>
    private int NextCoreIndex(IReadOnlyList<string> coreItems, HashSet<string> owned)
    {
        for (var i = 0; i < coreItems.Count; i++)
        {
            var def = _repository.GetItem(coreItems[i]);
            if (def is null) continue;
            var names = new HashSet<string> { ClassicItemRepository.NormalizeName(def.Name) };
            foreach (var alias in def.Aliases) names.Add(ClassicItemRepository.NormalizeName(alias));
            if (!owned.Overlaps(names)) return i;
        }
        return coreItems.Count;
    }

    /// <summary>
    /// Each owned normalized name is looked up in the repository, and names it cannot resolve are
    /// ignored.
    /// </summary>
    private bool OwnsHealthItem(HashSet<string> owned)
    {
        foreach (var normalized in owned)
        {
            var def = _repository.GetItem(normalized);
            if (def is not null && def.Roles.Contains(ClassicItemRole.Health)) return true;
        }
        return false;
    }

    /// <summary>
    /// The name is lowercased invariantly, so the match ignores case, and any name containing one
    /// of these fragments counts as boots.
    /// </summary>
    private static bool LooksLikeBoots(string name) =>
        new[] { "boots", "greaves", "treads", "tabi", "shoes" }.Any(name.ToLowerInvariant().Contains);

    /// <summary>
    /// Duplicates are found through normalized names, but the first original spelling is kept.
    /// Names that normalize to empty are dropped.
    /// </summary>
    private static List<string> UniqueNames(IEnumerable<string> values)
    {
        var result = new List<string>();
        var seen = new HashSet<string>();
        foreach (var value in values)
        {
            var normalized = ClassicItemRepository.NormalizeName(value);
            if (normalized.Length != 0 && seen.Add(normalized)) result.Add(value);
        }
        return result;
    }

    /// <summary>
    /// Duplicates are removed by exact string match, and order is kept, so the caller's truncation
    /// still favors the earliest entries.
    /// </summary>
    private static List<string> Unique(List<string> values)
    {
        var result = new List<string>();
        var seen = new HashSet<string>();
        foreach (var value in values) if (seen.Add(value)) result.Add(value);
        return result;
    }

    /// <summary>
    /// The helper returns a HashSet, which serves both as the tables' IReadOnlySet values and as
    /// the empty fallback set.
    /// </summary>
    private static HashSet<T> Set<T>(params T[] values)
    {
        var set = new HashSet<T>();
        foreach (var value in values) set.Add(value);
        return set;
    }
}

/// <summary>
/// One ranked suggestion: Score is already capped between 0 and 100. CatalogConfirmed is passed
/// through from the repository's ResolveAvailable result.
/// </summary>
public sealed class ClassicItemRecommendation
{
    public required int ItemId { get; init; }

    public required string Name { get; init; }

    public required double Score { get; init; }

    public IReadOnlyList<string> Reasons { get; init; } = Array.Empty<string>();

    public IReadOnlyList<string> Warnings { get; init; } = Array.Empty<string>();

    public bool CatalogConfirmed { get; init; }
}

/// <summary>
/// The preview carries the resolved archetype, up to the requested number of core item names in
/// plan order, and the plan's note.
/// </summary>
public sealed record ClassicBuildPreview(
    ClassicArchetype Archetype,
    IReadOnlyList<string> ItemNames,
    string Note);
