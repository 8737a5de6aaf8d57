using GalriVo.Core;
using GalriVo.Core.CoachSuite;
using GalriVo.Core.Draft;
using GalriVo.Core.Advisor;
using GalriVo.Core.ItemEngine;
using GalriVo.Core.Localization;
using GalriVo.Core.Models;
using GalriVo.Core.Runes;
using GalriVo.App.Diagnostics;
using GalriVo.Data;
using GalriVo.Licensing;
using GalriVo.LeagueClient;

namespace GalriVo.App.Services;

/// <summary>
/// Owns the live-draft pipeline: connects to the League Client, waits while it
/// is idle, polls champ select, folds every tick into a complete snapshot and
/// publishes it exactly once. The window subscribes; it never polls.
///
/// Waiting exists specifically because the previous window discovered the
/// client once at startup and silently ignored champ select unless that start
/// happened to fall inside it — which reads as "the app is broken" rather than
/// "the app is not yet needed".
/// </summary>
public sealed class ChampSelectPollingService : IAsyncDisposable
{
    // 550 ms gives nearly two champ-select samples per second without
    // rebuilding recommendations more often than the draft can change.
    private static readonly TimeSpan PollInterval = TimeSpan.FromMilliseconds(550);
    private static readonly TimeSpan ReconnectInterval = TimeSpan.FromSeconds(3);

    private static readonly HashSet<string> PreDraftPhases = new(StringComparer.OrdinalIgnoreCase)
    {
        // These phases are part of ordinary waiting, not an error. Keeping the
        // detailed phase in the status makes a genuinely stuck client
        // diagnosable without adding support-only clicks for normal users.
        "None",
        "Lobby",
        "Matchmaking",
        "ReadyCheck",
        "CheckedIntoTournament"
    };

    private readonly ChampionProfileRepository _profiles;
    private readonly PatchMetaService _patchMetaService;
    private readonly ModernRuneAdvisor _runeAdvisor;
    private readonly RuneIconCatalog _runeIconCatalog;
    private readonly SummonerSpellIconCache _spellIconCache;
    private readonly SkillOrderAdvisor _skillOrderAdvisor = new();
    private readonly SummonerSpellAdvisor _spellAdvisor = new();
    private readonly PregamePlanner _pregamePlanner = new();
    private readonly RoleResolver _roleResolver = new();
    /// <summary>
    /// The role is a weighted vote over the last 5 resolutions, so one stray tick does not flip it.
    /// </summary>
    private readonly RoleStabilizer _roleStabilizer = new(windowSize: 5);
    private readonly RecommendationAuditor _recommendationAuditor = new();
    private readonly CancellationTokenSource _cts = new();
    private readonly PostGameHistoryStore _postGameHistory = new();
    private readonly RecommendationFeedbackStore _feedbackStore = new();
    private readonly FavoriteChampionStore _favoriteStore = new();
    private Task? _loopTask;
    private LeagueClient.LeagueClient? _client;
    private volatile bool _retryRequested;
    private string? _lastSignature;
    private string? _lastPhase;
    private string _patchVersion = "";
    private IReadOnlySet<int>? _ownedChampionIds;
    private IReadOnlyDictionary<int, int>? _masteryPoints;
    private bool _masteryInitialized;
    private IReadOnlyDictionary<string, RecentChampionForm>? _recentForm;
    private bool _recentFormInitialized;
    private IReadOnlyDictionary<string, double>? _feedbackBias;
    private bool _feedbackInitialized;
    private IReadOnlySet<string>? _favoriteChampionRoles;
    private bool _favoritesInitialized;
    private PatchMetaSnapshot? _patchMeta;
    private Task<PatchMetaSnapshot?>? _patchMetaRefreshTask;
    private bool _patchContextInitialized;
    private readonly GameModeState _gameMode;
    private bool _modeDetectedForDraft;
    // Repeated build failures must produce one actionable log sequence, not a
    // log entry at every snapshot signature and not silence.
    private string _lastBuildError = "";
    private string _lastSnapshotShape = "";
    private readonly Licensing.LicenseManager _license;
    private readonly Core.ModeEngine.GameModeDetector _modeDetector = new();
    private int _draftPolls;
    private int _draftBuilds;

    /// <summary>Title, hint and whether the phase is ordinary pre-draft waiting.</summary>
    public event Action<string, string, bool>? Waiting;
    public event Action<ChampSelectSnapshot>? ChampSelectUpdated;
    public event Action<string, double>? TimerUpdated;
    public event Action<RuntimeConnectionStatus>? StatusChanged;

