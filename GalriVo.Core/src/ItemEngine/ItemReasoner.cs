/*
 * Ranks catalog items as purchase recommendations for the local player. Recommend passes every
 * catalog record through a chain of gates (already owned, second boots, off-style, damage-profile
 * mismatch, situational rules, archetype compatibility, build sequence) and records each rejection
 * in the diagnostics with a single reason. Items that pass every gate are also evaluated for build
 * path and boots, then scored by ScoreItem. ScoreItem adds stat terms, answers to detected
 * problems and the collaborators' bonuses and penalties into one breakdown, and clamps the total
 * to 0–100. Results are sorted by score, cut to the limit, and the diagnostics for that call are
 * kept in LastDiagnostics.
 */
namespace GalriVo.Core.ItemEngine;

/// <summary>
/// Main item reasoner.
/// Takes threats, problems, champion profile, archetype, game state.
/// Outputs ranked item recommendations with score breakdown.
/// </summary>
public sealed class ItemReasoner
{
    /// <summary>
    /// Replaced at the end of every Recommend call, so it always describes the most recent call; it
    /// stays null until the first call completes.
    /// </summary>
    public RecommendationDiagnostics? LastDiagnostics { get; private set; }

    private ItemCatalog _catalog;
    private ChampionClassifier _classifier;
    private BuildPathEvaluator _buildPaths;
    private readonly BuildFamilyResolver _familyResolver;
    private readonly SequenceValidator _sequenceValidator;
    private readonly BootsAdvisor _bootsAdvisor;
    private readonly SituationalRuleEvaluator _situationalRules;

    public ItemReasoner(
        ItemCatalog catalog,
        ChampionClassifier classifier,
        BuildPathEvaluator buildPaths,
        BuildFamilyResolver? familyResolver = null,
        SequenceValidator? sequenceValidator = null,
        BootsAdvisor? bootsAdvisor = null,
        SituationalRuleEvaluator? situationalRules = null)
    {
        _catalog = catalog;
        _classifier = classifier;
        _buildPaths = buildPaths;
        // The default family resolver is built from the same catalog this reasoner uses, so both
        // see the same item records.
        _familyResolver = familyResolver ?? new BuildFamilyResolver(_catalog);
        _sequenceValidator = sequenceValidator ?? new SequenceValidator();
        _bootsAdvisor = bootsAdvisor ?? new BootsAdvisor();
        _situationalRules = situationalRules ?? new SituationalRuleEvaluator();
    }

