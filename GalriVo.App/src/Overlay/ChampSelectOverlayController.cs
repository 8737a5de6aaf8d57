/*
 * Shows two overlay cards beside the League Client window during champ select, driven by a
 * DispatcherTimer that polls every 400 ms while the client window is found and every 1.5 s
 * otherwise. Each Tick runs checks in order: classic game mode, the ChampSelectOverlay license
 * feature, whether the client window is found, champ-select state and foreground. A failing check
 * hides both cards and ends the tick. When all pass, ApplyLayout computes one shared top, and
 * PlaceCard puts each card in the gutter beside the client or clamps it onto the monitor.
 * PlaceCard also records a per-card overlap flag that the hover handlers read to choose the
 * resting opacity.
 */
using System.Windows;
using System.Windows.Threading;
using GalriVo.App.Diagnostics;
using GalriVo.App.Services;
using GalriVo.App.ViewModels;
using GalriVo.Licensing;

namespace GalriVo.App.Overlay;

/// <summary>
/// Drives ChampSelect's two floating cards beside the League Client window.
/// The cards show only while champ select is active and the client is in the foreground.
/// </summary>
public sealed class ChampSelectOverlayController
{
    // Active polling at 400 ms tracks drag/resize of the League Client window.
    // Idle polling (no client window found) falls back to 1.5 s.
    private static readonly TimeSpan ActiveInterval = TimeSpan.FromMilliseconds(400);
    private static readonly TimeSpan IdleInterval = TimeSpan.FromMilliseconds(1500);
    /// <summary>
    /// Gap in pixels kept between a card and the client or monitor edges; PlaceCard counts it twice
    /// when testing gutter width.
    /// </summary>
    private const int Margin = 34;
    private const double OverlappingOpacity = 0.92;
    private const double MinCardHeight = 240;

    private readonly DispatcherTimer _timer;
    private readonly PicksOverlayWindow _picks;
    private readonly RecommendationsOverlayWindow _recommendations;
    private readonly ChampSelectViewModel _viewModel;
    private readonly LicenseManager _license;
    private readonly GameModeState _gameMode;
    private nint _clientHwnd;
    /// <summary>
    /// Per-card overlap flag, seeded false in TrackHover and updated by PlaceCard, so
    /// RestingOpacity always finds a key.
    /// </summary>
    private readonly Dictionary<Window, bool> _overlapsClient = [];

    public ChampSelectOverlayController(ChampSelectViewModel viewModel, LicenseManager license, GameModeState gameMode)
    {
        _viewModel = viewModel;
        _license = license;
        _gameMode = gameMode;
        _picks = new PicksOverlayWindow(viewModel);
        _recommendations = new RecommendationsOverlayWindow(viewModel);
        TrackHover(_picks);
        TrackHover(_recommendations);

        _timer = new DispatcherTimer { Interval = ActiveInterval };
        _timer.Tick += (_, _) => Tick();
    }

    private void SetPollingInterval(TimeSpan interval)
    {
        // Tick calls this every time, so assigning only on change leaves the timer untouched when
        // the interval is already right.
        if (_timer.Interval != interval) _timer.Interval = interval;
    }

    public void Start()
    {
        if (_timer.IsEnabled) return;
        _timer.Start();
        // Runs one tick at once so the cards can appear without waiting a full interval.
        Tick();
    }

    public void Stop()
    {
        _timer.Stop();
        HideCards();
        _picks.Close();
        _recommendations.Close();
    }

    public void RefreshLocalizedLabels()
    {
        _picks.RefreshLocalizedLabels();
        _recommendations.RefreshLocalizedLabels();
    }

    private void Tick()
    {
        if (_gameMode.IsClassic)
        {
            HideCards();
            return;
        }

        if (!new FeatureGate(_license.Snapshot).Allows(Feature.ChampSelectOverlay))
        {
            HideCards();
            return;
        }

        var window = LeagueClientWindow.Snapshot(_clientHwnd);
        SetPollingInterval(window is null ? IdleInterval : ActiveInterval);
        if (window is null)
        {
            // Logs only when a previously found window disappears, not on every idle tick.
            if (_clientHwnd != 0) AppLog.Write("ChampSelectOverlayController: League Client window lost.");
            _clientHwnd = 0;
            HideCards();
            return;
        }

        if (_clientHwnd != window.Hwnd)
            AppLog.Write($"ChampSelectOverlayController: League Client window found (hwnd=0x{window.Hwnd:X}).");
        _clientHwnd = window.Hwnd;

        if (!_viewModel.IsInChampSelect || !window.Foreground)
        {
            HideCards();
            return;
        }

        ApplyLayout(window);
        _picks.ShowWithoutFocus();
        _recommendations.ShowWithoutFocus();
    }

    private void HideCards()
    {
        _picks.Hide();
        _recommendations.Hide();
    }

    private void ApplyLayout(LeagueWindowSnapshot snapshot)
    {
        var rect = snapshot.Rect;
        // Without monitor bounds the client rect is used, so both gutters measure zero and the
        // cards are clamped inside the client.
        var monitor = snapshot.Monitor ?? rect;
        // Keeps top between the client top plus margin and 90 px down; with Top 0 and Bottom 800
        // it is 90, but with Bottom 250 the inner term is 16, so the margin floor gives 34.
        var top = Math.Max(rect.Top + Margin, Math.Min(rect.Top + 90, rect.Bottom - Margin - 200));

        PlaceCard(_picks, rect.Left - _picks.Width - Margin, rect.Left - monitor.Left, monitor, top);
        PlaceCard(_recommendations, rect.Right + Margin, monitor.Right - rect.Right, monitor, top);
    }

    /// <summary>
    /// Places the card beside the client window whenever the gutter can hold it,
    /// otherwise clamps it inside the monitor, where it overlaps the client window.
    /// </summary>
    private void PlaceCard(Window card, double besideLeft, double gutter, GameRect monitor, double top)
    {
        // A card 300 wide needs a gutter of at least 368 (300 + 2 × 34) to sit beside the client.
        bool beside = gutter >= card.Width + Margin * 2;
        if (beside)
        {
            card.Left = besideLeft;
        }
        else
        {
            var minLeft = monitor.Left + Margin;
            // The outer Math.Max keeps the upper bound at or above minLeft on a monitor narrower
            // than the card, since Math.Clamp throws when min exceeds max.
            card.Left = Math.Clamp(besideLeft, minLeft, Math.Max(minLeft, monitor.Right - card.Width - Margin));
        }
        card.Top = top;
        // The card may grow down to the monitor bottom minus the margin, but never below 240 px.
        card.MaxHeight = Math.Max(MinCardHeight, monitor.Bottom - top - Margin);
        _overlapsClient[card] = !beside;
        card.Opacity = card.IsMouseOver ? 1 : RestingOpacity(card);
    }

    private void TrackHover(Window card)
    {
        _overlapsClient[card] = false;
        card.MouseEnter += (_, _) => card.Opacity = 1;
        card.MouseLeave += (_, _) => card.Opacity = RestingOpacity(card);
    }

    private double RestingOpacity(Window card) => _overlapsClient[card] ? OverlappingOpacity : 1;
}