    public ChampSelectPollingService(
        ChampionProfileRepository profiles,
        PatchMetaService? patchMetaService = null,
        ModernRuneAdvisor? runeAdvisor = null,
        RuneIconCatalog? runeIconCatalog = null,
        SummonerSpellIconCache? spellIconCache = null,
        LicenseManager? license = null,
        GameModeState? gameMode = null)
    {
        _gameMode = gameMode ?? new GameModeState();
        _profiles = profiles;
        _patchMetaService = patchMetaService
            ?? new PatchMetaService(new DisabledPatchMetaProvider());
        _runeAdvisor = runeAdvisor ?? new ModernRuneAdvisor();
        _runeIconCatalog = runeIconCatalog ?? new RuneIconCatalog();
        _spellIconCache = spellIconCache ?? new SummonerSpellIconCache(new IconCache());
        _license = license ?? new LicenseManager();
    }

    public void Start()
    {
        // The loop runs until the token is cancelled. Its task is kept so DisposeAsync can await
        // the loop before the client is disposed.
        _loopTask = RunLoopAsync(_cts.Token);
    }

    /// <summary>
    /// Detects game mode from the gameflow session payload, once per draft,
    /// and folds it into the shared <see cref="GameModeState"/>. Setting
    /// <see cref="_modeDetectedForDraft"/> before the first await keeps a slow
    /// session read from firing a second detection while this one is still
    /// pending.
    /// </summary>
    private async Task DetectGameModeOnceAsync(CancellationToken ct)
    {
        if (_modeDetectedForDraft || _client is null)
        {
            return;
        }

        _modeDetectedForDraft = true;
        try
        {
            System.Text.Json.JsonElement? session = await _client.GetGameflowSessionAsync(ct);
            Core.ModeEngine.GameModeDetection detection = _modeDetector.Detect(null, session, null, null);
            _gameMode.Apply(detection);
        }
        catch (Exception error) when
            (error is LeagueClientException or System.Text.Json.JsonException)
        {
            // Detection is best-effort observability: leaving the label on its
            // "waiting" state is strictly safer than guessing a mode, and the
            // next draft simply tries again.
            GalriVo.App.Diagnostics.AppLog.Write(
                "ChampSelectPollingService: game-mode detection skipped: " + error.Message);
        }
    }