    public IReadOnlyList<ItemRecommendation> Recommend(
        LocalPlayerContext localPlayer,
        GalriVo.Core.Models.ChampionProfile? localProfile,
        ChampionArchetype archetype,
        ThreatAnalysis threats,
        IReadOnlyList<DetectedProblem> problems,
        double gameTime,
        double? localGold,
        int limit)
    {
        // Names are lowercased here and at the check below, so ownership matching ignores case;
        // owning two copies of an item collapses to one entry.
        var ownedNames = localPlayer.Items.Select(i => i.Name.ToLowerInvariant()).ToHashSet();
        var hasBoots = localPlayer.Items.Any(_catalog.IsBootItem);
        var completedNonBoots = CompletedNonBootCount(localPlayer);
        // Boots become due only when no boots are owned and at least one non-boot item costing
        // 2000 or more is held. For example, one 3000-gold item and no boots gives true; only
        // components gives false.
        var bootsDue = !hasBoots && completedNonBoots >= 1;
        var stage = _buildPaths.DetectStage(gameTime, localPlayer.Items);
        var buildSelection = _familyResolver.Resolve(
            localPlayer.ChampionName,
            archetype,
            localPlayer.Items,
            localPlayer.Position);
        var diagnostics = new RecommendationDiagnostics(
            localPlayer.ChampionName,
            localPlayer.Position,
            archetype,
            buildSelection.Primary,
            buildSelection.Reason,
            stage,
            threats,
            problems);
        var recommendations = new List<ItemRecommendation>();

        // The gates run in a fixed order and stop at the first failure, so each rejected item gets
        // exactly one diagnostic reason, from the earliest gate it fails.
        foreach (var item in _catalog.Records)
        {
            if (ownedNames.Contains(item.Name.ToLowerInvariant()))
            {
                diagnostics.Reject(item.Name, Localization.Strings.T("itemReasoner.alreadyOwned"));
                continue;
            }
            if (item.Boots && hasBoots)
            {
                diagnostics.Reject(item.Name, Localization.Strings.T("itemReasoner.bootsAlreadyOwned"));
                continue;
            }
            if (BuildRules.IsOffStyle(localPlayer.ChampionName, item.Name))
            {
                diagnostics.Reject(item.Name, Localization.Strings.T("itemReasoner.offStyleBlocked"));
                continue;
            }
            if (!MatchesChampionDamageProfile(localProfile, item))
            {
                diagnostics.Reject(item.Name, Localization.Strings.T("itemReasoner.damageProfileMismatch"));
                continue;
            }
            var situational = _situationalRules.Evaluate(item, threats, stage, archetype);
            if (!situational.Allowed)
            {
                // The first situational warning is used as the rejection reason; the generic
                // localized text is used only when the evaluator gave no warnings.
                diagnostics.Reject(item.Name, situational.Warnings.Count > 0
                    ? situational.Warnings[0]
                    : Localization.Strings.T("itemReasoner.situationalConditionNotMet"));
                continue;
            }
            var compatibility = _classifier.EvaluateItem(archetype, item, localPlayer.ChampionName);
            if (!compatibility.Allowed)
            {
                diagnostics.Reject(item.Name, compatibility.Warning ?? Localization.Strings.T("itemReasoner.incompatibleArchetype"));
                continue;
            }
            var sequence = _sequenceValidator.Evaluate(
                buildSelection,
                item,
                localPlayer.Items,
                threats,
                stage,
                archetype);
            if (!sequence.Allowed)
            {
                diagnostics.Reject(
                    item.Name,
                    sequence.Warnings.Count > 0 ? sequence.Warnings[0] : Localization.Strings.T("itemReasoner.incompatibleSequence"));
                continue;
            }
            // Build-path and boots evaluations are computed only for items that passed every gate,
            // so rejected items never reach these evaluators.
            var build = _buildPaths.Evaluate(localPlayer.ChampionName, archetype, item, localPlayer.Items, gameTime, threats, localPlayer.Position);
            var bootsEvaluation = _bootsAdvisor.Evaluate(
                item,
                localPlayer.ChampionName,
                archetype,
                buildSelection.Primary,
                threats,
                stage);
            recommendations.Add(ScoreItem(
                item,
                localProfile,
                archetype,
                threats,
                problems,
                localGold,
                compatibility,
                build,
                sequence,
                buildSelection,
                bootsEvaluation,
                situational,
                bootsDue));
        }

        // Sorts by the clamped score, highest first. List.Sort is not stable, so items with equal
        // scores can come out in any order.
        recommendations.Sort((a, b) => b.Score.CompareTo(a.Score));
        // A limit of zero or below still yields one recommendation when any item survived; if none
        // did, the result is empty.
        var final = recommendations.Take(Math.Max(1, limit)).ToList();
        // Diagnostics are finalized with the returned list before being published, so
        // LastDiagnostics never shows an unfinished state.
        diagnostics.Finalize(final);
        LastDiagnostics = diagnostics;
        return final;
    }

    /// <summary>
    /// Attack-speed stats are scored only for these archetypes; other archetypes gain nothing from
    /// the AttackSpeed role.
    /// </summary>
    private static readonly HashSet<ChampionArchetype> AttackSpeedArchetypes = new()
    {
        ChampionArchetype.Marksman, ChampionArchetype.AdCaster, ChampionArchetype.Hybrid, ChampionArchetype.ApBruiser,
    };

    /// <summary>
    /// The flat on-hit bonus in ScoreItem applies only to these archetypes.
    /// </summary>
    private static readonly HashSet<ChampionArchetype> OnHitArchetypes = new()
    {
        ChampionArchetype.Marksman, ChampionArchetype.Hybrid, ChampionArchetype.ApBruiser,
    };

