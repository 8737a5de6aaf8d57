/*
 * Ranks champions from a fixed candidate pool for one draft role. Recommend resolves ally and
 * enemy ids to profiles, works out allied team needs and enemy averages once, then runs each
 * candidate through a series of exclusion checks. Survivors are scored by ScoreCandidate, sorted
 * by score and cut to the requested count. Each call that gets past role normalisation overwrites
 * LastContext and LastExclusions, so read them after a Recommend call and before the next one.
 */
using GalriVo.Core.Draft;
using GalriVo.Core.Localization;
using GalriVo.Core.Models;
using GalriVo.Core.Scoring;

namespace GalriVo.Core;

public sealed class ChampionRecommender
{
    private readonly ChampionProfileRepository _profiles;
    private readonly IReadOnlyList<string> _championPool;
    /// <summary>
    /// Optional. When it is null, confidence loses its 0.25 meta share and every scored candidate
    /// gets a meta-unavailable warning.
    /// </summary>
    private readonly PatchMetaSnapshot? _patchMeta;
    private readonly string _patchVersion;
    private readonly DraftRuntimeContext _runtimeContext;

    /// <summary>
    /// Exclusions from the last call that reached the candidate loop. The early return for an
    /// unrecognised role leaves the previous list in place.
    /// </summary>
    public IReadOnlyList<DraftExclusion> LastExclusions { get; private set; } = Array.Empty<DraftExclusion>();

    public ChampionRecommender(
        ChampionProfileRepository profiles,
        IReadOnlyList<string> championPool,
        PatchMetaSnapshot? patchMeta = null,
        string patchVersion = "",
        DraftRuntimeContext? runtimeContext = null)
    {
        _profiles = profiles;
        _championPool = championPool;
        _patchMeta = patchMeta;
        _patchVersion = patchVersion;
        // With no context given, a default one is built from zeros and false flags. Its
        // collections may still be null, which is why ScoreCandidate reads them with ?. and
        // compares against true.
        _runtimeContext = runtimeContext ?? new DraftRuntimeContext(0, 0, false, false);
        // Placeholder context, so LastContext is set before any Recommend call.
        LastContext = new DraftScoreContext("UNKNOWN", 0, 0, 0, patchVersion, patchMeta?.Source ?? "");
    }

    public int CandidateCount => _championPool.Count;
    public DraftScoreContext LastContext { get; private set; }

