/*
 * Runs a background loop that polls the live game client and turns each successful poll into at
 * most one overlay content record, raised only when it differs from the last one sent. Each tick
 * finds the local player, settles a role by voting over recent observations, detects the game mode
 * and then routes to the classic recommender, an unsupported-mode message, a trial-ended message
 * or the modern item engine. An unreachable API while a match was running ends the match: a
 * post-game report is built from the last stored summary and a sparse snapshot timeline,
 * optionally enriched from the local League client, compared with stored history, appended and
 * published. Start begins polling, and DisposeAsync cancels the loop and waits for it before
 * releasing the client.
 */
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using GalriVo.Core;
using GalriVo.Core.Coaching;
using GalriVo.Core.ClassicItems;
using GalriVo.Core.CoachSuite;
using GalriVo.Core.ItemEngine;
using GalriVo.Core.LiveGame;
using GalriVo.Core.Localization;
using GalriVo.Core.ModeEngine;
using GalriVo.Data;
using GalriVo.LeagueClient;
using GalriVo.Licensing;
using System.Text.Json;

namespace GalriVo.App.Services;

/// <summary>
/// Polls the Live Client Data API every ~2.5s while a match is running, and raises
/// <see cref="ContentUpdated"/> with fresh coaching strings each tick.
/// </summary>
public sealed class LiveGamePollingService : IAsyncDisposable
{
    /// <summary>
    /// Delay after a tick that reached the API, whether or not processing that data succeeded.
    /// </summary>
    private static readonly TimeSpan PollInterval = TimeSpan.FromSeconds(2.5);
    /// <summary>
    /// Delay after any client failure, both the unreachable case and other API errors.
    /// </summary>
    private static readonly TimeSpan RetryInterval = TimeSpan.FromSeconds(3);

    private readonly LiveClient _liveClient = new();
    private readonly GameModeDetector _modeDetector = new();
    private readonly LiveMacroCoach _macroCoach = new();
    /// <summary>
    /// Its token drives the loop started by Start; DisposeAsync cancels it, waits for the loop and
    /// only then disposes it.
    /// </summary>
    private readonly CancellationTokenSource _cts = new();
    private readonly IChampionRepository _champions;
    private readonly DataDragonDownloader _downloader;
    private readonly GameModeState _gameMode;
    private readonly MatchupCoach _matchupCoach;
    private readonly ClassicItemRecommender _classicItemRecommender;
    private readonly RoleResolver _roleResolver = new();
    /// <summary>
    /// Votes over the last 5 resolved roles; reset when a match ends so a new match starts with no
    /// history.
    /// </summary>
    private readonly RoleStabilizer _roleStabilizer = new(windowSize: 5);

    private readonly PostGameHistoryStore _postGameHistory;
    private readonly RecommendationAuditor _recommendationAuditor = new();
    private readonly PostGameAnalyzer _postGameAnalyzer = new();
    private readonly PostGameHistoryAnalyzer _postGameHistoryAnalyzer = new();
    private readonly PostGameEnricher _postGameEnricher = new();
    private readonly LicenseManager _license;

    /// <summary>
    /// Built lazily on the first modern-mode tick that passes the license gate, then kept for the
    /// service's lifetime, across matches.
    /// </summary>
    private RecommendationEngine? _itemEngine;
    private ItemCatalog? _itemCatalog;
    /// <summary>
    /// Stays empty until the item engine is built, and while empty ItemIconUrl returns no icon.
    /// </summary>
    private string _itemDataDragonVersion = "";
    /// <summary>
    /// Both sync fields are reset when a match ends, so each match attempts its own catalog sync.
    /// </summary>
    private bool _classicCatalogSynced;
    private DateTimeOffset _nextClassicCatalogSync = DateTimeOffset.MinValue;

    /// <summary>
    /// Both last-seen values are stored on every tick with a local player and are required by
    /// FinishMatchAsync; without them no report is produced.
    /// </summary>
    private LiveGameSummary? _lastGameSummary;
    private LivePlayerSummary? _lastLocalPlayer;
    private readonly List<PostGameTimelineSnapshot> _postGameTimeline = [];
    private Task? _loopTask;
    /// <summary>
    /// Set on the first tick that reaches the API and cleared only when the API becomes
    /// unreachable, so a match ends once.
    /// </summary>
    private bool _wasInGame;
    /// <summary>
    /// Cached per match so detection runs once, except while the cached result is a fallback.
    /// </summary>
    private GameModeDetection? _modeDetection;
    /// <summary>
    /// Cleared at match end so the first content of the next match is always raised, even if
    /// identical.
    /// </summary>
    private LiveGameOverlayContent? _lastContent;
    /// <summary>
    /// A sentinel far below any game time, so the first tick is always sampled: at GameTime 0 the
    /// gap is 10000, which is at least 30.
    /// </summary>
    private double _lastPostGameSampleTime = -10000;

