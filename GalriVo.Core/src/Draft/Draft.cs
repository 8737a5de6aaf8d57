/*
 * Scores champion picks by combining patch-wide meta statistics with the player's own recent games
 * and their feedback on past recommendations. ChampionPatchMeta turns win rate and tier into a
 * bounded adjustment that is scaled by how large its sample is. PatchMetaSnapshot looks entries up
 * and ranks champion names by normalized role. Both analyzers key their dictionaries with the same
 * "champion|ROLE" string built by PersonalDraftAnalyzer.Key.
 */
using System.Text.RegularExpressions;
using GalriVo.Core.CoachSuite;

namespace GalriVo.Core.Draft;

public sealed record ChampionPatchMeta(
    int ChampionId,
    string ChampionName,
    string Role,
    double? WinRate = null,
    double? PickRate = null,
    double? BanRate = null,
    string Tier = "",
    int? Rank = null,
    int? Games = null)
{
    /// <summary>
    /// Games takes precedence: 5,000 games gives 0.5. Without games, a 2% pick rate gives 0.4, and
    /// with neither the value is 0.35.
    /// </summary>
    public double SampleConfidence => Games is > 0
        ? Math.Clamp(Games.Value / 10000d, 0.2, 1)
        : PickRate is null ? 0.35 : Math.Clamp(PickRate.Value / 5d, 0.25, 0.85);

    public double ScoreAdjustment
    {
        get
        {
            var winDelta = WinRate is null ? 0 : Math.Clamp((WinRate.Value - 50) * 2, -9, 9);
            var tierDelta = Tier.Trim().ToUpperInvariant() switch
            {
                "OP" => 7, "S+" => 6, "S" => 5, "S-" => 4,
                "A+" => 3, "A" => 2, "A-" => 1, "B+" => 0.5,
                "B" => 0, "B-" => -0.5, "C+" => -1, "C" => -2,
                "C-" => -3, "D" => -5, _ => 0
            };
            // Example: a 53% win rate gives winDelta 6 and tier "A" gives 2, so
            // 6*0.72+2*0.28=4.88, which times a confidence of 0.5 is 2.44.
            return Math.Clamp((winDelta * 0.72 + tierDelta * 0.28) * SampleConfidence, -12, 12);
        }
    }
}

public sealed class PatchMetaSnapshot
{
    public required string Patch { get; init; }
    public required string Source { get; init; }
    public required DateTimeOffset UpdatedAt { get; init; }
    public IReadOnlyList<ChampionPatchMeta> Entries { get; init; } = [];

    /// <summary>
    /// Only the argument is normalized and stored roles are compared exactly. An unknown role
    /// becomes "" and matches only entries with an empty role.
    /// </summary>
    public ChampionPatchMeta? Get(string championName, string role) => Entries.FirstOrDefault(value =>
        value.Role == NormalizeRole(role) && value.ChampionName.Equals(championName.Trim(), StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Unranked entries sort after ranked ones through the 10,000 default. Distinct keeps the
    /// first, best-ordered occurrence of each name.
    /// </summary>
    public IReadOnlyList<string> ChampionNamesForRole(string role) => Entries
        .Where(value => value.Role == NormalizeRole(role))
        .OrderBy(value => value.Rank ?? 10_000)
        .ThenByDescending(value => value.ScoreAdjustment)
        .ThenBy(value => value.ChampionName)
        .Select(value => value.ChampionName)
        .Distinct(StringComparer.OrdinalIgnoreCase)
        .ToList();

    public static string PatchKey(string value)
    {
        // Takes the first two digit runs, so "14.03.1" becomes "14.3". Input with fewer than two
        // runs yields "".
        var version = Regex.Matches(value ?? "", @"\d+");
        return version.Count >= 2 ? $"{int.Parse(version[0].Value)}.{int.Parse(version[1].Value)}" : "";
    }

    public static string NormalizeRole(string value) => (value ?? "").Trim().ToUpperInvariant() switch
    {
        "TOP" => "TOP",
        "JUNGLE" => "JUNGLE",
        "MID" or "MIDDLE" => "MID",
        "ADC" or "BOT" or "BOTTOM" => "ADC",
        "SUPPORT" or "UTILITY" => "SUPPORT",
        _ => ""
    };
}

public sealed record DraftScoreContext(
    string Role,
    int KnownAllies,
    int KnownEnemies,
    double Confidence,
    string PatchVersion,
    string MetaSource)
{
    /// <summary>
    /// Stays provisional until known allies and enemies together reach nine.
    /// </summary>
    public bool Provisional => KnownAllies + KnownEnemies < 9;
}

public sealed class PersonalDraftAnalyzer
{
    public IReadOnlyDictionary<string, RecentChampionForm> Analyze(
        IEnumerable<PostGameReport> reports,
        int limit = 30)
    {
        // Keeps only the most recent reports, and never fewer than five even when limit is
        // smaller.
        return reports
            .OrderBy(value => value.CompletedAt)
            .TakeLast(Math.Max(5, limit))
            .ToList()
            .GroupBy(value => Key(value.ChampionName, value.Role), StringComparer.OrdinalIgnoreCase)
            .ToDictionary(group => group.Key, group =>
            {
                var count = group.Count();
                var decisive = group.Count(value => value.Result is "WIN" or "LOSS");
                // Results other than WIN or LOSS are left out of the win rate. With no decisive
                // games it defaults to 50.
                var winRate = decisive == 0 ? 50 : group.Count(value => value.Result == "WIN") * 100d / decisive;
                var kda = group.Average(value => (double)(value.Kills + value.Assists) / Math.Max(1, value.Deaths));
                var confidence = Math.Min(1, count / 8d);
                // Example: 6 games at 60% with a KDA of 3.5 give (0.9+0.5)*0.75=1.05, inside the
                // -3 to 4 range.
                var adjustment = Math.Clamp(((winRate - 50) * 0.09 + (kda - 2.5) * 0.5) * confidence, -3, 4);
                // Kill participation is checked first, so a high value gives "team-oriented"
                // whatever the death rate.
                var style = group.Average(value => value.KillParticipation) >= 62 ? "team-oriented"
                    : group.Average(value => value.DeathsPerTenMinutes) >= 2.8 ? "aggressive" : "controlled";
                return new RecentChampionForm(count, winRate, kda, adjustment, style);
            }, StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// The champion name is trimmed but keeps its case, so callers rely on the case-insensitive
    /// comparers.
    /// </summary>
    public static string Key(string championName, string role) =>
        championName.Trim() + "|" + PatchMetaSnapshot.NormalizeRole(role);
}

public sealed class RecommendationFeedbackAnalyzer
{
    /// <summary>
    /// Unknown kinds add 0 and the sum is clamped to -4..3. For example, two "dont_play" entries
    /// and one "helpful" give -3.
    /// </summary>
    public IReadOnlyDictionary<string, double> Analyze(IEnumerable<RecommendationFeedback> feedback) =>
        feedback.GroupBy(value => PersonalDraftAnalyzer.Key(value.ChampionName, value.Role), StringComparer.OrdinalIgnoreCase)
            .ToDictionary(group => group.Key, group => Math.Clamp(group.Sum(value => value.Kind switch
            {
                "helpful" => 1.0,
                "not_for_me" => -1.25,
                "dont_play" => -2.0,
                _ => 0
            }), -4, 3), StringComparer.OrdinalIgnoreCase);
}
