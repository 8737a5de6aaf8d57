/*
 * Tracks ranked progress as one ladder score per report, made of the tier offset, the division
 * offset and league points. It uses the latest reports with a known tier, at least two. It returns
 * the latest tier, division and LP, plus the net change from the first point to the last.
 */
using System.Linq;

namespace GalriVo.Core.CoachSuite;

public sealed class RankedProgressionAnalyzer
{
    private static readonly IReadOnlyDictionary<string, int> TierOffsets = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase)
    { ["IRON"] = 0, ["BRONZE"] = 400, ["SILVER"] = 800, ["GOLD"] = 1200, ["PLATINUM"] = 1600, ["EMERALD"] = 2000, ["DIAMOND"] = 2400, ["MASTER"] = 2800, ["GRANDMASTER"] = 3200, ["CHALLENGER"] = 3600 };
    private static readonly IReadOnlyDictionary<string, int> DivisionOffsets = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase) { ["IV"] = 0, ["III"] = 100, ["II"] = 200, ["I"] = 300 };

    public RankedProgression Analyze(IEnumerable<PostGameReport> reports, int limit = 30)
    {
        var ranked = reports.Where(value => TierOffsets.ContainsKey(value.Tier)).OrderBy(value => value.CompletedAt).TakeLast(Math.Max(2, limit)).ToList();
        if (ranked.Count == 0) return new RankedProgression(Array.Empty<PostGameTrendPoint>(), "", "", 0, 0);
        // An unknown or empty division adds 0. GOLD II at 45 LP scores 1200 + 200 + 45 = 1445.
        var values = ranked.Select(value => new PostGameTrendPoint(value.CompletedAt, TierOffsets[value.Tier] + DivisionOffsets.GetValueOrDefault(value.Division) + value.LeaguePoints)).ToList();
        var latest = ranked[^1];
        return new RankedProgression(values, latest.Tier, latest.Division, latest.LeaguePoints, values[^1].Value - values[0].Value);
    }
}