    /// <summary>
    /// True when <see cref="ProcessGameDataAsync"/> couldn't match an <c>allPlayers</c> entry
    /// to the current user — logged once per missing stretch, never spammed per tick.
    /// </summary>
    private bool _localPlayerMissing;

    public event Action? MatchEnded;
    public event Action<PostGameReport>? PostGameReady;
    public event Action<LiveGameOverlayContent>? ContentUpdated;

    /// <summary>
    /// Optional dependencies default to fresh instances; the matchup coach and classic recommender
    /// share the given champion repository.
    /// </summary>
    public LiveGamePollingService(
        IChampionRepository champions,
        DataDragonDownloader downloader,
        PostGameHistoryStore? postGameHistory = null,
        LicenseManager? license = null,
        GameModeState? gameMode = null)
    {
        _gameMode = gameMode ?? new GameModeState();
        _champions = champions;
        _downloader = downloader;
        _matchupCoach = new MatchupCoach(new ChampionProfileRepository(champions));
        _classicItemRecommender = new ClassicItemRecommender(champions);
        _postGameHistory = postGameHistory ?? new PostGameHistoryStore();
        _license = license ?? new LicenseManager();
    }

    public void Start()
    {
        // The loop task is kept so DisposeAsync can await its completion.
        _loopTask = RunLoopAsync(_cts.Token);
    }

    private static string FormatTrialWait(TimeSpan span)
    {
        // Rounds up to whole hours: 90 minutes gives 1.5, ceiling 2, so "2h"; even 12 minutes
        // gives "1h". Only a zero or negative span yields "<1h".
        int hours = (int)Math.Ceiling(span.TotalHours);
        return hours > 0 ? $"{hours}h" : "<1h";
    }

    private async Task RunLoopAsync(CancellationToken ct)
    {
        while (!ct.IsCancellationRequested)
        {
            // The fetch outcome is split into data or a failure so the switch below handles the
            // three cases; cancellation is not caught here and ends the loop.
            LiveGameData? gameData = null;
            LiveClientException? failure = null;
            try
            {
                gameData = await _liveClient.GetAllGameDataAsync(ct);
            }
            catch (LiveClientUnavailableException e)
            {
                failure = e;
            }
            catch (LiveClientException e)
            {
                failure = e;
            }

            switch (failure)
            {
                // The unavailable case is matched before the general one, so it takes precedence
                // for that exception type.
                case LiveClientUnavailableException u:
                    if (_wasInGame)
                    {
                        // The report is built before the per-match fields are cleared, because it
                        // reads the last summary; PostGameReady therefore fires before MatchEnded.
                        await FinishMatchAsync(ct);
                        _wasInGame = false;
                        _modeDetection = null;
                        _lastContent = null;
                        _roleStabilizer.Reset();
                        _classicCatalogSynced = false;
                        _nextClassicCatalogSync = DateTimeOffset.MinValue;
                        Diagnostics.AppLog.Write("LiveGamePollingService: Live Client Data API no longer reachable (match ended or not started).");
                        MatchEnded?.Invoke();
                    }
                    // When no match was running, an unreachable API just waits and polls again,
                    // which is the normal idle state between matches.
                    await Task.Delay(RetryInterval, ct);
                    break;
                case LiveClientException e:
                    Diagnostics.AppLog.Write($"LiveGamePollingService: Live Client Data API error: {e.Message}");
                    await Task.Delay(RetryInterval, ct);
                    break;
                default:
                    if (!_wasInGame)
                    {
                        Diagnostics.AppLog.Write("LiveGamePollingService: Live Client Data API reachable — match detected.");
                    }
                    // Any exception in a tick, except cancellation, is logged and the loop
                    // continues with the normal poll delay.
                    _wasInGame = true;
                    try
                    {
                        await ProcessGameDataAsync(gameData!, ct);
                    }
                    catch (Exception ex) when (ex is not OperationCanceledException)
                    {
                        // One tick failed (e.g. a transient Data Dragon download error during
                        // an item-pool lookup) — skip it and keep polling instead of letting
                        // the whole loop die on an unhandled exception.
                        Diagnostics.AppLog.Write($"LiveGamePollingService: tick failed ({ex.GetType().Name}): {ex.Message}");
                    }
                    await Task.Delay(PollInterval, ct);
                    break;
            }
        }
    }

