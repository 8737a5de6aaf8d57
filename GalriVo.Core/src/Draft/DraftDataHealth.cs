/*
 * Works out each champion's physical and magic damage sources and collects warnings about how
 * reliable draft data is. DraftDamageIdentity replaces the profile's damage grades with fixed
 * pairs for named champions, then counts a champion as a physical or magic source when one grade
 * leads by at least two. DraftDataHealth.Evaluate checks a patch statistics snapshot against the
 * client patch and a 14-day age limit, then compares the role's champion pool with the supplied
 * names. Issues are returned in that order. The records that follow carry issues, runtime context,
 * feedback and recent form.
 */
using GalriVo.Core.Models;

namespace GalriVo.Core.Draft;

/// <summary>
/// Builds role physical/magic identities from the profile's damage grade.
/// Two-point separation is physical, reverse separation is magic, and the listed
/// mixed champions supply both. Known production exceptions stay explicit so local
/// archetypes do not suppress real damage.
/// </summary>
public static class DraftDamageIdentity
{
    /// <summary>
    /// Each override set ignores case when matching names, so "miss fortune" matches "Miss
    /// Fortune".
    /// </summary>
    private static readonly IReadOnlySet<string> PhysicalOverrides = new HashSet<string>(
        ["Akshan", "Aphelios", "Ashe", "Caitlyn", "Corki", "Draven", "Ezreal", "Graves", "Irelia", "Jhin", "Jinx", "Kalista", "Kindred", "Lucian", "Miss Fortune", "Naafiri", "Nilah", "Pantheon", "Qiyana", "Quinn", "Samira", "Senna", "Sivir", "Smolder", "Talon", "Tristana", "Tryndamere", "Twitch", "Vayne", "Xayah", "Yasuo", "Yone", "Zed", "Zeri"],
        StringComparer.OrdinalIgnoreCase);
    private static readonly IReadOnlySet<string> MagicOverrides = new HashSet<string>(
        ["Ahri", "Akali", "Anivia", "Annie", "Aurelion Sol", "Azir", "Brand", "Cassiopeia", "Diana", "Ekko", "Fizz", "Galio", "Gragas", "Hwei", "Kassadin", "Katarina", "LeBlanc", "Lissandra", "Lux", "Malzahar", "Neeko", "Orianna", "Ryze", "Swain", "Syndra", "Sylas", "Taliyah", "Twisted Fate", "Veigar", "Vel'Koz", "Vex", "Viktor", "Vladimir", "Xerath", "Ziggs", "Zoe"],
        StringComparer.OrdinalIgnoreCase);
    private static readonly IReadOnlySet<string> MixedOverrides = new HashSet<string>(
        ["Kai'Sa", "Kog'Maw", "Varus"], StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// The sets are checked physical first, so a name listed in more than one set takes the first
    /// match. For example, "Ahri" yields (2, 10). Names in no set fall back to the profile's own
    /// grades.
    /// </summary>
    public static (int Physical, int Magic) Damage(ChampionProfile profile)
    {
        if (PhysicalOverrides.Contains(profile.Name)) return (10, 2);
        if (MagicOverrides.Contains(profile.Name)) return (2, 10);
        if (MixedOverrides.Contains(profile.Name)) return (7, 7);
        return (profile.PhysicalDamage, profile.MagicDamage);
    }
    public static bool SuppliesPhysical(ChampionProfile profile)
    { var (physical, magic) = Damage(profile); return physical >= magic + 2 || MixedOverrides.Contains(profile.Name); }
    public static bool SuppliesMagic(ChampionProfile profile)
    { var (physical, magic) = Damage(profile); return magic >= physical + 2 || MixedOverrides.Contains(profile.Name); }
}

/// <summary>A single human-facing reason a recommendation may be less reliable.</summary>
public sealed record DraftDataIssue(
    string Code,
    string Message,
    string Severity = "warning");

public static class DraftDataHealth
{
    public static IReadOnlyList<DraftDataIssue> Evaluate(
        string? clientPatch,
        PatchMetaSnapshot? meta,
        string role,
        IEnumerable<string> availableChampionNames)
    {
        var issues = new List<DraftDataIssue>();
        // Without a snapshot, the patch and age checks are skipped and only this single warning is
        // added.
        if (meta is null)
        {
            issues.Add(new DraftDataIssue(
                "meta-missing",
                "Patch statistics are unavailable; recommendations rely on local tactical profiles.",
                "warning"));
        }
        else
        {
            // Both sides go through PatchKey before the comparison, and the client patch may be
            // null here.
            if (PatchMetaSnapshot.PatchKey(meta.Patch) != PatchMetaSnapshot.PatchKey(clientPatch))
            {
                issues.Add(new DraftDataIssue(
                    "patch-mismatch",
                    $"Statistics are for patch {meta.Patch}, while the client is {clientPatch}.",
                    "warning"));
            }
            // Age is measured against UTC now. The comparison is strict, so a snapshot exactly 14
            // days old is not stale. The message prints the date with the current culture's short
            // date pattern.
            if (DateTimeOffset.UtcNow - meta.UpdatedAt > TimeSpan.FromDays(14))
            {
                issues.Add(new DraftDataIssue(
                    "meta-stale",
                    $"Patch statistics were last refreshed {meta.UpdatedAt:d}.",
                    "warning"));
            }
        }

        // The role is normalized before the pool lookup. A role with no pool skips the profile
        // check entirely.
        if (ChampionPools.ByRole.TryGetValue(PatchMetaSnapshot.NormalizeRole(role), out var pool))
        {
            var available = availableChampionNames.ToHashSet(StringComparer.OrdinalIgnoreCase);
            // Only the first four missing names, in pool order, are listed, and the total count is
            // not reported.
            var missing = pool.Where(name => !available.Contains(name)).Take(4).ToList();
            if (missing.Count > 0)
                issues.Add(new DraftDataIssue(
                    "profiles-missing",
                    "Missing local profiles: " + string.Join(", ", missing) + ".",
                    "warning"));
        }
        // An empty list means no issues were found.
        return issues;
    }
}

/// <summary>
/// Runtime facts gathered close to the recommendation request. These are enrichments,
/// not prerequisites: the advisor must still produce an evidence-based answer with an
/// empty context during client startup races.
/// </summary>
public sealed record DraftRuntimeContext(
    int RevealedAllies = 0,
    int RevealedEnemies = 0,
    bool LaneOpponentKnown = false,
    bool LocalChampionLocked = false,
    IReadOnlySet<int>? OwnedChampionIds = null,
    IReadOnlyDictionary<int, int>? MasteryPoints = null,
    IReadOnlyDictionary<string, RecentChampionForm>? RecentForm = null,
    IReadOnlyDictionary<string, double>? FeedbackBias = null,
    IReadOnlySet<string>? FavoriteChampionRoles = null);

/// <summary>One local recommendation/feedback interaction.</summary>
public sealed record RecommendationFeedback(
    string ChampionName,
    string Role,
    string Kind,
    DateTimeOffset CreatedAt);

/// <summary>Per-champion result streak derived from recent comparable player history.</summary>
public sealed record RecentChampionForm(
    int Games,
    double WinRate,
    double AverageKda,
    double Bonus,
    string Style);