    public (TeamNeeds Needs, IReadOnlyList<ChampionRecommendation> Recommendations) Recommend(
        string role,
        IReadOnlyList<int> allyIds,
        IReadOnlyList<int> enemyIds,
        IReadOnlySet<int> bannedIds,
        IReadOnlySet<int> selectedIds,
        int limit = 3)
    {
        // An empty normalised role means the role was not recognised. The call then returns zero
        // needs and no recommendations, and LastContext is reset to UNKNOWN.
        var normalizedRole = PatchMetaSnapshot.NormalizeRole(role);
        if (normalizedRole.Length == 0)
        {
            LastContext = new DraftScoreContext("UNKNOWN", 0, 0, 0, _patchVersion, _patchMeta?.Source ?? "");
            return (EmptyNeeds(), Array.Empty<ChampionRecommendation>());
        }

        // Ids of zero or below and ids with no profile are dropped, so the counts below reflect
        // only resolved champions.
        var allies = LoadProfiles(allyIds);
        var enemies = LoadProfiles(enemyIds);
        var allyNames = allies.Select(c => c.Name).ToList();
        var enemyNames = enemies.Select(c => c.Name).ToList();
        // Needs come from allies alone. Enemy information enters only through the shares, averages
        // and plan below.
        var needs = AnalyzeNeeds(allies);
        var allyPlan = DraftTraitCatalog.Detect(allies, normalizedRole);
        var enemyPlan = DraftTraitCatalog.Detect(enemies, normalizedRole);

        // With no enemies, both shares fall back to 0.5 and the averages to 0, which keeps every
        // enemy-based threshold in ScoreCandidate from firing.
        var enemyPhysicalShare = DamageShare(enemies, "physical");
        var enemyMagicShare = DamageShare(enemies, "magic");
        var enemyFrontline = Average(enemies.Select(e => e.Frontline).ToList());
        var enemyEngage = Average(enemies.Select(e => e.Engage).ToList());
        var enemyMobility = Average(enemies.Select(e => e.Mobility).ToList());
        var enemyCrowdControl = Average(enemies.Select(e => e.CrowdControl).ToList());
        var enemyScaling = Average(enemies.Select(e => e.Scaling).ToList());

        var results = new List<ChampionRecommendation>();
        var exclusions = new List<DraftExclusion>();
        // Caps are four allies and five enemies, nine picks in all, which matches the divisor in
        // the confidence formula.
        var knownAllies = Math.Min(4, allies.Count);
        var knownEnemies = Math.Min(5, enemies.Count);
        // Example with meta present, two allies and three enemies known: 0.25 + 0.25 + (5/9)*0.5 ≈
        // 0.78. A full draft with meta reaches 1.0; without meta the maximum is 0.75.
        var confidence = Math.Min(1d, 0.25 + (_patchMeta is null ? 0d : .25)
            + ((knownAllies + knownEnemies) / 9d) * .5);
        LastContext = new DraftScoreContext(normalizedRole, knownAllies, knownEnemies, confidence, _patchVersion, _patchMeta?.Source ?? "");

        // The checks run in a fixed order and the first failing one supplies the recorded
        // exclusion reason.
        foreach (var candidateName in _championPool)
        {
            var profile = _profiles.GetByName(candidateName);
            if (profile is null) continue;

            // The role whitelist applies only when ChampionPools has an entry for the role. Name
            // matching ignores case.
            if (ChampionPools.ByRole.TryGetValue(normalizedRole, out var roleValidNames)
                && !roleValidNames.Contains(profile.Name, StringComparer.OrdinalIgnoreCase))
            {
                exclusions.Add(new DraftExclusion(profile.Name, "Not valid for the detected role"));
                continue;
            }

            // This runs before the banned and selected checks, so a banned champion without the
            // urgently needed damage is recorded under the damage reason.
            if (!SuppliesUrgentlyNeededDamage(profile, needs))
            {
                exclusions.Add(new DraftExclusion(profile.Name, UrgentDamageReason(needs)));
                continue;
            }

            if (bannedIds.Contains(profile.ChampionId))
            {
                exclusions.Add(new DraftExclusion(profile.Name, "Already banned"));
                continue;
            }
            if (selectedIds.Contains(profile.ChampionId))
            {
                exclusions.Add(new DraftExclusion(profile.Name, "Already selected in this draft"));
                continue;
            }
            // A profile with an empty Roles list passes this check for any role.
            if (profile.Roles.Count > 0 && !profile.Roles.Contains(normalizedRole))
            {
                exclusions.Add(new DraftExclusion(profile.Name, "Manual champion profile excludes this role"));
                continue;
            }

            results.Add(ScoreCandidate(
                profile, needs, allyNames, enemyNames, enemyPhysicalShare, enemyMagicShare,
                enemyFrontline, enemyEngage, enemyMobility, enemyCrowdControl, enemyScaling,
                allyPlan, enemyPlan, normalizedRole, knownAllies, knownEnemies, confidence));
        }

        // Highest score first. List.Sort is not stable, so tied candidates may come back in any
        // order.
        results.Sort((a, b) => b.Score.CompareTo(a.Score));
        LastExclusions = exclusions;
        return (needs, results.Take(limit).ToList());
    }

