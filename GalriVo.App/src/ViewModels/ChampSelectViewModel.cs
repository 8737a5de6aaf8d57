/*
 * Holds the champion-select screen state that a view binds to: status lines, team slots, need
 * bars, pick and ban rows, the focused champion's runes, skills, spells and pregame plan, and a
 * patch explanation panel. Callers push whole snapshots: ApplyWaiting and ApplyRecoverableError
 * reset to a waiting state, while ApplyChampSelect replaces everything from one draft snapshot and
 * caches the context values that RefreshDraftContext and RefreshLocalizedLabels reformat later. A
 * patch explanation runs BeginPatchExplanation, then ApplyPatchExplanation or
 * ApplyPatchExplanationError, and ApplyFocusedChampion drops it when the focused champion or patch
 * changes. Collections are cleared and refilled on each snapshot, not diffed.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using GalriVo.App.Services;
using GalriVo.Core.Advisor;
using GalriVo.Core.Draft;
using GalriVo.Core.Runes;
using GalriVo.Core.Scoring;
using GalriVo.Data;
using GalriVo.Core.CoachSuite;
using System.Threading.Tasks;
using System;

namespace GalriVo.App.ViewModels;

public sealed partial class ChampSelectViewModel : ObservableObject
{
    [ObservableProperty]
    private string _statusHeadline = GalriVo.Core.Localization.Strings.T("champSelectVm.searchingForClient");

    [ObservableProperty]
    private string _statusDetail = GalriVo.Core.Localization.Strings.T("champSelectVm.startLeagueToBegin");

    [ObservableProperty]
    private bool _isInChampSelect;

    /// <summary>
    /// Starts true so the pregame feed is shown before any draft arrives; ApplyWaiting and
    /// ApplyChampSelect overwrite it.
    /// </summary>
    [ObservableProperty]
    private bool _showPregameFeed = true;

    /// <summary>
    /// "UNKNOWN" is a sentinel: RecordRecommendationFeedbackAsync refuses to store feedback while
    /// the role still holds this value.
    /// </summary>
    [ObservableProperty]
    private string _detectedRole = "UNKNOWN";

    [ObservableProperty]
    private string _timerPhase = "";

    [ObservableProperty]
    private double _timeLeftSeconds;

    [ObservableProperty]
    private string _draftStatusText = "";

    [ObservableProperty]
    private string _draftContextText = "";

    [ObservableProperty]
    private string _roleResolutionText = "";

    [ObservableProperty]
    private bool _hasFocusedChampion;

    [ObservableProperty]
    private string _focusedChampionName = "";

    [ObservableProperty]
    private string _focusedChampionIconUrl = "";

    [ObservableProperty]
    private double _focusedChampionScore;

    [ObservableProperty]
    private string _focusedChampionReasons = "";

    [ObservableProperty]
    private string _focusedChampionWarnings = "";

    [ObservableProperty]
    private bool _focusedChampionHasWarnings;

    [ObservableProperty]
    private string _focusedChampionBreakdown = "";

    [ObservableProperty]
    private bool _canExplainPatch;

    [ObservableProperty]
    private bool _hasPatchExplanation;

    [ObservableProperty]
    private bool _isPatchExplanationLoading;

    [ObservableProperty]
    private string _patchExplanationStatus = "";

    [ObservableProperty]
    private string _patchExplanationText = "";

    [ObservableProperty]
    private string _patchSourceUrl = "";

    [ObservableProperty]
    private bool _hasPatchSource;

    [ObservableProperty]
    private bool _hasFocusedAdvisors;

    [ObservableProperty]
    private string _runeTitle = "";

    [ObservableProperty]
    private string _runePrimary = "";

    [ObservableProperty]
    private string _runeSecondary = "";

    [ObservableProperty]
    private string _runeShards = "";

    [ObservableProperty]
    private string _runeReasons = "";

    [ObservableProperty]
    private string _runeWarning = "";

    [ObservableProperty]
    private bool _hasRuneWarning;

    [ObservableProperty]
    private string _runeAlternatives = "";

    [ObservableProperty]
    private string _skillOrder = "";

    [ObservableProperty]
    private string _skillStart = "";

    [ObservableProperty]
    private string _skillReason = "";

    [ObservableProperty]
    private string _skillNote = "";

    [ObservableProperty]
    private bool _isChampionLocked;

    [ObservableProperty]
    private RuneGridView? _runeGrid;

    [ObservableProperty]
    private string _spellPrimary = "";

    [ObservableProperty]
    private string _spellPrimaryIconUrl = "";

    [ObservableProperty]
    private string _spellSecondary = "";

    [ObservableProperty]
    private string _spellSecondaryIconUrl = "";

    [ObservableProperty]
    private string _spellReason = "";

    [ObservableProperty]
    private string _spellAlternativeText = "";

    [ObservableProperty]
    private bool _hasSpellAlternative;

    [ObservableProperty]
    private bool _hasPregamePlan;

    [ObservableProperty]
    private string _lanePlanText = "";

    [ObservableProperty]
    private string _matchupWarningsText = "";

    [ObservableProperty]
    private string _combosText = "";

    [ObservableProperty]
    private string _powerSpikesText = "";

    [ObservableProperty]
    private string _recallsText = "";

    [ObservableProperty]
    private string _buildBranchesText = "";

    [ObservableProperty]
    private string _winConditionsText = "";

    [ObservableProperty]
    private bool _hasAuditIssues;

    [ObservableProperty]
    private string _auditIssuesText = "";

    [ObservableProperty]
    private string _draftAlternativesText = "";

    [ObservableProperty]
    private string _whyNotText = "";

    [ObservableProperty]
    private bool _isClassicMode;

    [ObservableProperty]
    private bool _hasBanRecommendations;

    [ObservableProperty]
    private bool _hasDraftDiagnostics;

    [ObservableProperty]
    private bool _hasRecoverableError;

    [ObservableProperty]
    private bool _hasUpdate;

    [ObservableProperty]
    private string _updateText = "";

    [ObservableProperty]
    private string _runtimeStateText = "";

    /// <summary>
    /// These context values are cached from the last ApplyChampSelect so RefreshDraftContext can
    /// rebuild the status texts, for example after a language change, without needing a new
    /// snapshot.
    /// </summary>
    private string _patchVersion = "";
    private string _metaSource = "";
    private double _contextConfidence;
    private int _knownAllies;
    private int _knownEnemies;
    private string _roleSource = "";
    private double _roleConfidence;
    /// <summary>
    /// The champion and patch a patch explanation was requested for; ApplyFocusedChampion compares
    /// them with the current focus to decide whether the shown explanation is stale.
    /// </summary>
    private string _patchExplanationChampion = "";
    private string _patchExplanationPatch = "";
    /// <summary>
    /// Kept so RefreshLocalizedLabels can reformat the focused breakdown text in the new language;
    /// null when no champion is focused.
    /// </summary>
    private ScoreBreakdown? _focusedBreakdown;
    /// <summary>
    /// One feedback store per view model instance, used only by RecordRecommendationFeedbackAsync.
    /// </summary>
    private readonly RecommendationFeedbackStore _feedbackStore = new();

    [ObservableProperty]
    private bool _ownershipAvailable;

    public ObservableCollection<PlayerSlotViewModel> AllyTeam { get; } = new();

    public ObservableCollection<PlayerSlotViewModel> EnemyTeam { get; } = new();

    public ObservableCollection<NeedBarViewModel> Needs { get; } = new();

    public ObservableCollection<RecommendationRowViewModel> Recommendations { get; } = new();

    public ObservableCollection<RecommendationRowViewModel> OwnedRecommendations { get; } = new();

    public ObservableCollection<RecommendationRowViewModel> BanRecommendations { get; } = new();

    [ObservableProperty]
    private string _feedImageUrl = "";

    [ObservableProperty]
    private string _feedChampionName = "";

    [ObservableProperty]
    private string _feedChampionTitle = "";

    /// <summary>
    /// Empty until the first ApplyChampSelect stores a patch version.
    /// </summary>
    public string CurrentPatchVersion => _patchVersion;

    public void ApplyFeed(string imageUrl, string championName, string championTitle)
    {
        FeedImageUrl = imageUrl;
        FeedChampionName = championName;
        FeedChampionTitle = championTitle;
    }

    /// <summary>
    /// Resets to a non-draft state: all collections empty and the section flags false. Focused
    /// champion, rune, skill and plan text fields keep their last values; only their flags drop.
    /// HasRecoverableError and OwnershipAvailable are left as they are.
    /// </summary>
    public void ApplyWaiting(string headline, string detail, bool isPreDraft = true)
    {
        StatusHeadline = headline;
        StatusDetail = detail;
        IsInChampSelect = false;
        ShowPregameFeed = isPreDraft;
        AllyTeam.Clear();
        EnemyTeam.Clear();
        Needs.Clear();
        Recommendations.Clear();
        OwnedRecommendations.Clear();
        BanRecommendations.Clear();
        HasBanRecommendations = false;
        HasFocusedChampion = false;
        HasFocusedAdvisors = false;
        RuneGrid = null;
        HasPregamePlan = false;
        CanExplainPatch = false;
        // Drops any loaded or pending patch explanation so a later draft never shows one from a
        // previous session.
        ClearPatchExplanation();
    }

    public void ApplyRecoverableError(string headline, string detail)
    {
        // Passes false so the pregame feed stays hidden behind the error; the flag set next is
        // cleared only by ClearRecoverableError or ApplyRuntimeStatus.
        ApplyWaiting(headline, detail, false);
        HasRecoverableError = true;
    }

    public void ClearRecoverableError() => HasRecoverableError = false;

    public void ApplyRuntimeStatus(RuntimeConnectionStatus status)
    {
        // Any state other than the three named ones, including future enum values, falls through
        // to the recovering label.
        RuntimeStateText = status.State switch
        {
            RuntimeConnectionState.Offline => GalriVo.Core.Localization.Strings.T("runtime.stateOffline"),
            RuntimeConnectionState.Connecting => GalriVo.Core.Localization.Strings.T("runtime.stateConnecting"),
            RuntimeConnectionState.Online => GalriVo.Core.Localization.Strings.T("runtime.stateOnline"),
            _ => GalriVo.Core.Localization.Strings.T("runtime.stateRecovering")
        };
        // The retry flag follows the status, so an Online status with CanRetry false clears an
        // error flag set earlier by ApplyRecoverableError.
        HasRecoverableError = status.CanRetry;
        StatusHeadline = status.Headline;
        StatusDetail = status.Detail;
    }

    public void ApplyUpdateAvailable(Version version)
    {
        HasUpdate = true;
        UpdateText = GalriVo.Core.Localization.Strings.T("update.available", version);
    }

    /// <summary>
    /// Rebuilds the whole draft view from one snapshot; every list is replaced and every focused
    /// section is set or cleared, so nothing from the previous snapshot survives except what the
    /// section methods keep on purpose.
    /// </summary>
    public void ApplyChampSelect(
        string role,
        string timerPhase,
        double timeLeftSeconds,
        IReadOnlyList<PlayerSlotViewModel> allies,
        IReadOnlyList<PlayerSlotViewModel> enemies,
        TeamNeeds needs,
        IReadOnlyList<GalriVo.Core.ChampionRecommendation> recommendations,
        IReadOnlyList<GalriVo.Core.ChampionRecommendation> ownedRecommendations,
        IReadOnlyList<BanRecommendation> banRecommendations,
        IReadOnlyList<DraftAlternative> alternatives,
        IReadOnlyList<DraftExclusion> whyNot,
        bool ownershipAvailable,
        double contextConfidence,
        int knownAllies,
        int knownEnemies,
        string patchVersion,
        string metaSource,
        GalriVo.Core.ChampionRecommendation? focusedRecommendation,
        string focusedIconUrl,
        IReadOnlyDictionary<int, string> championIconUrls,
        RuneAdvice? focusedRunes,
        RuneGridView? focusedRuneGrid,
        SkillRecommendation? focusedSkills,
        SummonerSpellRecommendation? focusedSpells,
        string spellPrimaryIconUrl,
        string spellSecondaryIconUrl,
        PregamePlan? focusedPlan,
        double roleConfidence,
        string roleSource,
        bool localChampionLocked,
        IReadOnlyList<GalriVo.Core.CoachSuite.RecommendationIssue> auditIssues)
    {
        StatusHeadline = GalriVo.Core.Localization.Strings.T("champSelectVm.champSelectDetected");
        StatusDetail = GalriVo.Core.Localization.Strings.T("champSelectVm.detectedRole", role);
        IsInChampSelect = true;
        ShowPregameFeed = false;
        IsChampionLocked = localChampionLocked;
        DetectedRole = role;
        TimerPhase = timerPhase;
        TimeLeftSeconds = timeLeftSeconds;
        // Store the context first, because RefreshDraftContext below and ApplyFocusedChampion
        // later both read these fields, and ApplyFocusedChampion compares against the new patch
        // version.
        _contextConfidence = contextConfidence;
        _knownAllies = knownAllies;
        _knownEnemies = knownEnemies;
        _patchVersion = patchVersion;
        _metaSource = metaSource;
        _roleConfidence = roleConfidence;
        _roleSource = roleSource;
        RefreshDraftContext();

        // The slot instances from the caller are added as they are, so later changes to them show
        // through the collections.
        ReplaceAll(AllyTeam, allies);
        ReplaceAll(EnemyTeam, enemies);

        // The seven bars are added in a fixed order that RefreshLocalizedLabels relies on to
        // relabel by index; adding, removing or reordering a bar here means changing the index
        // switch there too.
        Needs.Clear();
        Needs.Add(new NeedBarViewModel
        {
            Label = GalriVo.Core.Localization.Strings.T("champSelectVm.needFrontline"),
            Value = needs.Frontline
        });
        Needs.Add(new NeedBarViewModel
        {
            Label = GalriVo.Core.Localization.Strings.T("champSelectVm.needEngage"),
            Value = needs.Engage
        });
        Needs.Add(new NeedBarViewModel
        {
            Label = GalriVo.Core.Localization.Strings.T("champSelectVm.needPeel"),
            Value = needs.Peel
        });
        Needs.Add(new NeedBarViewModel
        {
            Label = GalriVo.Core.Localization.Strings.T("champSelectVm.needCrowdControl"),
            Value = needs.CrowdControl
        });
        Needs.Add(new NeedBarViewModel
        {
            Label = GalriVo.Core.Localization.Strings.T("champSelectVm.needPhysicalDamage"),
            Value = needs.PhysicalDamage
        });
        Needs.Add(new NeedBarViewModel
        {
            Label = GalriVo.Core.Localization.Strings.T("champSelectVm.needMagicDamage"),
            Value = needs.MagicDamage
        });
        Needs.Add(new NeedBarViewModel
        {
            Label = GalriVo.Core.Localization.Strings.T("champSelectVm.needScaling"),
            Value = needs.Scaling
        });

        Recommendations.Clear();
        // Each fill clears its target and ranks rows from 1 in the order the caller gave, so the
        // input lists must already be sorted best first.
        FillRecommendations(Recommendations, recommendations, championIconUrls);
        FillRecommendations(OwnedRecommendations, ownedRecommendations, championIconUrls);
        FillBanRecommendations(BanRecommendations, banRecommendations, championIconUrls);
        // Derived after the fill so it matches the rows just added; an empty ban list hides the
        // section.
        HasBanRecommendations = BanRecommendations.Count > 0;
        // One line per alternative with the score rounded to no decimals, so a score of 72.6 is
        // shown as "73".
        DraftAlternativesText = string.Join(Environment.NewLine,
            alternatives.Select(value => $"{value.Category}: {value.ChampionName} ({value.Score:0}) — {value.Reason}"));
        WhyNotText = string.Join(Environment.NewLine,
            whyNot.Select(value => $"{value.ChampionName}: {value.Reason}"));
        // string.Join over an empty list gives "", so the diagnostics section shows only when at
        // least one alternative or exclusion exists.
        HasDraftDiagnostics = DraftAlternativesText.Length > 0 || WhyNotText.Length > 0;
        OwnershipAvailable = ownershipAvailable;
        // Must run after _patchVersion is stored above, so a patch change is detected and the old
        // explanation cleared.
        ApplyFocusedChampion(focusedRecommendation, focusedIconUrl);
        RuneGrid = focusedRuneGrid;
        ApplyFocusedAdvisors(focusedRunes, focusedSkills, focusedSpells, spellPrimaryIconUrl, spellSecondaryIconUrl);
        ApplyPregamePlan(focusedPlan);
        HasAuditIssues = auditIssues.Count > 0;
        // Issues are shown on one line separated by " · "; an empty list gives an empty string and
        // a false flag.
        AuditIssuesText = string.Join(" · ", auditIssues.Select(value => value.Message));
    }

    /// <summary>
    /// Re-translates labels after a language change without new draft data, using the cached
    /// context fields and stored breakdowns.
    /// </summary>
    public void RefreshLocalizedLabels()
    {
        for (var index = 0; index < Needs.Count; index++)
        {
            // Index 0 to 5 map to the first six bars in ApplyChampSelect's order; index 6 and any
            // higher index fall to the scaling label.
            var key = index switch
            {
                0 => "champSelectVm.needFrontline",
                1 => "champSelectVm.needEngage",
                2 => "champSelectVm.needPeel",
                3 => "champSelectVm.needCrowdControl",
                4 => "champSelectVm.needPhysicalDamage",
                5 => "champSelectVm.needMagicDamage",
                _ => "champSelectVm.needScaling"
            };
            Needs[index].Label = GalriVo.Core.Localization.Strings.T(key);
        }

        // Waiting-state texts came from the caller and are not rebuilt here; only champ-select
        // texts this class formatted itself are re-translated.
        if (IsInChampSelect)
        {
            StatusHeadline = GalriVo.Core.Localization.Strings.T("champSelectVm.champSelectDetected");
            StatusDetail = GalriVo.Core.Localization.Strings.T("champSelectVm.detectedRole", DetectedRole);
            RefreshDraftContext();
            // Only the breakdown text of each row is rebuilt; reason and warning texts and the ban
            // rows keep the strings formatted when they were filled.
            RefreshRecommendationText(Recommendations);
            RefreshRecommendationText(OwnedRecommendations);
            if (_focusedBreakdown is not null)
            {
                FocusedChampionBreakdown = FormatBreakdown(_focusedBreakdown);
            }
        }
    }

    /// <summary>
    /// Builds one row per recommendation with rank, formatted reasons, risks and breakdown. A
    /// champion id missing from the icon map gives an empty URL and HasIcon false rather than an
    /// exception.
    /// </summary>
    private static void FillRecommendations(
        ObservableCollection<RecommendationRowViewModel> target,
        IReadOnlyList<GalriVo.Core.ChampionRecommendation> recommendations,
        IReadOnlyDictionary<int, string> championIconUrls)
    {
        target.Clear();
        var rank = 1;
        foreach (var recommendation in recommendations)
        {
            var iconUrl = championIconUrls.GetValueOrDefault(recommendation.Champion.ChampionId, "");
            target.Add(new RecommendationRowViewModel
            {
                Rank = rank++,
                ChampionName = recommendation.Champion.Name,
                Score = recommendation.Score,
                ReasonsText = FormatPickJustification(recommendation),
                WarningsText = FormatRisks(recommendation.Warnings),
                HasWarnings = recommendation.Warnings.Count > 0,
                Breakdown = recommendation.Breakdown,
                ScoreBreakdownText = FormatBreakdown(recommendation.Breakdown),
                IconUrl = iconUrl,
                HasIcon = iconUrl.Length > 0
            });
        }
    }

    /// <summary>
    /// Stores a pick feedback entry for the current role with a UTC timestamp. A blank name or the
    /// "UNKNOWN" role returns without writing anything; the name is trimmed before storing.
    /// </summary>
    public async Task RecordRecommendationFeedbackAsync(string championName, string kind)
    {
        if (string.IsNullOrWhiteSpace(championName) || DetectedRole == "UNKNOWN") return;
        await _feedbackStore.AppendAsync(new RecommendationFeedback(championName.Trim(), DetectedRole, kind, DateTimeOffset.UtcNow));
        // The confirmation reuses the audit issue text area, replacing any audit messages until
        // the next ApplyChampSelect rewrites them.
        AuditIssuesText = GalriVo.Core.Localization.Strings.T("draftUi.feedbackSaved");
        HasAuditIssues = true;
    }

    /// <summary>
    /// Same ranking and icon lookup as FillRecommendations, but ban rows carry no warnings or
    /// breakdown; their reasons are joined with " · " into the ban label.
    /// </summary>
    private static void FillBanRecommendations(
        ObservableCollection<RecommendationRowViewModel> target,
        IReadOnlyList<BanRecommendation> recommendations,
        IReadOnlyDictionary<int, string> championIconUrls)
    {
        target.Clear();
        var rank = 1;
        foreach (var recommendation in recommendations)
        {
            var iconUrl = championIconUrls.GetValueOrDefault(recommendation.ChampionId, "");
            target.Add(new RecommendationRowViewModel
            {
                Rank = rank++,
                ChampionName = recommendation.ChampionName,
                Score = recommendation.Score,
                ReasonsText = GalriVo.Core.Localization.Strings.T("draftUi.whyBan", string.Join(" · ", recommendation.Reasons)),
                IconUrl = iconUrl,
                HasIcon = iconUrl.Length > 0
            });
        }
    }

    /// <summary>
    /// Sets every focused-champion field from one recommendation or clears them all when it is
    /// null, and first discards a patch explanation that no longer matches the focus.
    /// </summary>
    private void ApplyFocusedChampion(GalriVo.Core.ChampionRecommendation? recommendation, string iconUrl)
    {
        var championName = recommendation?.Champion.Name ?? "";
        // The comparison only matters when an explanation is shown or still loading.
        if (_patchExplanationChampion.Length > 0 || IsPatchExplanationLoading)
        {
            // Names compare case-insensitively. A null recommendation gives an empty name, which
            // never equals a stored non-empty name, so losing focus also clears the explanation;
            // so does any change of patch version.
            if (!championName.Equals(_patchExplanationChampion, StringComparison.OrdinalIgnoreCase)
                || _patchVersion != _patchExplanationPatch)
            {
                ClearPatchExplanation();
            }
        }

        HasFocusedChampion = recommendation is not null;
        FocusedChampionName = championName;
        FocusedChampionIconUrl = recommendation is null ? "" : iconUrl;
        FocusedChampionScore = recommendation?.Score ?? 0;
        FocusedChampionReasons = recommendation is null ? "" : FormatPickJustification(recommendation);
        FocusedChampionWarnings = recommendation is null ? "" : FormatRisks(recommendation.Warnings);
        // With a null recommendation the lifted comparison null > 0 is false, so the flag is
        // cleared.
        FocusedChampionHasWarnings = recommendation?.Warnings.Count > 0;
        FocusedChampionBreakdown = recommendation is null ? "" : FormatBreakdown(recommendation.Breakdown);
        _focusedBreakdown = recommendation?.Breakdown;
        // The explain action needs a focused champion, a known patch and no request already in
        // flight.
        CanExplainPatch = recommendation is not null
            && _patchVersion.Length > 0
            && !IsPatchExplanationLoading;
    }

    /// <summary>
    /// Joins the reasons with " · " or uses a fallback text when there are none, then passes
    /// confidence as a percentage, so 0.82 becomes 82, along with the confidence tier.
    /// </summary>
    private static string FormatPickJustification(GalriVo.Core.ChampionRecommendation recommendation)
    {
        var reasons = recommendation.Reasons.Count > 0
            ? string.Join(" · ", recommendation.Reasons)
            : GalriVo.Core.Localization.Strings.T("draftUi.balancedFallback");
        return GalriVo.Core.Localization.Strings.T("draftUi.whyPick", reasons, recommendation.Confidence * 100,
            recommendation.ConfidenceTier);
    }

    /// <summary>
    /// No warnings gives an empty string so no risk label appears at all.
    /// </summary>
    private static string FormatRisks(IReadOnlyList<string> warnings)
        => warnings.Count == 0 ? "" : GalriVo.Core.Localization.Strings.T("draftUi.risks", string.Join(" · ", warnings));


    /// <summary>
    /// Fills the rune, skill and spell sections independently, clearing each one whose advice is
    /// null. HasFocusedAdvisors depends only on runes and skills, so spell advice alone does not
    /// raise it.
    /// </summary>
    private void ApplyFocusedAdvisors(
        RuneAdvice? runes,
        SkillRecommendation? skills,
        SummonerSpellRecommendation? spells,
        string spellPrimaryIconUrl,
        string spellSecondaryIconUrl)
    {
        HasFocusedAdvisors = runes is not null || skills is not null;
        if (runes is not null)
        {
            var recommended = runes.Recommended;
            RuneTitle = GalriVo.Core.Localization.Strings.T("draftAdvisor.runeTitle", recommended.Title, recommended.Confidence);
            RunePrimary = recommended.PrimaryPath + ": " + recommended.PrimaryLine;
            RuneSecondary = recommended.SecondaryPath + ": " + recommended.SecondaryLine;
            // Shards are listed in offense, flex-or-defense, defense order.
            RuneShards = GalriVo.Core.Localization.Strings.T("draftAdvisor.shards", string.Join(" · ", recommended.Shards.Offense, recommended.Shards.FlexOrDefense, recommended.Shards.Defense));
            RuneReasons = string.Join(" · ", recommended.Reasons);
            RuneWarning = recommended.Warning ?? "";
            // The flag follows null, not emptiness, so an empty warning string still sets it.
            HasRuneWarning = recommended.Warning is not null;
            RuneAlternatives = GalriVo.Core.Localization.Strings.T("draftAdvisor.alternatives", string.Join(" | ", runes.Alternatives.Select(value => value.CompactSummary)));
        }
        else
        {
            RuneTitle = RunePrimary = RuneSecondary = RuneShards = RuneReasons = RuneWarning = RuneAlternatives = "";
            HasRuneWarning = false;
        }

        if (skills is not null)
        {
            SkillOrder = GalriVo.Core.Localization.Strings.T("draftAdvisor.maxOrder", skills.MaxOrderText);
            // A null next key is shown as a dash.
            SkillStart = GalriVo.Core.Localization.Strings.T("draftAdvisor.startSkill", skills.NextKey ?? "—");
            SkillReason = skills.Reason;
            SkillNote = skills.PlanNote;
        }
        else
        {
            SkillOrder = SkillStart = SkillReason = SkillNote = "";
        }

        if (spells is not null)
        {
            SpellPrimary = spells.PrimarySpell;
            SpellPrimaryIconUrl = spellPrimaryIconUrl;
            SpellSecondary = spells.SecondarySpell;
            SpellSecondaryIconUrl = spellSecondaryIconUrl;
            SpellReason = string.Join(" · ", spells.Reasons);
            HasSpellAlternative = spells.Alternative is not null;
            // The alternative spell and its reason are joined with " — " inside the localized
            // label; no alternative leaves the text empty.
            SpellAlternativeText = spells.Alternative is null
                ? ""
                : GalriVo.Core.Localization.Strings.T("draftAdvisor.spellAlternative", spells.Alternative + " — " + spells.AlternativeReason);
        }
        else
        {
            SpellPrimary = SpellSecondary = SpellReason = SpellAlternativeText = "";
            SpellPrimaryIconUrl = SpellSecondaryIconUrl = "";
            HasSpellAlternative = false;
        }
    }

    /// <summary>
    /// Turns each plan list into bullet text; a null plan clears all seven texts and hides the
    /// section.
    /// </summary>
    private void ApplyPregamePlan(PregamePlan? plan)
    {
        HasPregamePlan = plan is not null;
        if (plan is null)
        {
            LanePlanText = MatchupWarningsText = CombosText = PowerSpikesText = RecallsText = BuildBranchesText = WinConditionsText = "";
            return;
        }
        LanePlanText = Bullets(plan.LanePlan);
        MatchupWarningsText = Bullets(plan.MatchupWarnings);
        // The caution is appended in parentheses only when it is not empty.
        CombosText = Bullets(plan.Combos.Select(value => $"{value.Title}: {value.Sequence} — {value.Purpose}" + (value.Caution.Length > 0 ? " (" + value.Caution + ")" : "")));
        PowerSpikesText = Bullets(plan.PowerSpikes.Select(value => value.Timing + ": " + value.Description));
        RecallsText = Bullets(plan.Recalls.Select(value => $"{value.Band}: {value.Priority} — {value.Reason}"));
        BuildBranchesText = Bullets(plan.BuildBranches.Select(value => $"{value.Title}: {string.Join(" → ", value.ItemFocus)} — {value.Trigger}"));
        WinConditionsText = Bullets(plan.WinConditions.Select(value => $"{value.Condition}: {string.Join(" / ", value.Options)} — {value.Avoid}"));
    }

    /// <summary>
    /// Joins with "\n" rather than Environment.NewLine; an empty sequence gives "".
    /// </summary>
    private static string Bullets(IEnumerable<string> values) => string.Join("\n", values.Select(value => "• " + value));

    /// <summary>
    /// Records which champion and patch the request is for, so ApplyFocusedChampion can discard it
    /// if the focus changes before the result arrives, and disables the action while loading.
    /// </summary>
    public void BeginPatchExplanation()
    {
        _patchExplanationChampion = FocusedChampionName;
        _patchExplanationPatch = _patchVersion;
        IsPatchExplanationLoading = true;
        CanExplainPatch = false;
        // Set to true now so the panel is visible and shows the loading status.
        HasPatchExplanation = true;
        PatchExplanationStatus = GalriVo.Core.Localization.Strings.T("patchUi.loading");
        PatchExplanationText = "";
        PatchSourceUrl = "";
        HasPatchSource = false;
    }

    /// <summary>
    /// Re-enables the action from the current focus and patch, not from the values the request was
    /// made with.
    /// </summary>
    public void ApplyPatchExplanation(PatchExplanation explanation)
    {
        IsPatchExplanationLoading = false;
        CanExplainPatch = HasFocusedChampion && _patchVersion.Length > 0;
        HasPatchExplanation = true;
        // Cached results wrap the verdict in a label; fresh results show the verdict as it is.
        PatchExplanationStatus = explanation.FromCache
            ? GalriVo.Core.Localization.Strings.T("patchUi.resultCached", explanation.Verdict)
            : explanation.Verdict;
        // Each change becomes a bullet with an optional "section: " prefix and the technical text,
        // then an indented line with the practical text.
        var changes = explanation.Changes.Select(change =>
            $"• {(change.Section.Length > 0 ? change.Section + ": " : "")}{change.Technical}\n  {change.Practical}");
        // Blank summary or context parts are skipped, and all blocks are separated by a blank
        // line.
        PatchExplanationText = string.Join("\n\n",
            new[] { explanation.Summary, explanation.RiotContext }
                .Where(value => !string.IsNullOrWhiteSpace(value))
                .Concat(changes));
        PatchSourceUrl = explanation.SourceUrl;
        // The source link is enabled only for absolute https URLs; other schemes or relative text
        // still fill PatchSourceUrl but leave the flag false.
        HasPatchSource = Uri.TryCreate(explanation.SourceUrl, UriKind.Absolute, out var sourceUri)
            && sourceUri.Scheme == Uri.UriSchemeHttps;
    }

    /// <summary>
    /// Ends loading and shows the caller's message as the panel body under a localized error
    /// status.
    /// </summary>
    public void ApplyPatchExplanationError(string message)
    {
        IsPatchExplanationLoading = false;
        CanExplainPatch = HasFocusedChampion && _patchVersion.Length > 0;
        HasPatchExplanation = true;
        PatchExplanationStatus = GalriVo.Core.Localization.Strings.T("patchUi.error");
        PatchExplanationText = message;
        PatchSourceUrl = "";
        HasPatchSource = false;
    }

    /// <summary>
    /// Resets only the explanation fields; CanExplainPatch is left to the caller, which sets it
    /// from the current focus.
    /// </summary>
    private void ClearPatchExplanation()
    {
        _patchExplanationChampion = "";
        _patchExplanationPatch = "";
        IsPatchExplanationLoading = false;
        HasPatchExplanation = false;
        PatchExplanationStatus = "";
        PatchExplanationText = "";
        PatchSourceUrl = "";
        HasPatchSource = false;
    }

    private void RefreshDraftContext()
    {
        // Counts known players on both sides; fewer than nine marks the draft provisional, so 4
        // allies and 4 enemies (8) is provisional while 4 and 5 (9) is complete. Confidence is
        // passed as a percentage.
        var completeness = _knownAllies + _knownEnemies;
        DraftStatusText = GalriVo.Core.Localization.Strings.T(completeness < 9 ? "draftUi.provisional" : "draftUi.complete", _contextConfidence * 100);
        DraftContextText = GalriVo.Core.Localization.Strings.T("draftUi.context", _knownAllies, _knownEnemies,
            _patchVersion.Length > 0 ? _patchVersion : GalriVo.Core.Localization.Strings.T("draftUi.unknown"),
            _metaSource.Length > 0 ? _metaSource : GalriVo.Core.Localization.Strings.T("draftUi.unavailable"));
        // The role source is appended to the "roleSource." key prefix, so an empty source looks up
        // the bare prefix key.
        RoleResolutionText = GalriVo.Core.Localization.Strings.T("draftUi.roleResolution", _roleConfidence * 100, GalriVo.Core.Localization.Strings.T("roleSource." + _roleSource));
    }

    /// <summary>
    /// Rebuilds only the breakdown text of each row from its stored breakdown; other row texts are
    /// untouched.
    /// </summary>
    private static void RefreshRecommendationText(IEnumerable<RecommendationRowViewModel> recommendations)
    {
        foreach (var recommendation in recommendations)
        {
            recommendation.ScoreBreakdownText = FormatBreakdown(recommendation.Breakdown);
        }
    }

    /// <summary>
    /// Folds the breakdown into five figures: base, a synergy group (need, synergy, teamfight), a
    /// counter group (counter and the three anti terms), patch meta and penalties. For example need
    /// 3, synergy 2 and teamfight 1 give a synergy figure of 6.
    /// </summary>
    private static string FormatBreakdown(ScoreBreakdown value)
    {
        var synergy = value.Need + value.Synergy + value.Teamfight;
        var counter = value.Counter + value.AntiAd + value.AntiAp + value.AntiTank;
        return GalriVo.Core.Localization.Strings.T("draftUi.scoreBreakdown", value.Base, synergy, counter, value.PatchMeta, value.Penalties);
    }

    /// <summary>
    /// Clears then adds each source item in order, so the view sees a reset followed by one add per
    /// player.
    /// </summary>
    private static void ReplaceAll(ObservableCollection<PlayerSlotViewModel> target, IReadOnlyList<PlayerSlotViewModel> source)
    {
        target.Clear();
        foreach (var player in source)
            target.Add(player);
    }
}