    private async Task RunLoopAsync(CancellationToken ct)
    {
        while (!ct.IsCancellationRequested)
        {
            // A retry asked for by the window is carried out here, between polls, so the client is
            // never disposed under a request in flight. Clearing the phase and signature makes the
            // next poll republish its waiting status or snapshot even if nothing has changed.
            if (_retryRequested)
            {
                _retryRequested = false;
                _client?.Dispose();
                _client = null;
                _lastPhase = null;
                _lastSignature = null;
            }

            if (_client is null)
            {
                // Discovery happens only while no client is held, and it retries every
                // ReconnectInterval until the client appears.
                LeagueClientConnection? connection = LeagueClientDiscovery.Find();
                if (connection is null)
                {
                    string title = Strings.T("champSelectPolling.clientNotDetected");
                    string hint = Strings.T("champSelectPolling.startLeagueOfLegends");
                    Waiting?.Invoke(
                        title,
                        hint,
                        true);
                    StatusChanged?.Invoke(new RuntimeConnectionStatus(
                        RuntimeConnectionState.Offline,
                        title,
                        hint,
                        CanRetry: true));
                    await Task.Delay(ReconnectInterval, ct);
                    continue;
                }

                _client = new LeagueClient.LeagueClient(connection);
                StatusChanged?.Invoke(new RuntimeConnectionStatus(
                    RuntimeConnectionState.Connecting,
                    Strings.T("runtime.connecting"),
                    Strings.T("runtime.readingClient"),
                    CanRetry: false));
                AppLog.Write(
                    $"ChampSelectPollingService: connected to League Client on port {connection.Port}.");
            }

            try
            {
                if (!_patchContextInitialized)
                {
                    await InitializePatchContextAsync(ct);
                }

                await ConsumePatchRefreshAsync();

                string phase = await _client.GetGameflowPhaseAsync(ct);
                if (phase != "ChampSelect")
                {
                    // This runs only on the transition out of champ select, so the reset happens
                    // once per draft rather than on every idle poll.
                    if (_lastPhase == "ChampSelect")
                    {
                        // One line summarizes the whole draft, published here so
                        // the hot poll path stays untouched and a completed draft
                        // never leaves the session with zero trace afterwards.
                        AppLog.Write(
                            $"ChampSelectPollingService: draft ended after {_draftPolls} polls, {_draftBuilds} recommendation rebuilds.");
                        _draftPolls = 0;
                        _draftBuilds = 0;
                        _roleStabilizer.Reset();
                        // The game mode is detected once per draft, so the
                        // next draft starts fresh.
                        _modeDetectedForDraft = false;
                        // Historical learning is tied to one client lifecycle.
                        // Dropping it after leaving champ select lets records
                        // written by another running instance appear without
                        // performing disk I/O on every League poll.
                        _recentForm = null;
                        _recentFormInitialized = false;
                        _feedbackBias = null;
                        _feedbackInitialized = false;
                        _favoriteChampionRoles = null;
                        _favoritesInitialized = false;
                    }

                    // The waiting status is published only when the phase changes, so idle polling
                    // does not flood the window. Clearing the signature guarantees the next champ
                    // select rebuilds immediately.
                    if (phase != _lastPhase)
                    {
                        // Any phase outside this set, such as an in-game phase, is reported with
                        // the in-game hint and is not flagged as ordinary waiting.
                        bool preDraft = PreDraftPhases.Contains(phase);
                        string hint = phase.Equals(
                            "None",
                            StringComparison.OrdinalIgnoreCase)
                            ? Strings.T("champSelectPolling.waitingToEnter")
                            : Strings.T(preDraft
                                ? "champSelectPolling.currentPhase"
                                : "champSelectPolling.inGame",
                                phase);
                        Waiting?.Invoke(
                            Strings.T("champSelectPolling.clientConnected"),
                            hint,
                            preDraft);
                        StatusChanged?.Invoke(new RuntimeConnectionStatus(
                            RuntimeConnectionState.Online,
                            Strings.T("champSelectPolling.clientConnected"),
                            hint,
                            CanRetry: false));
                        _lastPhase = phase;
                        _lastSignature = null;
                    }

                    await Task.Delay(PollInterval, ct);
                    continue;
                }

                System.Text.Json.JsonElement? session = await _client.GetChampSelectSessionAsync(ct);
                // A null session inside ChampSelect is treated as transient and polled again
                // sooner than the normal interval.
                if (session is null)
                {
                    // A transient gap between phases — let the loop try again.
                    await Task.Delay(TimeSpan.FromMilliseconds(400), ct);
                    continue;
                }

                // One extra read per draft, not per poll.
                await DetectGameModeOnceAsync(ct);

                _draftPolls++;
                try
                {
                    ChampSelectData data = ChampSelect.Parse(session.Value);
                    string signature = ChampSelectSignature.Compute(data);

                    // An unchanged signature means nothing in the draft that affects
                    // recommendations has moved. Only the timer is republished, and the expensive
                    // rebuild is skipped.
                    if (signature == _lastSignature)
                    {
                        TimerUpdated?.Invoke(data.TimerPhase, data.TimeLeftMs / 1000.0);
                        _lastPhase = phase;
                        await Task.Delay(PollInterval, ct);
                        continue;
                    }

                    _draftBuilds++;

                    // Owned champions are fetched once per connection. Unlike mastery, a client
                    // error here propagates to the connection-lost handler and forces a reconnect.
                    _ownedChampionIds ??= await _client.GetOwnedChampionIdsAsync(ct);

                    // The flag is set before the await, so a failed fetch is not retried on every
                    // rebuild. Mastery stays null until the next reconnect.
                    if (!_masteryInitialized)
                    {
                        _masteryInitialized = true;
                        try
                        {
                            _masteryPoints = await _client.GetChampionMasteryPointsAsync(ct);
                        }
                        catch (LeagueClientException error)
                        {
                            // Mastery boosts are optional; recommendations should
                            // remain available even if one auxiliary client
                            // endpoint is absent or forbidden.
                            AppLog.Write(
                                "ChampSelectPollingService: mastery unavailable: " + error.Message);
                        }
                    }

                    // Each store load below is guarded by a flag set before the await, so a
                    // rebuild reads disk at most once per draft. Leaving champ select or
                    // reconnecting resets these flags.
                    if (!_recentFormInitialized)
                    {
                        _recentFormInitialized = true;
                        PersonalDraftAnalyzer analyzer = new();
                        IReadOnlyList<PostGameReport> reports =
                            await _postGameHistory.LoadAsync(ct);
                        _recentForm = analyzer.Analyze(reports);
                    }

                    if (!_feedbackInitialized)
                    {
                        _feedbackInitialized = true;
                        RecommendationFeedbackAnalyzer analyzer = new();
                        IReadOnlyList<RecommendationFeedback> records =
                            await _feedbackStore.LoadAsync(ct);
                        _feedbackBias = analyzer.Analyze(records);
                    }

                    if (!_favoritesInitialized)
                    {
                        _favoritesInitialized = true;
                        IReadOnlyList<FavoriteChampion> favorites =
                            await _favoriteStore.LoadAsync(ct);
                        _favoriteChampionRoles = favorites
                            .Select(value => PersonalDraftAnalyzer.Key(
                                value.ChampionName,
                                value.Role))
                            .ToHashSet(StringComparer.OrdinalIgnoreCase);
                    }

                    ChampSelectSnapshot snapshot = BuildSnapshot(data);
                    ChampSelectUpdated?.Invoke(snapshot);

                    // Snapshot shape in the log, not in the per-poll hot path: a
                    // poll only repeats this line when the role or either count
                    // changes, which is exactly the information the bug report
                    // needs and nothing it does not.
                    string shape =
                        $"{snapshot.Role}/{snapshot.Recommendations.Count}/{snapshot.BanRecommendations.Count}";
                    // The snapshot line is written on the first build of a draft, on the first
                    // success after a build error, or when the shape changes.
                    if (_lastPhase != "ChampSelect" || _lastBuildError.Length > 0 || shape != _lastSnapshotShape)
                    {
                        string snapshotMessage =
                            $"ChampSelectPollingService: snapshot published ({data.Allies.Count} allies, {data.Enemies.Count} enemies) " +
                            $"role={snapshot.Role} source={snapshot.RoleSource} confidence={snapshot.RoleConfidence:0.00} " +
                            $"recommendations={snapshot.Recommendations.Count} bans={snapshot.BanRecommendations.Count}.";
                        // Role "UNKNOWN" is the sentinel value the resolver returns when it cannot
                        // place the local player.
                        if (snapshot.Role == "UNKNOWN" || snapshot.Recommendations.Count == 0)
                        {
                            // This is only logged when the result is already abnormal.
                            // It identifies whether Riot supplied positions, our
                            // resolver rejected them, or no champion survived the pool.
                            snapshotMessage +=
                                $" | localCell={data.LocalPlayerCellId?.ToString() ?? "null"}" +
                                $" positions=[{string.Join(",", data.Allies.Select(p => string.IsNullOrEmpty(p.AssignedPosition) ? "-" : p.AssignedPosition))}]" +
                                $" picks=[{string.Join(",", data.Allies.Select(p => EffectiveChampionId(p, data)))}]";
                        }
                        AppLog.Write(snapshotMessage);
                    }

                    // These are updated only after a successful publish. If a build fails, the
                    // signature stays old and the next poll retries the same draft.
                    _lastSnapshotShape = shape;
                    _lastBuildError = "";
                    _lastSignature = signature;
                }
                catch (Exception error) when (error is not OperationCanceledException)
                {
                    // The full exception text is the de-duplication key. An identical failure
                    // repeated across polls logs once, while a different failure logs again.
                    string message = error.ToString();
                    if (message != _lastBuildError)
                    {
                        _lastBuildError = message;
                        AppLog.Write(
                            "ChampSelectPollingService: snapshot build failed: " + message);
                    }
                }

                // Recording the phase after the build is what makes the log condition above see
                // the first build of a draft as "_lastPhase != ChampSelect".
                _lastPhase = phase;
                await Task.Delay(PollInterval, ct);
            }
            catch (LeagueClientException error)
            {
                AppLog.Write("ChampSelectPollingService: League Client connection lost: " + error.Message);
                _client?.Dispose();
                _client = null;
                _lastPhase = null;
                _lastSignature = null;
                _ownedChampionIds = null;
                _masteryPoints = null;
                _masteryInitialized = false;
                _recentForm = null;
                _recentFormInitialized = false;
                _feedbackBias = null;
                _feedbackInitialized = false;
                _favoriteChampionRoles = null;
                _favoritesInitialized = false;
                _patchVersion = "";
                _patchMeta = null;
                _patchMetaRefreshTask = null;
                _patchContextInitialized = false;
                _roleStabilizer.Reset();
                StatusChanged?.Invoke(new RuntimeConnectionStatus(
                    RuntimeConnectionState.Recovering,
                    Strings.T("runtime.connectionLost"),
                    Strings.T("runtime.retryingAutomatically"),
                    CanRetry: true));
                await Task.Delay(ReconnectInterval, ct);
            }
            catch (Exception error) when (error is not OperationCanceledException)
            {
                // One malformed session, localization snapshot or icon URL must
                // not permanently stop future drafts. Dispose the connection so
                // the next iteration performs a clean local-client rediscovery.
                AppLog.Write(
                    $"ChampSelectPollingService: polling recovered from {error.GetType().Name}: {error.Message}");
                // Only the connection is dropped here. Caches and the last phase survive, so a new
                // draft-ended summary can still be logged after recovery.
                _client?.Dispose();
                _client = null;
                StatusChanged?.Invoke(new RuntimeConnectionStatus(
                    RuntimeConnectionState.Recovering,
                    Strings.T("runtime.temporaryError"),
                    Strings.T("runtime.retryingAutomatically"),
                    CanRetry: true));
                await Task.Delay(ReconnectInterval, ct);
            }
        }
    }

