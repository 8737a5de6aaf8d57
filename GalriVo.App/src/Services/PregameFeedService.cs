using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GalriVo.Core;

namespace GalriVo.App.Services;

/// <summary>
/// Rotates a random champion's default splash art as a background feed while
/// the pregame screen is up. Every tick picks a champion from the roster,
/// resolves the splash to a cached local file when one exists (the raw URL
/// otherwise) and raises <see cref="FeedUpdated"/> with the art, name and title.
/// </summary>
public sealed class PregameFeedService : IDisposable
{
    private static readonly TimeSpan RotateInterval = TimeSpan.FromSeconds(12);

    private readonly IChampionRepository _champions;
    private readonly IconCache _icons;
    private readonly Timer _timer;
    private readonly Random _random = new();
    private readonly object _gate = new();

    private bool _wanted;
    private bool _running;
    private int _tickVersion;
    private bool _windowVisible = true;
    private IReadOnlyList<GalriVo.Core.Models.RiotChampion> _roster =
        Array.Empty<GalriVo.Core.Models.RiotChampion>();

    public event Action<string, string, string>? FeedUpdated;

    public PregameFeedService(IChampionRepository champions, IconCache icons)
    {
        _champions = champions;
        _icons = icons;
        // Created disarmed; Reconcile arms and disarms it. The returned task is discarded, so
        // ticks can overlap if a fetch outlasts the interval.
        _timer = new Timer(_ => _ = TickAsync(), null, Timeout.Infinite, Timeout.Infinite);
    }

    public void Start()
    {
        lock (_gate)
        {
            _wanted = true;
            Reconcile();
        }
    }

    public void Stop()
    {
        lock (_gate)
        {
            _wanted = false;
            Reconcile();
        }
    }

    /// <summary>
    /// Pauses the rotation while the window is not visible; a later restore
    /// resumes it if the feed is still wanted.
    /// </summary>
    public void SetWindowVisible(bool visible)
    {
        lock (_gate)
        {
            _windowVisible = visible;
            Reconcile();
        }
    }

    private void Reconcile()
    {
        var shouldRun = _wanted && _windowVisible;
        // Runs only while the feed is wanted and the window is visible; a no-op when the state
        // already matches, so repeated Start or visibility calls never restart the timer.
        if (shouldRun == _running) return;

        if (shouldRun)
        {
            // Loaded once: every champion with an internal name and a
            // data-dragon version, since both are needed for the splash URL.
            if (_roster.Count == 0)
                _roster = _champions.GetAllChampions()
                    .Where(c => c.InternalName.Length > 0 && c.DataDragonVersion.Length > 0)
                    .ToList();
            // With no usable champions the feed stays stopped and the roster is retried on the
            // next Start or restore.
            if (_roster.Count == 0) return;
            _running = true;
            // Zero due time fires the first tick immediately, then every 12 seconds.
            _timer.Change(TimeSpan.Zero, RotateInterval);
        }
        else
        {
            _running = false;
            // Bumping the version invalidates any tick whose fetch is still in flight, so no art
            // is raised after a pause or Stop.
            _tickVersion++;
            _timer.Change(Timeout.Infinite, Timeout.Infinite);
        }
    }

    private async Task TickAsync()
    {
        GalriVo.Core.Models.RiotChampion champion;
        int version;
        lock (_gate)
        {
            if (!_running || _roster.Count == 0) return;
            champion = _roster[_random.Next(_roster.Count)];
            version = _tickVersion; // a Stop racing this fetch wins: the result is dropped below
        }

        // Skin 0 is the default splash.
        const int skin = 0;
        var url = $"https://ddragon.leagueoflegends.com/cdn/img/champion/splash/" +
                  $"{Uri.EscapeDataString(champion.InternalName)}_{skin}.jpg";
        var local = await _icons.GetLocalPathAsync(url);
        // Local file when the art is cached; the raw URL otherwise.
        var art = local.Length > 0 ? local : url;
        // Rechecked after the await because Stop or a hide may have run while the fetch was
        // pending.
        lock (_gate)
        {
            if (!_running || version != _tickVersion) return;
        }

        // Raised on a timer thread outside the lock; handlers must marshal to the UI themselves.
        FeedUpdated?.Invoke(art, champion.Name, champion.Title);
    }

    public void Dispose() => _timer.Dispose();
}