    /// <summary>
    /// Used with MagicArchetypes only when no champion profile exists, to choose fallback damage
    /// affinities. ApBruiser is in the magic set, and Hybrid is handled separately in
    /// DamageAffinity.
    /// </summary>
    private static readonly HashSet<ChampionArchetype> PhysicalArchetypes = new()
    {
        ChampionArchetype.Marksman, ChampionArchetype.AdCaster, ChampionArchetype.AdAssassin, ChampionArchetype.AdBruiser,
    };

    private static readonly HashSet<ChampionArchetype> MagicArchetypes = new()
    {
        ChampionArchetype.ApMage, ChampionArchetype.ApAssassin, ChampionArchetype.ApBruiser, ChampionArchetype.Enchanter,
    };

    /// <summary>
    /// Builds the score breakdown for one item. The order matters: collaborator bonuses land in the
    /// breakdown before the stage rules run, because ApplyStageRules reads StageFit to decide
    /// whether to add its reason.
    /// </summary>
    private static ItemRecommendation ScoreItem(
        ItemRecord item,
        GalriVo.Core.Models.ChampionProfile? localProfile,
        ChampionArchetype archetype,
        ThreatAnalysis threats,
        IReadOnlyList<DetectedProblem> problems,
        double? localGold,
        CompatibilityResult compatibility,
        BuildEvaluation build,
        SequenceDecision sequence,
        BuildSelection selection,
        BootsEvaluation bootsEvaluation,
        SituationalDecision situational,
        bool bootsDue)
    {
        var breakdown = new ItemScoreBreakdown();
        var reasons = new List<string>();
        var contextual = new List<string>();
        var utility = new List<string>();
        var warnings = new List<string>();

        // Defence is weighted by the enemy damage share. For example, 60 armor against a 0.6
        // physical share gives 60/7 × 0.6 × 1.55 ≈ 7.97; the cap is 15.
        breakdown.Armor = Math.Min(15, item.Armor / 7.0 * threats.PhysicalShare * 1.55);
        breakdown.MagicResist = Math.Min(15, item.MagicResist / 7.0 * threats.MagicShare * 1.55);
        // Health is not weighted by threat. For example, 400 health gives 3.4; the cap of 8 is
        // reached at about 941 health.
        breakdown.Health = Math.Min(8, item.Health / 100.0 * 0.85);

        var (physAff, magicAff) = DamageAffinity(localProfile, archetype);
        // AD and AP are each scaled by the champion's affinity and capped at 8 separately, so
        // Offense can go well above 8 once the role bonuses below are added.
        breakdown.Offense += Math.Min(8, item.AttackDamage / 10.0 * physAff);
        breakdown.Offense += Math.Min(8, item.AbilityPower / 12.0 * magicAff);

        if (item.Roles.Contains(ItemRole.PhysicalOffense))
            breakdown.Offense += 5.5 * physAff;
        if (item.Roles.Contains(ItemRole.MagicOffense))
            breakdown.Offense += 5.5 * magicAff;
        if (item.Roles.Contains(ItemRole.AttackSpeed) && AttackSpeedArchetypes.Contains(archetype))
            breakdown.Offense += Math.Min(5, item.AttackSpeed / 10.0 + 2);
        if (item.Roles.Contains(ItemRole.OnHit) && OnHitArchetypes.Contains(archetype))
            breakdown.Offense += 4;
        if (item.Roles.Contains(ItemRole.Teamfight)) breakdown.Teamfight += 4;
        if (item.Roles.Contains(ItemRole.Waveclear)) breakdown.Teamfight += 2.5;

        // Problems add up, so several detected problems of the same type each add their own share.
        foreach (var problem in problems)
            ApplyProblemSolution(problem, item, breakdown, reasons);

        // Each collaborator's bonus goes into its own category, but all penalties go into the
        // single Penalties field.
        breakdown.ArchetypeFit += compatibility.Bonus;
        breakdown.Penalties += compatibility.Penalty;
        if (compatibility.Reason != null) utility.Add(compatibility.Reason);
        if (compatibility.Warning != null) warnings.Add(compatibility.Warning);

        breakdown.FamilyFit += sequence.Bonus;
        breakdown.Penalties += sequence.Penalty;
        contextual.AddRange(sequence.Reasons);
        warnings.AddRange(sequence.Warnings);

        breakdown.BuildPriority += build.Bonus;
        breakdown.Penalties += build.Penalty;
        contextual.AddRange(build.Reasons);
        warnings.AddRange(build.Warnings);
        breakdown.ProblemSolution += situational.Bonus;
        breakdown.Penalties += situational.Penalty;
        reasons.AddRange(situational.Reasons);
        warnings.AddRange(situational.Warnings);

        breakdown.StageFit += bootsEvaluation.Bonus;
        breakdown.Penalties += bootsEvaluation.Penalty;
        utility.AddRange(bootsEvaluation.Reasons);
        warnings.AddRange(bootsEvaluation.Warnings);

        // When boots are due, every boot gains 22 and every other item loses 7, which strongly
        // pushes boots toward the top of the ranking.
        if (bootsDue)
        {
            if (item.Boots)
            {
                breakdown.BuildPriority += 22;
                contextual.Add(Localization.Strings.T("itemReasoner.bootsTimingReady"));
            }
            else
                breakdown.Penalties += 7;
        }

        ApplyPrimaryRoleGate(item, threats, breakdown, warnings);
        ApplyStageRules(item, build.Stage, breakdown, utility);
        ApplyCostFit(item, localGold, breakdown, utility);

        // These thresholds only add explanation text; they do not change the score.
        if (breakdown.Armor >= 5) utility.Add(Localization.Strings.T("itemReasoner.relevantArmor"));
        if (breakdown.MagicResist >= 5) utility.Add(Localization.Strings.T("itemReasoner.relevantMagicResist"));
        if (breakdown.Offense >= 8) utility.Add(Localization.Strings.T("itemReasoner.maintainsOffensiveProgress"));

        var rawTotal = breakdown.Total;
        // Only the reported Score is clamped; the breakdown keeps its raw category values, which
        // can add up to more than 100 or less than 0.
        var clamped = Math.Max(0, Math.Min(100, rawTotal));

        return new ItemRecommendation
        {
            ItemId = item.ItemId,
            Name = item.Name,
            Score = clamped,
            Breakdown = breakdown,
            Reasons = Unique(reasons.Concat(contextual).Concat(utility).ToList()).Take(6).ToList(),
            Warnings = Unique(warnings).Take(4).ToList(),
            BuildFamily = selection.Primary,
        };
    }

