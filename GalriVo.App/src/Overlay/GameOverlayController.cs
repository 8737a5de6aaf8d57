using GalriVo.App.Diagnostics;
using GalriVo.App.Services;
using GalriVo.Core.Localization;
using GalriVo.Licensing;
using System.Windows;
using System.Windows.Threading;

namespace GalriVo.App.Overlay;

/// <summary>
/// Coordinates the three floating cards over the League game window while a match is
/// live. They only show when that window owns the foreground
/// (<see cref="LeagueGameWindow"/>). The hotkey toggles their visibility.
/// </summary>
public sealed class GameOverlayController
{
    // 400 ms while the game window exists, 1500 ms while it is absent.
    private static readonly TimeSpan ActiveInterval = TimeSpan.FromMilliseconds(400);
    private static readonly TimeSpan IdleInterval = TimeSpan.FromMilliseconds(1500);

    private readonly DispatcherTimer _timer;
    private readonly Dictionary<string, GameOverlayWindow> _cards;
    private readonly LicenseManager _license;
    private readonly GameModeState _gameMode;
    private readonly OverlayLayoutStore _layoutStore = new(null);
    private string _language;
    private bool _visibleRequested = true;
    private bool _editMode;
    private bool _gameForeground;
    private LeagueWindowSnapshot? _snapshot;
    private nint _leagueHwnd;
    private string _lastLayoutKey = "";
    private bool _firstDetectionEmitted;
    private bool _loggedNoContentOnForeground;

    /// <summary>
    /// Fires whenever the game window gains or loses foreground.
    /// </summary>
    public event Action<bool>? GameFocusChanged;
    public bool IsGameForeground => _gameForeground;

    /// <summary>
    /// Fires once, the first Tick where the League game window is found.
    /// </summary>
    public event Action? FirstGameDetected;

    public GameOverlayController(string language = "ro", LicenseManager? license = null, GameModeState? gameMode = null)
    {
        _language = language;
        _license = license ?? new LicenseManager(null, null, null, null);
        _gameMode = gameMode ?? new GameModeState();
        _cards = new Dictionary<string, GameOverlayWindow>
        {
            ["primary"] = new("primary", Strings.T("overlay.recommendationHeading"), width: 400),
            ["coach"] = new("coach", Strings.T("overlay.coachHeading"), width: 380),
            ["alternatives"] = new("alternatives", Strings.T("overlay.alternativesHeading"), width: 380),
        };
        foreach (var card in _cards.Values)
        {
            card.SetLanguage(_language);
            card.MovedByUser += SaveCardPosition;
        }

        _timer = new DispatcherTimer { Interval = ActiveInterval };
        _timer.Tick += (_, _) => Tick();
    }

    private void SetPollingInterval(TimeSpan interval)
    {
        if (_timer.Interval != interval) _timer.Interval = interval;
    }

    public void Start()
    {
        if (_timer.IsEnabled) return;
        _timer.Start();
        Tick();
    }

    public void Stop()
    {
        _timer.Stop();
        HideCards();
        foreach (var card in _cards.Values) card.Close();
    }

    public void SetLanguage(string language)
    {
        _language = language;
        foreach (var card in _cards.Values) card.SetLanguage(_language);
    }

    /// <summary>
    /// Loads the three cards from the advice engine's output. Only the primary card
    /// carries a custom heading, a primary line, a badge and an icon; the coach
    /// and alternatives cards stay plain.
    /// </summary>
    public void SetContent(string primaryHeading, string primary, string primaryBody, string primaryBadge,
        string primaryIconUrl, string coachBody, string alternativesBody)
    {
        _cards["primary"].SetContent(string.IsNullOrEmpty(primaryHeading) ? Strings.T("overlay.recommendationHeading") : primaryHeading,
            primary, primaryBody, primaryBadge, primaryIconUrl);
        _cards["coach"].SetContent(Strings.T("overlay.coachHeading"), "", coachBody);
        _cards["alternatives"].SetContent(Strings.T("overlay.alternativesHeading"), "", alternativesBody);
        // Re-position the cards for the new content when the game window is known.
        if (_snapshot is not null) ApplyLayout(force: false);
    }

    /// <summary>
    /// Clears every card and hides everything — used between matches so the last
    /// game's advice doesn't linger into the next one.
    /// </summary>
    public void ClearContent()
    {
        SetContent("", "", "", "", "", "", "");
        HideCards();
    }

