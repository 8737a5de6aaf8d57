/*
 * Builds and owns the app's background services. On start it opens the local database, refreshes
 * champion data plus optional rune and spell icon catalogs, then wires a pregame feed, a
 * champ-select poller and a live-game poller and re-raises their events as its own, so the UI
 * subscribes only here. Draft events switch the feed on and off, and a match end resets the
 * GameMode shared by both pollers. RetryNow and SetWindowVisible do nothing until StartAsync has
 * created the services; DisposeAsync tears all three down and returns the coordinator to not
 * running.
 */
using GalriVo.App.Diagnostics;
using GalriVo.Core;
using GalriVo.Core.CoachSuite;
using GalriVo.Core.Runes;
using GalriVo.Data;
using GalriVo.Licensing;

namespace GalriVo.App.Services;

/// <summary>
/// On success Champions holds the repository and Error stays empty; on failure Error carries the
/// exception message.
/// </summary>
public sealed record RuntimeInitializationResult(
    bool Success,
    IChampionRepository? Champions = null,
    string Error = "");

public sealed class ApplicationRuntimeCoordinator : IAsyncDisposable
{
    private ChampSelectPollingService? _draft;
    private LiveGamePollingService? _live;
    private PregameFeedService? _feed;
    /// <summary>
    /// Stops a second StartAsync from building another set of services while the first is still
    /// awaiting downloads.
    /// </summary>
    private bool _initializing;

    /// <summary>
    /// _draft is assigned only after all data steps succeed, so a failed start leaves this false
    /// and StartAsync can be called again.
    /// </summary>
    public bool IsRunning => _draft is not null;
    public IChampionRepository? Champions { get; private set; }
    public GameModeState GameMode { get; } = new();
    public LicenseManager License { get; }

    public ApplicationRuntimeCoordinator(LicenseManager? license = null) => License = license ?? new LicenseManager();

    public event Action<string, string, string>? FeedUpdated;
    public event Action<string, string, bool>? Waiting;
    public event Action<RuntimeConnectionStatus>? StatusChanged;
    public event Action<ChampSelectSnapshot>? DraftUpdated;
    public event Action<string, double>? DraftTimerUpdated;
    public event Action<LiveGameOverlayContent>? LiveContentUpdated;
    public event Action? MatchEnded;
    public event Action<PostGameReport>? PostGameReady;