    /// <summary>Forces a reconnect — wired to the window's retry button.</summary>
    public void RetryNow()
    {
        // The polling loop drops the client at its next pass (see RunLoopAsync).
        _retryRequested = true;
    }

    private ChampSelectSnapshot BuildSnapshot(ChampSelectData data)
    {
        var gate = new FeatureGate(_license.Snapshot);

        // Each ally cell is paired with its assigned position; the resolver
        // decides the local player's lane from these assignments.
        List<(int CellId, string AssignedPosition)> roleAssignments = data.Allies
            .Select(p => (p.CellId, p.AssignedPosition))
            .ToList();
        // GroupBy on CellId tolerates a repeated cell, keeping the first entry instead of throwing
        // from ToDictionary. Cells with no effective champion are left out.
        Dictionary<int, string> championNamesByCell = data.Allies
            .Select(player => (player.CellId, ChampionId: EffectiveChampionId(player, data)))
            .Where(entry => entry.ChampionId > 0)
            .GroupBy(entry => entry.CellId)
            .ToDictionary(group => group.Key, group =>
                ChampionName(group.First().ChampionId));
        // Stabilization keeps the lane engine on the same committed role until
        // a competing proposal survives the lock window.
        RoleResolution roleDecision = _roleStabilizer.Update(_roleResolver.ResolveChampSelect(
            roleAssignments,
            data.LocalPlayerCellId,
            _roleStabilizer.LastRole,
            championNamesByCell));
        string role = roleDecision.Role;

        // Riot marks already locked actions in the session; include them even
        // if a poll lands between two transient session revisions.
        var bannedIds = new HashSet<int>(data.BannedChampionIds);
        // Enemy champions count both locked picks and pick intent.
        List<int> enemyIds = data.Enemies
            .Select(EffectiveChampionId)
            .Where(id => id > 0)
            .ToList();

        // The recommender expects IDs selected by others, excluding our own
        // pick. Subtracting it here prevents our champion from making our own
        // requested lane appear already taken.
        List<int> alliedIds = data.Allies
            .Where(player => player.CellId != data.LocalPlayerCellId)
            .Select(player => EffectiveChampionId(player, data))
            .Where(id => id > 0)
            .ToList();

        // Champions already taken by either team, excluding the local player's
        // own pick.
        HashSet<int> teamChampions = new(data.Allies
            .Where(player => player.CellId != data.LocalPlayerCellId)
            .Select(player => EffectiveChampionId(player, data))
            .Concat(data.Enemies.Select(EffectiveChampionId))
            .Where(id => id > 0));

        LeagueClient.ChampSelectPlayer? localPlayer = data.Allies
            .FirstOrDefault(player => player.CellId == data.LocalPlayerCellId);
        int currentChampionId = localPlayer is null ? 0 : EffectiveChampionId(localPlayer, data);

        // Keep the UI role and the recommendation pool derived from one value.
        IReadOnlyList<string> activeRolePool = ChampionPools.ByRole.TryGetValue(role, out IReadOnlyList<string>? pool)
            ? pool
            : _profiles.GetAllChampionNames();
        // Patch meta is used only when its patch key equals the client's patch. Stale or missing
        // meta becomes null, so the recommender falls back to the static pools rather than mixing
        // patches.
        PatchMetaSnapshot? patchMeta =
            PatchMetaSnapshot.PatchKey(_patchMeta?.Patch) == _patchVersion
            ? _patchMeta : null;
        // Meta names for the role come first, and Distinct keeps the first occurrence. Names the
        // repository cannot resolve are dropped, so the pool may be empty if neither source has
        // known champions.
        List<string> rolePoolNames = (patchMeta?.ChampionNamesForRole(role) ?? [])
            .Concat(activeRolePool)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .Where(name => _profiles.GetByName(name) is not null)
            .ToList();

        // The enemy player in the resolved role counts as the lane target. It uses the
        // single-argument overload because the local action override applies only to allies.
        bool targetSelected = data.Enemies.Any(player =>
            RoleInference.NormalizeRole(player.AssignedPosition) == role &&
            EffectiveChampionId(player) > 0);

        DraftRuntimeContext context = new(
            alliedIds.Count,
            enemyIds.Count,
            targetSelected,
            data.LocalChampionLocked,
            _ownedChampionIds,
            _masteryPoints,
            _recentForm,
            _feedbackBias,
            _favoriteChampionRoles);
        DraftRecommendationSections sections = DraftRecommendationBuilder.Build(
            new ChampionRecommender(_profiles, rolePoolNames, patchMeta, _patchVersion, context),
            role, alliedIds, enemyIds, bannedIds, teamChampions, _ownedChampionIds,
            generalLimit: 5, ownedLimit: 5, focusedChampionId: currentChampionId);
        List<ChampionProfile> allyProfiles = alliedIds
            .Select(_profiles.GetById)
            .OfType<ChampionProfile>()
            .ToList();
        HashSet<int> activeDraftIds = bannedIds.Concat(teamChampions).ToHashSet();
        IReadOnlyList<BanRecommendation> banRecommendations = new BanRecommender(
                _profiles,
                patchMeta)
            .Recommend(
                role,
                allyProfiles,
                sections.General,
                activeDraftIds,
                3);

        Dictionary<int, string> championIconUrls = sections.General
            .Concat(sections.Owned)
            .Select(value => value.Champion.ChampionId)
            .Concat(banRecommendations.Select(value => value.ChampionId))
            .Append(currentChampionId)
            .Where(id => id > 0)
            .Distinct()
            .ToDictionary(id => id, ChampionIconUrl);

        string? focusedName = sections.Focused?.Champion.Name;

        LeagueClient.ChampSelectPlayer? target = data.Enemies.FirstOrDefault(player =>
            RoleInference.NormalizeRole(player.AssignedPosition) == role &&
            EffectiveChampionId(player) > 0);
        string? targetName = target is null ? null : ChampionName(EffectiveChampionId(target));

        List<string> enemyNames = data.Enemies
            .Select(EffectiveChampionId)
            .Where(id => id > 0)
            .Select(ChampionName)
            .ToList();

        RuneAdvice? runeAdvice = focusedName is not null && gate.Allows(Feature.EnhancedAdvice)
            ? _runeAdvisor.Recommend(focusedName, role, targetName, enemyNames)
            : null;
        RuneGridView? runeGrid = runeAdvice is null
            ? null
            : RuneGridBuilder.Build(runeAdvice.Recommended, _runeIconCatalog);
        SkillRecommendation? skillAdvice = focusedName is not null && gate.Allows(Feature.EnhancedAdvice)
            ? _skillOrderAdvisor.Recommend(focusedName, role, championLevel: 1)
            : null;
        SummonerSpellRecommendation? spellAdvice = focusedName is not null && gate.Allows(Feature.EnhancedAdvice)
            ? _spellAdvisor.Recommend(focusedName, role, targetName)
            : null;
        string primarySpellIcon = spellAdvice is null
            ? ""
            : _spellIconCache.IconUrl(spellAdvice.PrimarySpell);
        string secondarySpellIcon = spellAdvice is null
            ? ""
            : _spellIconCache.IconUrl(spellAdvice.SecondarySpell);
        IEnumerable<string> currentRunes = runeAdvice is null ? [] :
        [
            runeAdvice.Recommended.Keystone,
            runeAdvice.Recommended.PrimaryRunes.Row1,
            runeAdvice.Recommended.PrimaryRunes.Row2,
            runeAdvice.Recommended.PrimaryRunes.Row3,
            runeAdvice.Recommended.SecondaryRunes.FirstRow,
            runeAdvice.Recommended.SecondaryRunes.SecondRow
        ];
        List<RecommendationIssue> qualityIssues = _recommendationAuditor
            .AuditRunes(currentRunes, _runeAdvisor.AvailableRuneNames)
            .ToList();
        qualityIssues.AddRange(DraftDataHealth.Evaluate(
                _patchVersion,
                patchMeta,
                role,
                _profiles.GetAllChampionNames())
            .Select(value => new RecommendationIssue(
                value.Severity,
                value.Code,
                value.Message)));
        // The pregame plan uses every known ally champion, including the local
        // player's provisional pick, so it reacts immediately to a change.
        List<string> pregameAllyNames = data.Allies
            .Select(player => EffectiveChampionId(player, data))
            .Where(id => id > 0)
            .Select(ChampionName)
            .ToList();
        PregamePlan? pregamePlan = focusedName is null ? null : _pregamePlanner.Build(
            focusedName,
            role,
            targetName,
            pregameAllyNames,
            enemyNames,
            roleDecision.Confidence,
            threats: EstimateThreats(enemyIds));
        // Each ally pick carries its local-player flag; an unknown local
        // position falls back to the resolved role.
        List<(string Role, string ChampionName, bool IsLocalPlayer)> allyPicks = data.Allies
            .Select(p => (
                Role: RoleInference.NormalizeRole(p.AssignedPosition) == "UNKNOWN" && p.CellId == data.LocalPlayerCellId ? role : RoleInference.NormalizeRole(p.AssignedPosition),
                ChampionName: ChampionName(EffectiveChampionId(p, data)),
                IsLocalPlayer: p.CellId == data.LocalPlayerCellId))
            .ToList();

        List<(string Role, string ChampionName)> enemyPicks = data.Enemies
            .Select(p => (RoleInference.NormalizeRole(p.AssignedPosition), ChampionName(EffectiveChampionId(p))))
            .ToList();

        return new ChampSelectSnapshot(
            Role: role,
            TimerPhase: data.TimerPhase,
            TimeLeftSeconds: data.TimeLeftMs / 1000.0,
            Allies: allyPicks,
            Enemies: enemyPicks,
            Needs: sections.Needs,
            Recommendations: sections.General,
            OwnedRecommendations: sections.Owned,
            BanRecommendations: banRecommendations,
            Alternatives: gate.Allows(Feature.DecisionEngine)
                ? sections.Alternatives ?? Array.Empty<DraftAlternative>()
                : Array.Empty<DraftAlternative>(),
            WhyNot: gate.Allows(Feature.DecisionEngine)
                ? sections.WhyNot ?? Array.Empty<DraftExclusion>()
                : Array.Empty<DraftExclusion>(),
            OwnershipAvailable: sections.OwnershipAvailable,
            ContextConfidence: sections.ContextConfidence,
            KnownAllies: sections.KnownAllies,
            KnownEnemies: sections.KnownEnemies,
            PatchVersion: sections.PatchVersion,
            MetaSource: sections.MetaSource,
            FocusedRecommendation: sections.Focused,
            FocusedIconUrl: championIconUrls.GetValueOrDefault(
                currentChampionId, ""),
            ChampionIconUrls: championIconUrls,
            FocusedRunes: runeAdvice,
            FocusedRuneGrid: runeGrid,
            FocusedSkills: skillAdvice,
            FocusedSpells: spellAdvice,
            SpellPrimaryIconUrl: primarySpellIcon,
            SpellSecondaryIconUrl: secondarySpellIcon,
            FocusedPlan: pregamePlan,
            RoleConfidence: roleDecision.Confidence,
            RoleSource: roleDecision.Source,
            LocalChampionLocked: data.LocalChampionLocked,
            AuditIssues: qualityIssues);
    }

