/*
 * Produces four time series from the most recent reports by completion time: CS per minute, vision
 * per minute, kill participation and deaths per ten minutes. It keeps at least two reports, twenty
 * by default.
 */
using System.Linq;

namespace GalriVo.Core.CoachSuite;

public sealed class PostGameTrendAnalyzer
{
    public PostGameTrends Analyze(IEnumerable<PostGameReport> reports, int limit = 20)
    {
        var recent = reports.OrderBy(value => value.CompletedAt).TakeLast(Math.Max(2, limit)).ToList();
        return new PostGameTrends(
            recent.Select(value => new PostGameTrendPoint(value.CompletedAt, value.CsPerMinute)).ToList(),
            recent.Select(value => new PostGameTrendPoint(value.CompletedAt, value.VisionPerMinute)).ToList(),
            recent.Select(value => new PostGameTrendPoint(value.CompletedAt, value.KillParticipation)).ToList(),
            recent.Select(value => new PostGameTrendPoint(value.CompletedAt, value.DeathsPerTenMinutes)).ToList());
    }
}