    /// <summary>
    /// Toggles the requested visibility of the cards. Hiding also leaves edit mode;
    /// showing re-evaluates the game window immediately. Returns the new visibility.
    /// </summary>
    public bool ToggleVisible()
    {
        _visibleRequested = !_visibleRequested;
        if (!_visibleRequested)
        {
            SetEditMode(false);
            HideCards();
        }
        else
        {
            // Ticking now avoids waiting up to a full interval before the cards reappear.
            Tick();
        }

        return _visibleRequested;
    }

    public bool ToggleEditMode()
    {
        // Edit mode can only be entered or left while the game window is foreground. Turning it
        // off is allowed without the licence, so an expired licence never locks a user in edit
        // mode.
        if (!_gameForeground) return false;
        if (!_editMode && !new FeatureGate(_license.Snapshot).Allows(Feature.OverlayPositioning)) return false;
        // Entering or leaving edit mode forces visibility on, so the cards being dragged are on
        // screen.
        _visibleRequested = true;
        SetEditMode(!_editMode);
        ShowCards();
        return _editMode;
    }

    private void SetEditMode(bool enabled)
    {
        if (enabled == _editMode) return;
        _editMode = enabled;
        foreach (var card in _cards.Values) card.SetEditMode(enabled);
        EditModeChanged?.Invoke(enabled);
    }

    public event Action<bool>? EditModeChanged;

    private void Tick()
    {
        if (_gameMode.IsClassic)
        {
            SetEditMode(false);
            HideCards();
            return;
        }

        var window = LeagueGameWindow.Snapshot(_leagueHwnd);
        // The snapshot is stored even when null, so ShowCards, ApplyLayout and SaveCardPosition do
        // nothing while the game window is gone.
        _snapshot = window;
        SetPollingInterval(window is null ? IdleInterval : ActiveInterval);
        if (window is null)
        {
            if (_leagueHwnd != 0) AppLog.Write("GameOverlayController: League game window lost.");
            _leagueHwnd = 0;
            if (_gameForeground)
            {
                _gameForeground = false;
                GameFocusChanged?.Invoke(false);
            }
            // Edit mode is dropped whenever the window is lost or leaves the foreground, so cards
            // go back to click-through before the user returns to the game.
            SetEditMode(false);
            HideCards();
            return;
        }

        if (_leagueHwnd != window.Hwnd)
            AppLog.Write($"GameOverlayController: League game window found (hwnd=0x{window.Hwnd:X}, {window.Rect.Width}x{window.Rect.Height}).");
        _leagueHwnd = window.Hwnd;

        if (!_firstDetectionEmitted)
        {
            _firstDetectionEmitted = true;
            FirstGameDetected?.Invoke();
        }

        // The game can land on another monitor or resume at new coordinates, so the
        // overlay follows the window rect rather than living in screen-absolute space.
        if (window.Rect.Key != _lastLayoutKey)
        {
            _lastLayoutKey = window.Rect.Key;
            ApplyLayout(force: true);
        }

        // Game-focus transitions are logged so the diagnostic log shows the actual
        // sequence of foreground changes.
        if (window.Foreground != _gameForeground)
        {
            _gameForeground = window.Foreground;
            AppLog.Write($"GameOverlayController: game window foreground={_gameForeground} (visibleRequested={_visibleRequested}).");
            GameFocusChanged?.Invoke(_gameForeground);
        }

        if (!window.Foreground)
        {
            SetEditMode(false);
            HideCards();
            return;
        }

        if (_visibleRequested) ShowCards();
        else HideCards();
    }

    private void ShowCards()
    {
        // ToggleEditMode calls this directly, so the foreground and snapshot checks are repeated
        // here.
        if (!_gameForeground || _snapshot is null) return;
        // Position every card not being dragged on each visible tick, not only when the rect
        // changes, so a card that grew keeps inside the game window.
        ApplyLayout(force: false);
        bool anyContent = false;
        foreach (var card in _cards.Values)
        {
            // Cards with no content stay hidden, except in layout-edit mode —
            // the user needs to see every panel so they can drag it into place.
            if (_editMode || card.ContentAvailable)
            {
                card.SetEditMode(_editMode);
                card.ShowWithoutFocus();
                anyContent = true;
            }
            else
            {
                card.Hide();
            }
        }
        // The flag resets whenever content appears, so the message is logged once for each empty
        // stretch.
        if (!anyContent && !_loggedNoContentOnForeground)
        {
            // Logged once until some card has content again.
            _loggedNoContentOnForeground = true;
            AppLog.Write("GameOverlayController: game window is foreground but no card has content yet — nothing to show.");
        }
        else if (anyContent)
        {
            _loggedNoContentOnForeground = false;
        }
    }