    private string ChampionName(int championId) =>
        championId > 0
            ? _profiles.GetById(championId)?.Name
              ?? Strings.T("champSelectPolling.championUnknown", championId)
            : Strings.T("champSelectPolling.championNotPicked");

    private string ChampionIconUrl(int championId)
    {
        RiotChampion? champion = _profiles.GetChampionData(championId);
        // Without both a Data Dragon version and an image file name, the icon URL is empty, and
        // the UI gets no icon.
        return champion is not null && champion.DataDragonVersion.Length > 0 && champion.ImageFilename.Length > 0
            ? $"https://ddragon.leagueoflegends.com/cdn/{Uri.EscapeDataString(champion.DataDragonVersion)}/img/champion/{Uri.EscapeDataString(champion.ImageFilename)}"
            : "";
    }

    private ThreatAnalysis? EstimateThreats(IReadOnlyList<int> enemyIds)
    {
        List<ChampionProfile> enemies = enemyIds
            .Select(_profiles.GetById)
            .OfType<ChampionProfile>()
            .ToList();
        // Returns null when none of the enemy ids resolve to a profile, so the planner gets no
        // threat estimate rather than an all-zero one.
        if (enemies.Count == 0)
        {
            return null;
        }

        // Damage shares are fractions of the combined physical and magic total. For example, 12
        // physical and 4 magic give 0.75 and 0.25. Math.Max keeps a total of zero from dividing by
        // zero, leaving both shares at 0. Frontline is averaged and divided by 10, then clamped to
        // 0..1.
        int physical = enemies.Sum(value => value.PhysicalDamage);
        int magic = enemies.Sum(value => value.MagicDamage);
        int total = Math.Max(1, physical + magic);
        double frontline = enemies.Average(value => value.Frontline) / 10.0;
        return new ThreatAnalysis(
            PhysicalShare: physical / (double)total,
            MagicShare: magic / (double)total,
            HealingThreat: 0, CriticalStrikeThreat: 0, AttackSpeedThreat: 0,
            FrontlineThreat: Math.Clamp(frontline, 0, 1),
            BurstThreat: 0, MostDangerousEnemy: "", MostDangerousScore: 0);
    }

