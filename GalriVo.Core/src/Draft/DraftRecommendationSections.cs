/*
 * Holds the draft sections that one ranked run fills.
 */
using GalriVo.Core.Scoring;

namespace GalriVo.Core.Draft;

/// <summary>
/// Alternatives and WhyNot default to null, not to empty lists.
/// </summary>
public sealed record DraftRecommendationSections(
    TeamNeeds Needs,
    IReadOnlyList<ChampionRecommendation> General,
    IReadOnlyList<ChampionRecommendation> Owned,
    bool OwnershipAvailable,
    double ContextConfidence = 0,
    int KnownAllies = 0,
    int KnownEnemies = 0,
    string PatchVersion = "",
    string MetaSource = "",
    ChampionRecommendation? Focused = null,
    IReadOnlyList<DraftAlternative>? Alternatives = null,
    IReadOnlyList<DraftExclusion>? WhyNot = null);