    private async Task ProcessGameDataAsync(LiveGameData gameData, CancellationToken ct)
    {
        // The gate and limit message are rebuilt from the license snapshot each tick, so license
        // changes take effect on the next poll.
        var featureGate = new FeatureGate(_license.Snapshot);
        string limitMessage = Strings.T(
            "overlay.trialEnded",
            _license.Snapshot.TrialGamesLimit,
            FormatTrialWait(_license.Snapshot.TrialTimeUntilReset));

        // Without a local player the method returns before any snapshot or content, so the overlay
        // keeps whatever it last showed.
        var localGamePlayer = gameData.LocalPlayer();
        if (localGamePlayer is null)
        {
            // Logged once per missing stretch, never spammed per tick.
            if (!_localPlayerMissing)
            {
                _localPlayerMissing = true;
                Diagnostics.AppLog.Write($"LiveGamePollingService: couldn't match local player (activePlayer='{gameData.LocalSummonerName}', {gameData.Players.Count} allPlayers entries) — no overlay content until this resolves.");
            }
            return;
        }
        // Cleared on every successful match so a later missing stretch is logged again.
        _localPlayerMissing = false;
        var summary = LiveGameAdapter.ToSummary(gameData);
        var ownedItems = localGamePlayer.Items.Select(LiveGameAdapter.ToOwnedItem).ToList();
        // The stabilizer votes over the last 5 observations, and its last role is fed back to the
        // resolver so the role doesn't flip from tick to tick.
        RoleResolution roleResolution = _roleStabilizer.Update(
            _roleResolver.ResolveLive(localGamePlayer.Position, ownedItems.Select(item => item.Name), _roleStabilizer.LastRole));
        // The stabilized role replaces the raw position, so snapshots, coaches and the stored
        // post-game player all see the same settled role.
        LivePlayerSummary localPlayer = LiveGameAdapter.ToPlayerSummary(localGamePlayer) with
        {
            Position = roleResolution.Role
        };
        // Captured before the last summary is overwritten; the timeline logic compares against its
        // own last sample, not that field.
        CapturePostGameSnapshot(summary, localPlayer);
        _lastGameSummary = summary;
        _lastLocalPlayer = localPlayer;

        // FallbackUsed means the earlier detection could not classify the queue — re-derive
        // once game data is live.
        bool modeCachePreset = _modeDetection is not null;
        if (_modeDetection is null || _modeDetection.FallbackUsed)
        {
            _modeDetection = _modeDetector.DetectLiveGame(summary);
        }
        GameModeDetection modeDetection = _modeDetection;
        _gameMode.Apply(modeDetection);
        if (!modeCachePreset)
        {
            Diagnostics.AppLog.Write($"LiveGamePollingService: game mode detected as {modeDetection.Variant} ({modeDetection.DisplayName}), fallback={modeDetection.FallbackUsed}.");
        }

        string coachText = BuildCoachText(summary, localPlayer, featureGate);
        // Without the macro feature the limit message is appended, with empty parts dropped: an
        // empty coach text leaves just the limit message.
        string universalCoachText = featureGate.Allows(Feature.LiveMacro)
            ? coachText
            : string.Join(" · ", new[] { coachText, limitMessage }.Where(value => value.Length > 0));

        // League Classic is routed through its own item recommender, never through the modern
        // item coaching.
        if (modeDetection.Variant == GameVariant.LeagueClassic)
        {
            // The classic product is gated by its own feature flag, independent of ItemsOverlay.
            if (!featureGate.Allows(Feature.AramProduct))
            {
                // The trial-ended content carries no coach text at all, unlike the
                // unsupported-mode case below.
                RaiseContentUpdated(new LiveGameOverlayContent(Strings.T("licenseManager.trialEndedHeadline"), "", limitMessage, modeDetection.CompactLabel, "", "", ""));
                return;
            }

            // Throttled inside; recommendations are computed from whatever catalog data is already
            // in memory either way.
            await TrySyncClassicCatalogAsync(ct);
            var (aramThreats, aramRecommendations) = _classicItemRecommender.Recommend(localPlayer, summary.Players, 3);
            if (aramRecommendations.Count == 0)
            {
                RaiseContentUpdated(new LiveGameOverlayContent(Strings.T("overlay.classicRecommendationHeading"), "", Strings.T("overlay.noItemRecommendedNow"), modeDetection.CompactLabel, "", coachText, ""));
                return;
            }
            var aramTop = aramRecommendations[0];
            // Warnings follow reasons in the body, and a note is added when the top pick was not
            // confirmed against the client catalog.
            var aramReasons = aramTop.Reasons.Concat(aramTop.Warnings).ToList();
            if (!aramTop.CatalogConfirmed)
            {
                aramReasons.Add(Strings.T("overlay.classicCuratedFallback"));
            }
            RaiseContentUpdated(new LiveGameOverlayContent(
                PrimaryHeading: Strings.T("overlay.classicRecommendationHeading"),
                Primary: aramTop.Name,
                PrimaryBody: string.Join(" · ", aramReasons),
                PrimaryBadge: $"{aramTop.Score:0}",
                PrimaryIconUrl: "",
                CoachBody: coachText,
                AlternativesBody: string.Join(" · ", aramRecommendations.Skip(1).Select(value => $"{value.Name} ({value.Score:0})"))));
            return;
        }

        if (modeDetection.Variant != GameVariant.Modern)
        {
            string unsupported = Strings.T("overlay.modeHasNoItemCoachYet", modeDetection.DisplayName);
            // Unsupported modes get no badge and show the coach text that includes the limit
            // message when macro is gated.
            RaiseContentUpdated(new LiveGameOverlayContent(Strings.T("overlay.recommendationHeading"), "", unsupported, "", "", universalCoachText, ""));
            return;
        }

        if (!featureGate.Allows(Feature.ItemsOverlay))
        {
            RaiseContentUpdated(new LiveGameOverlayContent(Strings.T("licenseManager.trialEndedHeadline"), "", limitMessage, modeDetection.CompactLabel, "", "", ""));
            return;
        }

        // A download failure while building throws out of this tick; nothing is cached, so the
        // next tick retries.
        RecommendationEngine? engine = await GetOrBuildItemEngineAsync(ct);
        if (engine is null)
        {
            return;
        }

        // Enemies are every player whose team differs from the local player's team.
        var enemies = gameData.Players
            .Where(p => p.Team != localGamePlayer.Team)
            .Select(LiveGameAdapter.ToEnemyContext)
            .ToList();

        var (_, recommendations) = engine.Recommend(
            localPlayer.ChampionName,
            roleResolution.Role,
            ownedItems,
            enemies,
            gameData.GameTime,
            gameData.LocalGold);

        IReadOnlyList<RecommendationIssue> recommendationAudit = _recommendationAuditor.AuditItems(
            roleResolution.Role,
            recommendations.Select(value => value.Name),
            _itemCatalog?.Records.Select(value => value.Name),
            ownedItems.Select(value => value.Name));
        // Only error-severity issues that name a subject block items, matched by name ignoring
        // case.
        var blockedSubjects = recommendationAudit
            .Where(value => value.Severity == "error" && value.Subject is not null)
            .Select(value => value.Subject!)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
        // Blocked items are removed and duplicate names collapse to their first occurrence,
        // keeping the engine's order so the best pick stays first.
        recommendations = recommendations
            .Where(value => !blockedSubjects.Contains(value.Name))
            .DistinctBy(value => value.Name, StringComparer.OrdinalIgnoreCase)
            .ToList();
        // Every audit message, whatever its severity, is shown once, appended to the coach text.
        string recommendationWarning = string.Join(
            " · ",
            recommendationAudit.Select(value => value.Message).Distinct());
        if (recommendationWarning.Length > 0)
        {
            coachText = string.Join(" · ", new[] { coachText, recommendationWarning }.Where(value => value.Length > 0));
        }

        if (recommendations.Count == 0)
        {
            RaiseContentUpdated(new LiveGameOverlayContent(Strings.T("overlay.recommendationHeading"), "", Strings.T("overlay.noItemRecommendedNow"), "", "", coachText, ""));
            return;
        }

        var top = recommendations[0];
        RaiseContentUpdated(new LiveGameOverlayContent(
            PrimaryHeading: Strings.T("overlay.recommendationHeading"),
            Primary: top.Name,
            PrimaryBody: string.Join(" · ", top.Reasons),
            PrimaryBadge: $"{top.Score:0}",
            PrimaryIconUrl: ItemIconUrl(top.ItemId),
            CoachBody: coachText,
            AlternativesBody: string.Join(" · ", recommendations.Skip(1).Select(r => $"{r.Name} ({r.Score:0})"))));
    }