    /// <summary>
    /// Starts from a base of 50, adds capped components and penalties, then clamps the total to
    /// 0–100. Most components are scaled by knownAllies/4 or knownEnemies/5, so they grow as the
    /// draft is revealed.
    /// </summary>
    private ChampionRecommendation ScoreCandidate(
        ChampionProfile profile,
        TeamNeeds needs,
        List<string> allyNames,
        List<string> enemyNames,
        double enemyPhysicalShare,
        double enemyMagicShare,
        double enemyFrontline,
        double enemyEngage,
        double enemyMobility,
        double enemyCrowdControl,
        double enemyScaling,
        CompositionArchetype allyPlan,
        CompositionArchetype enemyPlan,
        string normalizedRole,
        int knownAllies,
        int knownEnemies,
        double confidence)
    {
        var score = new ScoreBreakdown { Base = 50 };
        var reasons = new List<string>();
        var warnings = new List<string>();

        var needResult = NeedScore.Calculate(profile, needs);
        // Positive need points are scaled by 0.22 and capped at 18; negative ones become a penalty
        // capped at 12. Example: 60 points with two allies known gives min(18, 13.2) * 0.5 = 6.6.
        if (needResult.Points >= 0)
            score.Need = Math.Min(18, needResult.Points * 0.22) * Math.Min(1.0, knownAllies / 4.0);
        else
            score.Penalties += Math.Min(12, Math.Abs(needResult.Points)) * Math.Min(1.0, knownAllies / 4.0);

        reasons.AddRange(needResult.Reasons);
        warnings.AddRange(needResult.Warnings);

        var counterResult = CounterScore.Calculate(profile, enemyNames, null);
        // Negative counter points are clamped to 0. A known lane opponent multiplies the points by
        // 1.25 before the cap of 15, so 10 points become 12.5.
        score.Counter = Math.Min(15, Math.Max(0, counterResult.Points) * (_runtimeContext.LaneOpponentKnown ? 1.25 : 1));
        reasons.AddRange(counterResult.Reasons);
        warnings.AddRange(counterResult.Warnings);

        var synergyResult = SynergyScore.Calculate(profile, allyNames, null);
        score.Synergy = Math.Min(10, Math.Max(0, synergyResult.Points));
        reasons.AddRange(synergyResult.Reasons);
        warnings.AddRange(synergyResult.Warnings);

        var traits = DraftTraitCatalog.For(profile, normalizedRole);
        // Checks whether the candidate's traits match the allied composition plan. An unrecognised
        // plan never matches.
        var hasPlanSupport = allyPlan switch
        {
            CompositionArchetype.Engage => traits.ReliableEngage || traits.Dive,
            CompositionArchetype.Dive => traits.Dive || traits.GlobalPressure,
            CompositionArchetype.Poke => traits.Poke,
            CompositionArchetype.Pick => traits.Pick || profile.CrowdControl >= 8,
            CompositionArchetype.ProtectCarry => traits.Protect || traits.Disengage,
            CompositionArchetype.SplitPush => traits.SplitPush || traits.GlobalPressure,
            CompositionArchetype.Scaling => profile.Scaling >= 8,
            _ => false
        };
        if (hasPlanSupport)
        {
            // A matching scaling plan earns 3 points; any other matching plan earns 4.
            var planBonus = allyPlan == CompositionArchetype.Scaling ? 3 : 4;
            score.Synergy += planBonus;
            reasons.Add($"Fits the allied {allyPlan} composition plan");
        }
        // These reasons are inserted at the front so they survive the later Take(6).
        if (enemyPlan is CompositionArchetype.Engage or CompositionArchetype.Dive
            && (traits.Disengage || traits.Protect))
        {
            score.Counter += 5;
            reasons.Insert(0, "Provides protection against the enemy engage/dive plan");
        }
        if (enemyPlan == CompositionArchetype.Poke && (traits.Dive || traits.ReliableEngage))
        {
            score.Counter += 4;
            reasons.Insert(0, "Can force engages before the enemy poke composition takes control");
        }
        if (_runtimeContext.OwnedChampionIds?.Contains(profile.ChampionId) == true) { score.Synergy += 1.5; reasons.Add("Available in your owned champion pool"); }
        if (_runtimeContext.MasteryPoints?.TryGetValue(profile.ChampionId, out var mastery) == true && mastery > 0)
        {
            // Example: 990 mastery points give log10(1000) - 1 = 2. The cap of 4 is reached at
            // 99,990 points, while 1 point adds only about 0.04.
            var masteryBonus = Math.Min(4, Math.Log10(mastery + 10) - 1);
            score.Synergy += masteryBonus;
            if (mastery >= 25_000) reasons.Add($"Personal comfort signal: {mastery:N0} mastery points");
        }
        // The key combines champion name and role. Favourites, recent form and feedback bias are
        // all looked up with it.
        var personalKey = PersonalDraftAnalyzer.Key(profile.Name, normalizedRole);
        if (_runtimeContext.FavoriteChampionRoles?.Contains(personalKey) == true) { score.Synergy += 3; reasons.Add(Strings.T("draft.favoriteComfort")); }
        if (_runtimeContext.RecentForm?.TryGetValue(personalKey, out var recentForm) == true)
        {
            // A negative recent-form bonus is added to the penalties as its magnitude rather than
            // subtracted from synergy.
            if (recentForm.Bonus >= 0) score.Synergy += recentForm.Bonus; else score.Penalties += Math.Abs(recentForm.Bonus);
            reasons.Add($"Recent form: {recentForm.Games} games, {recentForm.WinRate:0}% win rate, {recentForm.Style} style");
        }
        // Biases within ±0.01 are ignored, and so is a missing key.
        if (_runtimeContext.FeedbackBias?.GetValueOrDefault(personalKey) is { } feedbackBias && Math.Abs(feedbackBias) > 0.01)
        {
            if (feedbackBias > 0) score.Synergy += feedbackBias; else score.Penalties += Math.Abs(feedbackBias);
            reasons.Add("Adjusted slightly from your previous recommendation feedback");
        }

        // Needs at least two known enemies and a physical share of 60% or more. Example: AntiAd 8
        // with three enemies known gives min(6, 5.2) * 0.6 = 3.12.
        if (knownEnemies >= 2 && enemyPhysicalShare >= 0.60)
        {
            score.AntiAd = Math.Min(6, profile.AntiAd * 0.65) * Math.Min(1.0, knownEnemies / 5.0);
            if (score.AntiAd >= 4) reasons.Add("Este potrivit împotriva unei echipe cu mult AD");
        }
        if (knownEnemies >= 2 && enemyMagicShare >= 0.60)
        {
            score.AntiAp = Math.Min(6, profile.AntiAp * 0.65) * Math.Min(1.0, knownEnemies / 5.0);
            if (score.AntiAp >= 4) reasons.Add("Este potrivit împotriva unei echipe cu mult AP");
        }
        if (knownEnemies >= 2 && enemyFrontline >= 6)
        {
            score.AntiTank = Math.Min(5, profile.AntiTank * 0.55) * Math.Min(1.0, knownEnemies / 5.0);
            if (score.AntiTank >= 4) reasons.Add("Se descurcă bine împotriva frontline-ului advers");
        }

        // Scores 0 when no ally is known. The scale factor stops growing once four allies are
        // known.
        score.Teamfight = knownAllies > 0 ? profile.Teamfight * 0.25 * Math.Min(1.0, knownAllies / 4.0) : 0;
        // Teamfight is scored at a quarter of the 0–10 rating, so 1.5 is a rating of 6 with four allies known.
        if (score.Teamfight >= 1.5) reasons.Add("Are valoare bună în teamfight");

        if (knownEnemies >= 2 && enemyEngage >= 6.5)
        {
            // Example: Peel 8 and Frontline 5 with five enemies known gives 3.04 + 1.1 = 4.14,
            // under the cap of 6.
            var antiEngage = Math.Min(6, (profile.Peel * 0.38 + profile.Frontline * 0.22) * Math.Min(1, knownEnemies / 5.0));
            score.Counter += antiEngage;
            if (antiEngage >= 3) reasons.Add("Adds peel and stability against enemy engage");
        }
        if (knownEnemies >= 2 && enemyMobility >= 6.5)
        {
            var mobilityAnswer = Math.Min(5, profile.CrowdControl * 0.48 * Math.Min(1, knownEnemies / 5.0));
            score.Counter += mobilityAnswer;
            if (mobilityAnswer >= 3) reasons.Add("Reliable control against a mobile enemy composition");
        }
        // Applies only to low-mobility candidates, meaning Mobility of 3 or less.
        if (knownEnemies >= 2 && enemyCrowdControl >= 7.0 && profile.Mobility <= 3)
        {
            score.Penalties += 4 * Math.Min(1, knownEnemies / 5.0);
            warnings.Add("Limited mobility into heavy enemy crowd control");
        }
        if (knownEnemies >= 2 && enemyScaling >= 7.0)
        {
            var scalingPunish = Math.Min(4, profile.EarlyGame * 0.40 * Math.Min(1, knownEnemies / 5.0));
            score.Counter += scalingPunish;
            if (scalingPunish >= 2.5) reasons.Add("Can pressure the enemy before their scaling comes online");
        }

        // A blind-pick bonus for when something is known but at most one enemy is. It is added to
        // the Teamfight field. Example: Frontline 5, Mobility 6 and WaveClear 7 give 18/7.5 = 2.4.
        if (knownAllies + knownEnemies > 0 && knownEnemies <= 1)
        {
            var safeness = Math.Min(4, (profile.Frontline + profile.Mobility + profile.WaveClear) / 7.5);
            score.Teamfight += safeness;
            if (safeness >= 3) reasons.Add("Safe blind-pick profile while enemy information is limited");
        }

        // The meta adjustment is applied as given, without capping. The patch label falls back to
        // the snapshot's own Patch when no version string was supplied.
        var meta = _patchMeta?.Get(profile.Name, normalizedRole);
        if (meta is not null)
        {
            score.PatchMeta = meta.ScoreAdjustment;
            reasons.Add(Strings.T("draft.metaReason", _patchVersion.Length > 0 ? _patchVersion : _patchMeta!.Patch, normalizedRole,
                meta.WinRate?.ToString("0.0") ?? "–", meta.Tier));
        }
        else
            warnings.Add(Strings.T("draft.metaUnavailable"));

        // The penalties below fire when the candidate would worsen a gap the allies already have.
        // Each is scaled by how many allies are known.
        if (profile.Frontline <= 3 && needs.Frontline >= 7)
        {
            score.Penalties += 8 * Math.Min(1, knownAllies / 4.0);
            warnings.Add("Nu rezolvă suficient lipsa de frontline");
        }
        var damage = DraftDamageIdentity.Damage(profile);
        if (damage.Physical >= 8 && needs.MagicDamage >= 7)
        {
            score.Penalties += 6 * Math.Min(1, knownAllies / 4.0);
            warnings.Add("Adaugă și mai mult damage fizic");
        }
        if (damage.Magic >= 8 && needs.PhysicalDamage >= 7)
        {
            score.Penalties += 6 * Math.Min(1, knownAllies / 4.0);
            warnings.Add("Adaugă și mai mult damage magic");
        }
        // Keeps the reason list from being empty.
        if (reasons.Count == 0)
            reasons.Add("Role-valid option with a balanced baseline for the information currently available");
        // Fewer than four known picks in total marks the result as provisional.
        if (knownAllies + knownEnemies < 4)
            warnings.Add("Provisional recommendation: the ranking may change as more of the draft is revealed");

        // Duplicates are removed before the cut, keeping first occurrences, so reasons inserted at
        // the front rank first.
        return new ChampionRecommendation
        {
            Champion = profile,
            Score = Math.Max(0, Math.Min(100, score.Total)),
            Breakdown = score,
            Reasons = Unique(reasons).Take(6).ToList(),
            Warnings = Unique(warnings).Take(4).ToList(),
            Confidence = confidence,
            PatchVersion = _patchVersion,
            MetaAvailable = meta is not null,
            ConfidenceTier = DraftTraitCatalog.ConfidenceTier(confidence)
        };
    }

