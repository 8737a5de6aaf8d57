/*
 * Attaches a comparison with earlier games to a post-game report. The report itself is removed
 * from history by id. Four cohorts are then tried from narrowest to broadest, each limited to its
 * last ten reports in history order. The first cohort with at least three reports is used,
 * otherwise the first with any; with none, the report comes back unchanged.
 */
using System.Linq;

namespace GalriVo.Core.CoachSuite;

public sealed class PostGameHistoryAnalyzer
{
    public PostGameReport AddComparison(PostGameReport report, IReadOnlyList<PostGameReport> history)
    {
        var previous = history.Where(value => value.ReportId != report.ReportId).ToList();
        var cohorts = new (string Label, IEnumerable<PostGameReport> Values)[]
        {
            ("champion_role_queue", previous.Where(value => SameChampionRole(value, report) && SameQueue(value, report))),
            ("champion_role", previous.Where(value => SameChampionRole(value, report))),
            ("role_queue", previous.Where(value => SameRole(value, report) && SameQueue(value, report))),
            ("role", previous.Where(value => SameRole(value, report)))
        };
        var cohort = cohorts.Select(value => (value.Label, Values: value.Values.TakeLast(10).ToList()))
            .FirstOrDefault(value => value.Values.Count >= 3);
        // A FirstOrDefault miss yields a default tuple whose Values is null, which is why null is
        // checked alongside an empty list.
        if (cohort.Values is null || cohort.Values.Count == 0) cohort = cohorts.Select(value => (value.Label, Values: value.Values.TakeLast(10).ToList())).FirstOrDefault(value => value.Values.Count > 0);
        if (cohort.Values is null || cohort.Values.Count == 0) return report;
        var values = cohort.Values;
        var cs = values.Average(value => value.CsPerMinute); var vision = values.Average(value => value.VisionPerMinute); var kp = values.Average(value => value.KillParticipation); var deaths = values.Average(value => value.DeathsPerTenMinutes);
        var decided = values.Count(value => value.Result is "WIN" or "LOSS");
        // Only WIN and LOSS results count toward the win rate, and a cohort without any gives 0.
        var winRate = decided == 0 ? 0 : values.Count(value => value.Result == "WIN") * 100d / decided;
        // Deltas are this report minus the cohort average, so a positive deaths delta means more
        // deaths than usual.
        return report with { Comparison = new HistoricalComparison(cohort.Label, values.Count, winRate, cs, vision, kp, deaths, report.CsPerMinute - cs, report.VisionPerMinute - vision, report.KillParticipation - kp, report.DeathsPerTenMinutes - deaths) };
    }

    private static bool SameChampionRole(PostGameReport left, PostGameReport right) => left.ChampionName.Equals(right.ChampionName, StringComparison.OrdinalIgnoreCase) && SameRole(left, right);
    private static bool SameRole(PostGameReport left, PostGameReport right) => left.Role.Equals(right.Role, StringComparison.OrdinalIgnoreCase);
    /// <summary>
    /// The queue must match only when the current report has a positive queue id; otherwise every
    /// queue matches.
    /// </summary>
    private static bool SameQueue(PostGameReport left, PostGameReport right) => right.QueueId <= 0 || left.QueueId == right.QueueId;
}