    private void RaiseContentUpdated(LiveGameOverlayContent content)
    {
        // Compared with the last raised content using the type's == operator; an equal record
        // raises nothing.
        if (content == _lastContent)
        {
            return;
        }
        _lastContent = content;
        ContentUpdated?.Invoke(content);
    }

    private string BuildCoachText(LiveGameSummary summary, LivePlayerSummary localPlayer, FeatureGate featureGate)
    {
        // Macro and matchup advice are gated separately; with only a macro message "Push mid" the
        // result is just "Push mid", and with neither it is empty.
        var parts = new List<string>();
        if (featureGate.Allows(Feature.LiveMacro))
        {
            MacroAdvice? macro = _macroCoach.Recommend(summary, localPlayer);
            if (macro is not null) parts.Add(macro.CompactMessage);
        }
        if (featureGate.Allows(Feature.MatchupData))
        {
            MatchupAdvice? matchup = _matchupCoach.Analyze(summary, localPlayer);
            if (matchup is not null) parts.Add(matchup.CompactMessage);
        }
        return string.Join(" · ", parts);
    }

    private async Task<RecommendationEngine?> GetOrBuildItemEngineAsync(CancellationToken ct)
    {
        // Fetches the latest Data Dragon version, downloads its item data, and builds the catalog
        // and engine; catalog, version and engine are stored together.
        if (_itemEngine is not null) return _itemEngine;

        var version = await _downloader.GetLatestVersionAsync(ct);
        JsonElement itemData = await _downloader.GetItemDataAsync(version, ct);
        var catalog = ItemCatalog.FromDataDragon(itemData);
        _itemCatalog = catalog;
        _itemDataDragonVersion = version;
        _itemEngine = new RecommendationEngine(_champions, catalog);
        return _itemEngine;
    }