    /// <summary>
    /// Sums ally attributes and compares each sum with a fixed team target. The damage needs
    /// instead compare physical and magic totals against each other.
    /// </summary>
    private static TeamNeeds AnalyzeNeeds(List<ChampionProfile> allies)
    {
        if (allies.Count == 0) return EmptyNeeds();

        var frontline = allies.Sum(c => c.Frontline);
        var engage = allies.Sum(c => c.Engage);
        var peel = allies.Sum(c => c.Peel);
        var cc = allies.Sum(c => c.CrowdControl);
        var physical = allies.Sum(c => DraftDamageIdentity.Damage(c).Physical);
        var magic = allies.Sum(c => DraftDamageIdentity.Damage(c).Magic);
        var scaling = allies.Sum(c => c.Scaling);

        return new TeamNeeds(
            Need(frontline, 18), Need(engage, 17), Need(peel, 14), Need(cc, 19),
            DamageNeed(physical, magic), DamageNeed(magic, physical), Need(scaling, 24));
    }

    /// <summary>
    /// Example: a frontline sum of 9 against a target of 18 leaves a deficit of 9, which gives a
    /// need of 5. Meeting or passing the target gives 0.
    /// </summary>
    private static double Need(double current, double target)
    {
        if (target <= 0) return 0;
        var deficit = Math.Max(0, target - current);
        return Math.Min(10, (deficit / target) * 10);
    }