    /// <summary>
    /// A locked champion id takes precedence over pick intent. Zero or below in both fields means
    /// nothing is selected, and callers filter on id &gt; 0 for that reason.
    /// </summary>
    private static int EffectiveChampionId(LeagueClient.ChampSelectPlayer player) =>
        player.ChampionId > 0 ? player.ChampionId : player.ChampionPickIntent;

    /// <summary>
    /// For the local player, the champion in the pending action wins over the session's champion
    /// and pick intent. This lets the snapshot follow a hover before it is reflected in the
    /// player's own cell. Other players fall through to the single-argument overload.
    /// </summary>
    private static int EffectiveChampionId(
        LeagueClient.ChampSelectPlayer player,
        LeagueClient.ChampSelectData data) =>
        player.CellId == data.LocalPlayerCellId && data.LocalActionChampionId > 0
            ? data.LocalActionChampionId
            : EffectiveChampionId(player);

    private async Task InitializePatchContextAsync(CancellationToken ct)
    {
        try
        {
            _patchVersion = PatchMetaSnapshot.PatchKey(await _client!.GetClientVersionAsync(ct));
            _patchMeta = await _patchMetaService.LoadAsync(_patchVersion, ct);
            // A background refresh is started only for a known patch key; ConsumePatchRefreshAsync
            // picks up its result later.
            _patchMetaRefreshTask = _patchVersion.Length > 0
                ? _patchMetaService.EnsureFreshAsync(_patchVersion, ct: ct)
                : null;
        }
        catch (LeagueClientException error)
        {
            // The recommender remains usable without either optional metadata
            // source. Keep the snapshot available and stop making doomed calls
            // until the next reconnect.
            _patchVersion = "";
            _patchMeta = null;
            _patchMetaRefreshTask = null;
            AppLog.Write(
                "ChampSelectPollingService: optional patch context unavailable: " + error.Message);
        }
        finally
        {
            // Set in finally so a failed client read is not retried on every poll. It resets only
            // on connection loss.
            _patchContextInitialized = true;
        }
    }