    private string ItemIconUrl(int itemId)
    {
        // No URL is built until a version is known or for a non-positive item id; the version is
        // escaped as a path segment.
        if (_itemDataDragonVersion.Length == 0 || itemId <= 0) return "";
        return $"https://ddragon.leagueoflegends.com/cdn/{Uri.EscapeDataString(_itemDataDragonVersion)}/img/item/{itemId}.png";
    }

    /// <summary>
    /// Best-effort sync of the curated classic items against the League client's item catalog.
    /// Tried at most once a minute until at least one curated item is matched; silently keeps
    /// the in-memory data when the client isn't reachable.
    /// </summary>
    private async Task TrySyncClassicCatalogAsync(CancellationToken ct)
    {
        // Returns at once after a successful sync or within a minute of the last attempt.
        if (_classicCatalogSynced || DateTimeOffset.UtcNow < _nextClassicCatalogSync)
        {
            return;
        }
        // The next attempt time is set before connecting, so a missing client or failed request
        // also waits a minute.
        _nextClassicCatalogSync = DateTimeOffset.UtcNow.AddMinutes(1);

        LeagueClientConnection? connection = LeagueClientDiscovery.Find();
        if (connection is null)
        {
            return;
        }

        try
        {
            using var client = new LeagueClient.LeagueClient(connection);
            JsonElement? itemsJson = await client.GetJsonAsync("/lol-game-data/assets/v1/items.json", ct);
            if (itemsJson is not null)
            {
                int matched = _classicItemRecommender.SyncClientCatalog(itemsJson.Value);
                // A sync that matches nothing counts as not synced and is retried after the
                // one-minute wait.
                _classicCatalogSynced = matched > 0;
                Diagnostics.AppLog.Write($"LiveGamePollingService: Classic catalog matched {matched} curated items ({_classicItemRecommender.Repository.CatalogMode}).");
            }
        }
        catch (LeagueClientException e)
        {
            Diagnostics.AppLog.Write($"LiveGamePollingService: Classic catalog sync unavailable: {e.Message}");
        }
    }