    public async Task<RuntimeInitializationResult> StartAsync(CancellationToken ct = default)
    {
        if (IsRunning)
        {
            // A repeat call after a successful start reuses the existing services instead of
            // creating new ones.
            return new RuntimeInitializationResult(true, Champions);
        }

        if (_initializing)
        {
            return new RuntimeInitializationResult(false, Champions, "Runtime initialization is already in progress.");
        }

        _initializing = true;

        try
        {
            var database = new GalriVoDatabase();
            var downloader = new DataDragonDownloader();
            var updater = new DataEngineUpdater(database, downloader);
            var runeAdvisor = new ModernRuneAdvisor();
            var iconCache = new IconCache();
            var runeIcons = new RuneIconCatalog();
            var spellIcons = new SummonerSpellIconCache(iconCache);

            database.Initialize();

            var champions = new CachedChampionRepository(database);
            // Champions is set before the update runs, so failure results later in this method can
            // still hand back the cached repository.
            Champions = champions;

            try
            {
                // Only the data version is kept; it selects the matching rune data and spell icons
                // below.
                var (version, _, _) = await updater.UpdateChampionsAsync(cancellationToken: ct);
                champions.Refresh();

                // Rune and icon data are optional: a failure here is only logged and startup
                // continues with the refreshed champions.
                try
                {
                    var runeData = await downloader.GetRunesDataAsync(version, ct);
                    runeAdvisor.SyncClientCatalog(runeData);
                    await runeIcons.SyncAsync(runeData, iconCache, ct);
                    await spellIcons.SyncAsync(version, ct);
                }
                catch (DataUpdateException ex)
                {
                    AppLog.Write("Runtime: optional rune catalog update failed: " + ex.Message);
                }
            }
            catch (DataUpdateException ex)
            {
                // An update failure is tolerated only when champions are already stored locally;
                // with an empty database there is nothing to run on.
                if (database.CountChampions() == 0)
                {
                    return new RuntimeInitializationResult(false, database, ex.Message);
                }

                AppLog.Write("Runtime: using cached champion database after update failure: " + ex.Message);
            }

            // Every handler is attached before any Start call, so no early event is lost.
            _feed = new PregameFeedService(champions, iconCache);
            _feed.FeedUpdated += ForwardFeed;

            _draft = new ChampSelectPollingService(
                new ChampionProfileRepository(champions), runeAdvisor: runeAdvisor,
                runeIconCatalog: runeIcons, spellIconCache: spellIcons, license: License, gameMode: GameMode);
            _draft.Waiting += ForwardWaiting;
            _draft.StatusChanged += ForwardStatus;
            _draft.ChampSelectUpdated += ForwardDraft;
            _draft.TimerUpdated += ForwardDraftTimer;

            _live = new LiveGamePollingService(champions, downloader, license: License, gameMode: GameMode);
            _live.ContentUpdated += ForwardLive;
            _live.MatchEnded += ForwardMatchEnded;
            _live.PostGameReady += ForwardPostGame;

            _feed.Start();
            _draft.Start();
            _live.Start();

            return new RuntimeInitializationResult(true, champions);
        }
        catch (Exception ex) when (ex is DatabaseException or IOException or UnauthorizedAccessException)
        {
            AppLog.Write($"Runtime initialization failed: {ex}");
            return new RuntimeInitializationResult(false, Champions, ex.Message);
        }
        finally
        {
            _initializing = false;
        }
    }

    public void RetryNow() => _draft?.RetryNow();

    public void SetWindowVisible(bool visible) => _feed?.SetWindowVisible(visible);

    private void ForwardFeed(string url, string name, string title) => FeedUpdated?.Invoke(url, name, title);

    /// <summary>
    /// Waiting before the draft keeps the feed running; any other waiting state stops it, then the
    /// event is passed on unchanged.
    /// </summary>
    private void ForwardWaiting(string headline, string detail, bool preDraft)
    {
        if (preDraft)
        {
            _feed?.Start();
        }
        else
        {
            _feed?.Stop();
        }

        Waiting?.Invoke(headline, detail, preDraft);
    }

    private void ForwardStatus(RuntimeConnectionStatus status) => StatusChanged?.Invoke(status);

    /// <summary>
    /// Once a draft snapshot arrives the feed stops for the rest of champ select.
    /// </summary>
    private void ForwardDraft(ChampSelectSnapshot snapshot)
    {
        _feed?.Stop();
        DraftUpdated?.Invoke(snapshot);
    }

    private void ForwardDraftTimer(string phase, double secondsLeft) =>
        DraftTimerUpdated?.Invoke(phase, secondsLeft);

    private void ForwardLive(LiveGameOverlayContent content) => LiveContentUpdated?.Invoke(content);

    private void ForwardMatchEnded()
    {
        // GameMode is reset before subscribers hear of the match end, so they see the cleared
        // state.
        GameMode.Reset();
        MatchEnded?.Invoke();
    }

    private void ForwardPostGame(PostGameReport report) => PostGameReady?.Invoke(report);

    public async ValueTask DisposeAsync()
    {
        _feed?.Dispose();

        if (_draft is not null)
        {
            await _draft.DisposeAsync();
        }

        if (_live is not null)
        {
            await _live.DisposeAsync();
        }

        // Clearing the fields makes IsRunning false again, so a later StartAsync builds a fresh
        // set of services.
        _feed = null;
        _draft = null;
        _live = null;
    }
}