    private async Task ConsumePatchRefreshAsync()
    {
        // The refresh task is only read once it has finished, so this never blocks the poll loop.
        // It is taken and cleared before the await, which means a finished task is consumed
        // exactly once.
        if (_patchMetaRefreshTask is not { IsCompleted: true })
        {
            return;
        }

        Task<PatchMetaSnapshot?> completed = _patchMetaRefreshTask;
        _patchMetaRefreshTask = null;
        try
        {
            // Only a refresh whose patch key still matches the current client patch is adopted; a
            // result for an older patch is dropped. Clearing the signature forces the next
            // champ-select poll to rebuild with the new meta even if the draft itself has not
            // changed.
            PatchMetaSnapshot? refreshed = await completed;
            if (refreshed is not null &&
                PatchMetaSnapshot.PatchKey(refreshed.Patch) == _patchVersion)
            {
                _patchMeta = refreshed;
                _lastSignature = null;
            }
        }
        catch (OperationCanceledException)
        {
        }
    }

    public async ValueTask DisposeAsync()
    {
        // Cancelling first ends the loop's delays and requests, so awaiting the loop returns
        // before the client and token source are disposed.
        _cts.Cancel();
        if (_loopTask is not null)
        {
            try { await _loopTask; } catch (OperationCanceledException) { }
        }
        _client?.Dispose();
        _cts.Dispose();
    }
}