    /// <summary>
    /// Severity scales each answer. For example, a physical-damage problem of severity 0.5 gives an
    /// armor item 11 × 0.5 = 5.5. Items without the matching role gain nothing, and problem types
    /// not listed here are ignored.
    /// </summary>
    private static void ApplyProblemSolution(DetectedProblem problem, ItemRecord item, ItemScoreBreakdown breakdown, List<string> reasons)
    {
        var severity = problem.Severity;
        switch (problem.ProblemType)
        {
            case ProblemType.PhysicalDamage:
                if (item.Roles.Contains(ItemRole.Armor))
                {
                    breakdown.ProblemSolution += 11 * severity;
                    reasons.Add(Localization.Strings.T("itemReasoner.solvesPhysicalDamageProblem"));
                }
                if (item.Roles.Contains(ItemRole.Health)) breakdown.ProblemSolution += 3 * severity;
                break;
            case ProblemType.MagicDamage:
                if (item.Roles.Contains(ItemRole.MagicResist))
                {
                    breakdown.ProblemSolution += 11 * severity;
                    reasons.Add(Localization.Strings.T("itemReasoner.solvesMagicDamageProblem"));
                }
                if (item.Roles.Contains(ItemRole.Health)) breakdown.ProblemSolution += 2.5 * severity;
                break;
            case ProblemType.Healing:
                if (item.Roles.Contains(ItemRole.AntiHeal))
                {
                    breakdown.AntiHeal += 34 * severity;
                    reasons.Add(Localization.Strings.T("itemReasoner.enemiesHaveEnoughHealing"));
                }
                break;
            case ProblemType.CriticalStrike:
                if (item.Roles.Contains(ItemRole.AntiCrit))
                {
                    breakdown.AntiCrit += 36 * severity;
                    reasons.Add(Localization.Strings.T("itemReasoner.directCritResponse"));
                }
                break;
            case ProblemType.AttackSpeed:
                if (item.Roles.Contains(ItemRole.AntiAttackSpeed))
                {
                    breakdown.AntiAttackSpeed += 34 * severity;
                    reasons.Add(Localization.Strings.T("itemReasoner.reducesAttackSpeedEfficiency"));
                }
                break;
            case ProblemType.Frontline:
                if (item.Roles.Contains(ItemRole.AntiTank))
                {
                    breakdown.AntiTank += 29 * severity;
                    reasons.Add(Localization.Strings.T("itemReasoner.helpsThroughFrontline"));
                }
                break;
            case ProblemType.Burst:
                if (item.Roles.Contains(ItemRole.AntiBurst))
                {
                    breakdown.AntiBurst += 24 * severity;
                    reasons.Add(Localization.Strings.T("itemReasoner.reducesBurstDeathRisk"));
                }
                else if (item.Roles.Contains(ItemRole.Shield))
                {
                    breakdown.AntiBurst += 14 * severity;
                    reasons.Add(Localization.Strings.T("itemReasoner.shieldProtectsFromBurst"));
                }
                break;
            case ProblemType.CrowdControl:
                if (item.Roles.Contains(ItemRole.Tenacity))
                {
                    breakdown.ProblemSolution += 30 * severity;
                    reasons.Add(Localization.Strings.T("itemReasoner.tenacityAnswersCc"));
                }
                break;
        }
    }