    /// <summary>
    /// Example: physical 3 against magic 12 is a share of 0.2, giving (0.2 * 25) + 3 = 8. A share
    /// of 0.4 or more returns the floor of 2, a team with no damage at all gets 0, and a share of 0
    /// would give 13, capped to 10.
    /// </summary>
    private static double DamageNeed(double current, double opposite)
    {
        var total = current + opposite;
        if (total <= 0) return 0;
        var share = current / total;
        if (share >= 0.40) return 2;
        return Math.Min(10, ((0.40 - share) * 25) + 3);
    }

    private static TeamNeeds EmptyNeeds() => new(0, 0, 0, 0, 0, 0, 0);

    /// <summary>
    /// Damage is urgent only when a need is 7 or higher and leads the other by at least 2.5.
    /// Physical is checked first. Example: needs of 8 physical and 2 magic require the candidate to
    /// supply physical damage.
    /// </summary>
    private static bool SuppliesUrgentlyNeededDamage(ChampionProfile profile, TeamNeeds needs)
    {
        if (needs.PhysicalDamage >= 7 && (needs.PhysicalDamage - needs.MagicDamage) >= 2.5)
            return DraftDamageIdentity.SuppliesPhysical(profile);
        if (needs.MagicDamage >= 7 && (needs.MagicDamage - needs.PhysicalDamage) >= 2.5)
            return DraftDamageIdentity.SuppliesMagic(profile);
        return true;
    }

