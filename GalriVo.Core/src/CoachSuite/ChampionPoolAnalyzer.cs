/*
 * Builds a champion pool summary from stored post-game reports. Reports with an empty champion
 * name are skipped, and the rest are grouped by champion ignoring case. Rows are ordered by games,
 * then win rate, then name, and cut to at least one.
 */
using System.Linq;

namespace GalriVo.Core.CoachSuite;

public sealed class ChampionPoolAnalyzer
{
    public IReadOnlyList<ChampionPerformance> Analyze(IEnumerable<PostGameReport> reports, int limit = 5)
    {
        return reports.Where(value => value.ChampionName.Length > 0).GroupBy(value => value.ChampionName, StringComparer.OrdinalIgnoreCase).Select(group =>
        {
            var values = group.ToList(); var decided = values.Count(value => value.Result is "WIN" or "LOSS");
            var role = values.GroupBy(value => value.Role, StringComparer.OrdinalIgnoreCase).OrderByDescending(value => value.Count()).ThenBy(value => value.Key).FirstOrDefault()?.Key ?? "UNKNOWN";
            // Win rate divides by WIN and LOSS games only, so other results do not lower it. KDA
            // divides by at least 1, so 4 kills, 6 assists and 0 deaths gives 10.
            return new ChampionPerformance(group.First().ChampionName, role, values.Count, decided == 0 ? 0 : values.Count(value => value.Result == "WIN") * 100d / decided, values.Average(value => (value.Kills + value.Assists) / (double)Math.Max(1, value.Deaths)), values.Average(value => value.CsPerMinute), values.Average(value => value.KillParticipation));
        }).OrderByDescending(value => value.Games).ThenByDescending(value => value.WinRate).ThenBy(value => value.ChampionName).Take(Math.Max(1, limit)).ToList();
    }
}