    private static void ApplyPrimaryRoleGate(ItemRecord item, ThreatAnalysis threats, ItemScoreBreakdown breakdown, List<string> warnings)
    {
        // Boots are exempt from the primary-role penalties.
        if (item.Boots) return;
        // Only the item's primary role is checked. When a guard's threshold is met, no case
        // matches and nothing is applied.
        switch (item.PrimaryRole)
        {
            case ItemRole.AntiTank when threats.FrontlineThreat < 0.35:
                breakdown.Penalties += 12;
                warnings.Add(Localization.Strings.T("itemReasoner.frontlineNotEnoughForAntiTank"));
                break;
            case ItemRole.AntiBurst when threats.BurstThreat < 0.45:
                breakdown.Penalties += 16;
                warnings.Add(Localization.Strings.T("itemReasoner.notEnoughBurstThreat"));
                break;
            // Armor and magic-resist penalties add no warning, unlike the anti-tank and anti-burst
            // cases.
            case ItemRole.Armor when threats.PhysicalShare < 0.40:
                breakdown.Penalties += 13;
                break;
            case ItemRole.MagicResist when threats.MagicShare < 0.35:
                breakdown.Penalties += 13;
                break;
        }
    }

    private static void ApplyStageRules(ItemRecord item, BuildStage stage, ItemScoreBreakdown breakdown, List<string> reasons)
    {
        // An early-stage boot costing 2800 or less gets both bonuses, 9 in total.
        if (item.Boots && stage == BuildStage.Early) breakdown.StageFit += 7;
        if (stage == BuildStage.Early && item.TotalCost <= 2800) breakdown.StageFit += 2;
        else if (stage == BuildStage.Late && item.TotalCost >= 3000) breakdown.StageFit += 3;
        // The check uses the accumulated StageFit, so an earlier boots-advisor bonus can trigger
        // the stage reason even when this method adds little.
        if (breakdown.StageFit >= 5) reasons.Add(Localization.Strings.T("itemReasoner.matchesStage", EnumLabels.Label(stage).ToLowerInvariant()));
    }