    /// <summary>
    /// This is reached only after the check above fails, and then one need leads by at least 2.5.
    /// So the larger need names the right requirement.
    /// </summary>
    private static string UrgentDamageReason(TeamNeeds needs)
        => needs.PhysicalDamage > needs.MagicDamage
            ? "Does not solve the urgent physical-damage requirement"
            : "Does not solve the urgent magic-damage requirement";

    /// <summary>
    /// Preserves input order. Ids of zero or below are skipped without a lookup.
    /// </summary>
    private List<ChampionProfile> LoadProfiles(IReadOnlyList<int> championIds)
    {
        var result = new List<ChampionProfile>();
        foreach (var id in championIds)
        {
            if (id <= 0) continue;
            var profile = _profiles.GetById(id);
            if (profile != null) result.Add(profile);
        }
        return result;
    }

    /// <summary>
    /// Returns a neutral 0.5 when there is no damage. Any type other than "physical" returns the
    /// magic share.
    /// </summary>
    private static double DamageShare(List<ChampionProfile> champions, string damageType)
    {
        var physical = champions.Sum(c => DraftDamageIdentity.Damage(c).Physical);
        var magic = champions.Sum(c => DraftDamageIdentity.Damage(c).Magic);
        var total = physical + magic;
        if (total <= 0) return 0.5;
        return damageType == "physical" ? physical / (double)total : magic / (double)total;
    }

    /// <summary>
    /// An empty list gives 0, which stays below every enemy threshold in ScoreCandidate.
    /// </summary>
    private static double Average(List<int> values) => values.Count == 0 ? 0 : values.Average();

    /// <summary>
    /// Keeps first-occurrence order and compares strings case-sensitively.
    /// </summary>
    private static List<string> Unique(List<string> values)
    {
        var seen = new HashSet<string>();
        var unique = new List<string>();
        foreach (var value in values)
        {
            if (seen.Add(value)) unique.Add(value);
        }
        return unique;
    }
}