    private void HideCards()
    {
        foreach (var card in _cards.Values) card.Hide();
    }

    /// <summary>
    /// Stacked along the window's right edge: the primary card sits just under a top
    /// inset, the coach and alternatives cards stack beneath using each card's real
    /// rendered height so a longer piece of advice can't collide with the one below it.
    /// If the real heights push the stack past the window's bottom, the lower cards are
    /// re-anchored upward instead of clamping each card.
    /// </summary>
    private Dictionary<string, (double left, double top)> DefaultPositions(GameRect rect)
    {
        var primary = _cards["primary"];
        var coach = _cards["coach"];
        var alternatives = _cards["alternatives"];
        var left = rect.Right - primary.Width - 34;
        var baseTop = rect.Top + 100;
        var coachLeft = rect.Right - coach.Width - 34;
        var coachTop = baseTop + primary.ActualHeight + 14;
        var alternativesTop = coachTop + coach.ActualHeight + 14;
        // lowest is the highest top at which alternatives still ends 34 px above the window
        // bottom. If the stack overflows, alternatives is pinned there and coach goes 14 px above
        // it, but neither is placed above top + 34.
        var lowest = rect.Bottom - alternatives.ActualHeight - 34;
        if (alternativesTop > lowest)
        {
            alternativesTop = Math.Max(rect.Top + 34, lowest);
            coachTop = Math.Max(rect.Top + 34, alternativesTop - coach.ActualHeight - 14);
        }

        return new Dictionary<string, (double, double)>
        {
            ["primary"] = (left, baseTop),
            ["coach"] = (coachLeft, coachTop),
            ["alternatives"] = (coachLeft, alternativesTop),
        };
    }

    private void ApplyLayout(bool force)
    {
        var snapshot = _snapshot;
        if (snapshot is null) return;
        var rect = snapshot.Rect;

        var defaults = DefaultPositions(rect);
        bool saved = new FeatureGate(_license.Snapshot).Allows(Feature.OverlayPositioning);
        foreach (var (id, card) in _cards)
        {
            // A card being dragged stays where the mouse puts it; its drop position is saved.
            if (card.IsDragging) continue;
            // Saved positions are used only with the positioning licence; otherwise defaults
            // apply, although stored values are kept.
            Point? savedPosition = saved ? _layoutStore.Position(rect.Key, id) : null;
            double nextLeft;
            double nextTop;
            if (savedPosition is { } pos)
            {
                // Stored positions are relative to the window's top-left corner, so a moved window
                // carries its cards along.
                nextLeft = rect.Left + pos.X;
                nextTop = rect.Top + pos.Y;
            }
            else
            {
                (nextLeft, nextTop) = defaults[id];
            }

            // Cards are clamped inside the game window. When a card is wider or taller than the
            // window, the Math.Max pins it to the left or top edge instead of inverting the
            // bounds.
            var maxLeft = Math.Max(rect.Left, rect.Right - card.Width);
            var maxTop = Math.Max(rect.Top, rect.Bottom - card.ActualHeight);
            nextLeft = Math.Max(rect.Left, Math.Min(maxLeft, nextLeft));
            nextTop = Math.Max(rect.Top, Math.Min(maxTop, nextTop));

            // Assigning only on change avoids moving the window on every 400 ms tick, while force
            // re-applies the layout after a rect change.
            if (force || card.Left != nextLeft || card.Top != nextTop)
            {
                card.Left = nextLeft;
                card.Top = nextTop;
            }
        }
    }

    private void SaveCardPosition(string cardId, int x, int y)
    {
        if (!new FeatureGate(_license.Snapshot).Allows(Feature.OverlayPositioning)) return;
        var snapshot = _snapshot;
        if (snapshot is null) return;
        var rect = snapshot.Rect;
        // Offsets are floored at 0 because ApplyLayout would clamp a negative offset back to the
        // window edge anyway.
        var relativeX = Math.Max(0, x - rect.Left);
        var relativeY = Math.Max(0, y - rect.Top);
        _layoutStore.SavePosition(rect.Key, cardId, relativeX, relativeY);
    }
}
