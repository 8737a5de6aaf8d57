using GalriVo.Core;
using GalriVo.Core.Advisor;
using GalriVo.Core.CoachSuite;
using GalriVo.Core.Draft;
using GalriVo.Core.Runes;
using GalriVo.Core.Scoring;

namespace GalriVo.App.Services;

/// <summary>
/// Immutable view of one moment of the pick phase; a new record is built for each refresh rather
/// than mutated. Everything after MetaSource is optional, so callers that have no
/// chosen pick leave the Focused fields, icon URLs and audit list null, and RoleConfidence defaults
/// to zero with RoleSource null when the role is unknown.
/// </summary>
public sealed record ChampSelectSnapshot(
    string Role,
    string TimerPhase,
    double TimeLeftSeconds,
    IReadOnlyList<(string Role, string ChampionName, bool IsLocalPlayer)> Allies,
    IReadOnlyList<(string Role, string ChampionName)> Enemies,
    TeamNeeds Needs,
    IReadOnlyList<ChampionRecommendation> Recommendations,
    IReadOnlyList<ChampionRecommendation> OwnedRecommendations,
    IReadOnlyList<BanRecommendation> BanRecommendations,
    IReadOnlyList<DraftAlternative> Alternatives,
    IReadOnlyList<DraftExclusion> WhyNot,
    bool OwnershipAvailable,
    double ContextConfidence,
    int KnownAllies,
    int KnownEnemies,
    string PatchVersion,
    string MetaSource,
    ChampionRecommendation? FocusedRecommendation = null,
    string? FocusedIconUrl = null,
    IReadOnlyDictionary<int, string>? ChampionIconUrls = null,
    RuneAdvice? FocusedRunes = null,
    RuneGridView? FocusedRuneGrid = null,
    SkillRecommendation? FocusedSkills = null,
    SummonerSpellRecommendation? FocusedSpells = null,
    string? SpellPrimaryIconUrl = null,
    string? SpellSecondaryIconUrl = null,
    PregamePlan? FocusedPlan = null,
    double RoleConfidence = 0,
    string? RoleSource = null,
    bool LocalChampionLocked = false,
    IReadOnlyList<RecommendationIssue>? AuditIssues = null);
