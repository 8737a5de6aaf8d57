using GalriVo.Core;
using GalriVo.Core.Draft;

namespace GalriVo.Data;

/// <summary>The player's ratings of draft recommendations, in recommendation_feedback.json.</summary>
public sealed class RecommendationFeedbackStore
{
    private readonly string _path = AppPaths.In("recommendation_feedback.json");

    public async Task<IReadOnlyList<RecommendationFeedback>> LoadAsync(CancellationToken ct = default) =>
        await JsonListFile.ReadAsync<RecommendationFeedback>(_path, ct);

    public Task AppendAsync(RecommendationFeedback feedback, CancellationToken ct = default) =>
        JsonListFile.UpdateAsync<RecommendationFeedback>(_path, values => [.. values, feedback], ct);
}