    private static void ApplyCostFit(ItemRecord item, double? localGold, ItemScoreBreakdown breakdown, List<string> reasons)
    {
        // Null or non-positive gold means gold is unknown, so no cost fit is scored.
        if (localGold == null || localGold <= 0) return;
        // For example, a cost of 3000 with 2500 gold leaves 500 missing, which is within 650 and
        // gives +2.
        var missing = item.TotalCost - localGold.Value;
        if (missing <= 0)
        {
            breakdown.CostFit += 5;
            reasons.Add(Localization.Strings.T("itemReasoner.affordableNow"));
        }
        else if (missing <= 650)
        {
            breakdown.CostFit += 2;
            reasons.Add(Localization.Strings.T("itemReasoner.closeToAffordable"));
        }
    }

    /// <summary>
    /// Uses the profile's damage ratings divided by 10 and clamped to [0.15, 1.0]. For example,
    /// PhysicalDamage 7 gives 0.7 and 0 gives 0.15. Without a profile, the archetype tables decide.
    /// </summary>
    private static (double Phys, double Magic) DamageAffinity(GalriVo.Core.Models.ChampionProfile? profile, ChampionArchetype archetype)
    {
        if (profile != null)
        {
            var phys = Math.Max(0.15, Math.Min(1.0, profile.PhysicalDamage / 10.0));
            var magic = Math.Max(0.15, Math.Min(1.0, profile.MagicDamage / 10.0));
            return (phys, magic);
        }
        if (PhysicalArchetypes.Contains(archetype)) return (0.90, 0.25);
        if (MagicArchetypes.Contains(archetype)) return (0.25, 0.90);
        if (archetype == ChampionArchetype.Hybrid) return (0.75, 0.75);
        return (0.35, 0.35);
    }

    /// <summary>
    /// Counts held items with a catalog cost of 2000 or more, skipping consumables and boots. Items
    /// not found in the catalog are not counted, and duplicate copies each count.
    /// </summary>
    private int CompletedNonBootCount(LocalPlayerContext player)
    {
        var count = 0;
        foreach (var item in player.Items)
        {
            if (item.Consumable || _catalog.IsBootItem(item)) continue;
            var record = _catalog.GetByName(item.Name);
            if (record != null && record.TotalCost >= 2000) count++;
        }
        return count;
    }

    /// <summary>
    /// Rejects only an item that is purely physical or purely magic offense, has no utility role or
    /// class, and is aimed at the champion's weaker damage type by a margin of 4 or more.
    /// </summary>
    private static bool MatchesChampionDamageProfile(GalriVo.Core.Models.ChampionProfile? profile, ItemRecord item)
    {
        if (profile == null || item.Boots || BuildRules.IsSpecialAllowed(profile.Name, item.Name)) return true;

        var isPhysical = item.Roles.Contains(ItemRole.PhysicalOffense);
        var isMagic = item.Roles.Contains(ItemRole.MagicOffense);
        // Items with both offense roles or neither role are not treated as one-sided, so they
        // always pass.
        if (isPhysical == isMagic) return true;

        var isUtility =
            item.Classes.Contains(ItemClass.Defensive)
            || item.Classes.Contains(ItemClass.Tank)
            || item.Classes.Contains(ItemClass.Enchanter)
            || item.Roles.Contains(ItemRole.Armor)
            || item.Roles.Contains(ItemRole.MagicResist)
            || item.Roles.Contains(ItemRole.Shield)
            || item.Roles.Contains(ItemRole.Peel)
            || item.Roles.Contains(ItemRole.SupportPower)
            || item.Roles.Contains(ItemRole.Tenacity);
        if (isUtility) return true;

        // For example, physical 8 and magic 3 rejects a magic item (a gap of 5), while physical 6
        // and magic 3 allows it (a gap of 3).
        if (isMagic && profile.PhysicalDamage - profile.MagicDamage >= 4) return false;
        if (isPhysical && profile.MagicDamage - profile.PhysicalDamage >= 4) return false;
        return true;
    }

    /// <summary>
    /// Keeps the first occurrence and its order and drops null or empty strings; the comparison is
    /// case-sensitive.
    /// </summary>
    private static List<string> Unique(List<string> values)
    {
        var seen = new HashSet<string>();
        var result = new List<string>();
        foreach (var v in values)
        {
            if (!string.IsNullOrEmpty(v) && seen.Add(v)) result.Add(v);
        }
        return result;
    }
}
