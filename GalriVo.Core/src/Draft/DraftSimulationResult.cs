/*
 * Carries team needs, recommendations, and champion names listed as unknown.
 */
using GalriVo.Core.Scoring;

namespace GalriVo.Core.Draft;

public sealed record DraftSimulationResult(
    TeamNeeds Needs,
    IReadOnlyList<ChampionRecommendation> Recommendations,
    IReadOnlyList<string> UnknownChampions);