    private async Task FinishMatchAsync(CancellationToken ct)
    {
        // Without a stored summary and local player nothing is recorded and PostGameReady is not
        // raised.
        if (_lastGameSummary is not null && _lastLocalPlayer is not null)
        {
            // The game is recorded as played before the post-game report is built.
            await _license.RecordGamePlayedAsync(ct);
            var offlineReport = _postGameAnalyzer.Analyze(
                _lastGameSummary,
                _lastLocalPlayer,
                _postGameTimeline);
            var enrichedReport = await EnrichPostGameReportAsync(offlineReport, ct);
            // History is loaded before the new report is appended, so the comparison does not
            // include the report itself.
            PostGameReport report = _postGameHistoryAnalyzer.AddComparison(
                enrichedReport,
                await _postGameHistory.LoadAsync(ct));
            try
            {
                await _postGameHistory.AppendAsync(report, ct);
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                Diagnostics.AppLog.Write($"LiveGamePollingService: post-game history save failed: {ex.Message}");
            }
            // Per-match report state is cleared before publishing so the next match starts an
            // empty timeline.
            _lastGameSummary = null;
            _lastLocalPlayer = null;
            _postGameTimeline.Clear();
            _lastPostGameSampleTime = -10000;
            PostGameReady?.Invoke(report);
        }
    }

    private void CapturePostGameSnapshot(LiveGameSummary summary, LivePlayerSummary localPlayer)
    {
        // A game time more than 30 seconds earlier than the last sample marks the timeline as
        // stale: last 600, now 500 is below 570, so it is cleared and 500 is sampled fresh.
        if (_postGameTimeline.Count > 0 && summary.GameTime < _postGameTimeline[^1].GameTime - 30)
        {
            _postGameTimeline.Clear();
            _lastPostGameSampleTime = -10000;
        }

        // At most one sample per 30 seconds of game time: after a sample at 60, a tick at 85 is
        // skipped and one at 92 is kept.
        if (summary.GameTime - _lastPostGameSampleTime < 30)
        {
            return;
        }

        // Kills are totalled per side relative to the local player's team.
        int allyKills = summary.Players.Where(value => value.Team == localPlayer.Team).Sum(value => value.Score.Kills);
        int enemyKills = summary.Players.Where(value => value.Team != localPlayer.Team).Sum(value => value.Score.Kills);
        _postGameTimeline.Add(new(
            summary.GameTime,
            localPlayer.Score.CreepScore,
            localPlayer.Score.Deaths,
            allyKills,
            enemyKills));
        _lastPostGameSampleTime = summary.GameTime;
    }

    private async Task<PostGameReport> EnrichPostGameReportAsync(PostGameReport report, CancellationToken ct)
    {
        // Without a running League client the offline report is returned unchanged.
        LeagueClientConnection? connection = LeagueClientDiscovery.Find();
        if (connection is null)
        {
            return report;
        }

        try
        {
            using var client = new LeagueClient.LeagueClient(connection);
            var accountTask = client.GetCurrentSummonerAsync(ct);
            var rankedTask = client.GetCurrentRankedStatsAsync(ct);
            var versionTask = client.GetClientVersionAsync(ct);
            // The three lookups run concurrently; after WhenAll each await just yields its
            // completed result.
            await Task.WhenAll(accountTask, rankedTask, versionTask);
            var account = await accountTask;
            var ranked = await rankedTask;
            var version = await versionTask;
            PostGameReport enriched = _postGameEnricher.Enrich(report, account, ranked, null, version);
            // Match history can lag behind the finished game, so it is fetched up to 3 times with
            // 2 seconds between tries and none after the last, at most 4 seconds of waiting.
            for (int attempt = 0; attempt < 3; attempt++)
            {
                var history = await client.GetRecentMatchHistoryAsync(20, ct);
                enriched = _postGameEnricher.Enrich(report, account, ranked, history, version);
                if (enriched.OfficialData)
                {
                    break;
                }
                if (attempt < 2)
                {
                    await Task.Delay(TimeSpan.FromSeconds(2), ct);
                }
            }
            // If no attempt gives official data, the last enrichment, with history but not
            // official, is returned.
            return enriched;
        }
        catch (LeagueClientException ex)
        {
            Diagnostics.AppLog.Write($"LiveGamePollingService: official post-game enrichment unavailable: {ex.Message}");
            // Any League client failure discards all enrichment, including account and rank, and
            // returns the offline report.
            return report;
        }
    }

    public async ValueTask DisposeAsync()
    {
        // Cancelling ends the loop through the cancelled delay or fetch; only cancellation is
        // swallowed, so any other loop failure surfaces here.
        _cts.Cancel();
        if (_loopTask is not null)
        {
            try { await _loopTask; }
            catch (OperationCanceledException) { }
        }
        // Disposed only after the loop has finished, so no fetch in flight uses a disposed client.
        _liveClient.Dispose();
        _cts.Dispose();
    }
}
