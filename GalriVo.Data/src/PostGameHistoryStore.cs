using GalriVo.Core;
using GalriVo.Core.CoachSuite;

namespace GalriVo.Data;

/// <summary>
/// The player's post-game reports, oldest first, in history/post_game_history.json. A record with
/// the ReportId of a stored one replaces it, one with the non-empty MatchId of another stored one is
/// not added, and only the newest maximumRecords are kept.
/// </summary>
public sealed class PostGameHistoryStore(int maximumRecords = 100)
{
    private readonly string _path = AppPaths.In("history", "post_game_history.json");

    public async Task<IReadOnlyList<PostGameReport>> LoadAsync(CancellationToken ct = default) =>
        Newest(await JsonListFile.ReadAsync<PostGameReport>(_path, ct));

    public Task AppendAsync(PostGameReport report, CancellationToken ct = default) =>
        AppendRangeAsync([report], ct);

    public Task AppendRangeAsync(IEnumerable<PostGameReport> reports, CancellationToken ct = default) =>
        JsonListFile.UpdateAsync<PostGameReport>(_path, stored =>
        {
            var added = reports.ToList();
            var ids = added.Select(value => value.ReportId).ToHashSet(StringComparer.Ordinal);
            var kept = stored.Where(value => !ids.Contains(value.ReportId)).ToList();
            var matches = kept.Select(value => value.MatchId).Where(id => id.Length > 0).ToHashSet(StringComparer.Ordinal);
            return Newest([.. kept, .. added.DistinctBy(value => value.ReportId).Where(value => value.MatchId.Length == 0 || matches.Add(value.MatchId))]);
        }, ct);

    public Task ClearAsync(CancellationToken ct = default) =>
        JsonListFile.UpdateAsync<PostGameReport>(_path, _ => [], ct);

    private List<PostGameReport> Newest(IEnumerable<PostGameReport> reports) =>
        reports.OrderBy(value => value.CompletedAt).TakeLast(Math.Max(0, maximumRecords)).ToList();
}
