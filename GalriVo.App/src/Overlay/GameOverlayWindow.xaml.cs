using System.Windows;
using System.Windows.Input;
using GalriVo.Core.Localization;

namespace GalriVo.App.Overlay;

public partial class GameOverlayWindow : Window
{
    public string CardId { get; }
    public event Action<string, int, int>? MovedByUser;
    private bool _editMode;
    private Point? _dragOffset;
    private bool _contentAvailable;

    public GameOverlayWindow(string cardId, string heading, double width = 360)
    {
        CardId = cardId;
        InitializeComponent();
        Width = width;
        HeadingText.Text = heading;
        // The cards are a persistent in-game HUD: they must not take focus when shown,
        // and are click-through outside edit mode once the native window exists.
        ShowActivated = false;
        // SetClickThrough needs the native window, which exists only after SourceInitialized;
        // setting it earlier would have no handle to act on.
        SourceInitialized += (_, _) => Win32Overlay.SetClickThrough(this, !_editMode);
    }

    /// <summary>
    /// True once the card has a primary line or a body to show — a badge alone
    /// does not count.
    /// </summary>
    public bool ContentAvailable => _contentAvailable;

    /// <summary>True while the mouse moves the card in edit mode (see OnMouseMove).</summary>
    public bool IsDragging => _editMode && _dragOffset is not null && Mouse.LeftButton == MouseButtonState.Pressed;

    /// <summary>
    /// Loads a card's text regions. The primary region (champion/target name)
    /// renders as its own row above the body and is collapsed when empty.
    /// </summary>
    public void SetContent(string heading, string primary = "", string body = "", string badge = "",
        string iconUrl = "")
    {
        HeadingText.Text = heading;
        PrimaryText.Text = primary;
        PrimaryRow.Visibility = string.IsNullOrWhiteSpace(primary) ? Visibility.Collapsed : Visibility.Visible;
        SetPrimaryIcon(iconUrl);
        BodyText.Text = body;
        BadgeText.Text = badge;
        // Hide the badge when there's nothing to announce — keeps the heading row clean.
        BadgeBorder.Visibility = string.IsNullOrWhiteSpace(badge) ? Visibility.Collapsed : Visibility.Visible;
        // Whitespace-only text counts as empty, so ShowCards keeps such a card hidden outside edit
        // mode.
        _contentAvailable = !string.IsNullOrWhiteSpace(primary) || !string.IsNullOrWhiteSpace(body);
    }

    private string _lastIconUrl = "";

    private void SetPrimaryIcon(string iconUrl)
    {
        bool hasIcon = !string.IsNullOrWhiteSpace(iconUrl);
        // The icon block (and its gutter column) only exist when there's an icon to
        // show — otherwise a missing icon would leave a dead 40px gap where it goes.
        PrimaryIconBorder.Visibility = hasIcon ? Visibility.Visible : Visibility.Collapsed;
        PrimaryIconColumn.Width = new GridLength(hasIcon ? 40 : 0);
        // Setting the same URL again skips reloading the bitmap; clearing _lastIconUrl when there
        // is no icon lets a later identical URL load again.
        if (!hasIcon || iconUrl == _lastIconUrl)
        {
            if (!hasIcon) _lastIconUrl = "";
            return;
        }

        _lastIconUrl = iconUrl;
        try
        {
            var source = new System.Windows.Media.Imaging.BitmapImage();
            source.BeginInit();
            source.UriSource = new Uri(iconUrl, UriKind.Absolute);
            // Decode the icon fully when it loads.
            source.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
            source.EndInit();
            PrimaryIcon.Source = source;
        }
        catch (UriFormatException)
        {
            // Malformed icon URL from upstream — drop the icon row rather than
            // leaving a broken image.
            PrimaryIconBorder.Visibility = Visibility.Collapsed;
            PrimaryIconColumn.Width = new GridLength(0);
            _lastIconUrl = "";
        }
    }

    /// <summary>
    /// The language argument is unused; the hint comes from Strings.T's current culture.
    /// </summary>
    public void SetLanguage(string language) => EditText.Text = Strings.T("gameOverlay.editHint");

    public void SetEditMode(bool enabled)
    {
        _editMode = enabled;
        EditBadge.Visibility = enabled ? Visibility.Visible : Visibility.Collapsed;
        Cursor = enabled ? Cursors.SizeAll : Cursors.Arrow;
        Win32Overlay.SetClickThrough(this, !enabled);
    }

    /// <summary>
    /// Advice windows must never steal the fullscreen game's foreground, so this is
    /// the single entry point used by the controller to show a card.
    /// </summary>
    public void ShowWithoutFocus()
    {
        Show();
        Win32Overlay.KeepTopmostWithoutFocus(this);
        // A hidden WPF window does not have a native HWND until Show. Re-apply the
        // click-through state once the native window exists.
        Win32Overlay.SetClickThrough(this, !_editMode);
    }

    protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
    {
        // Outside edit mode the window is click-through, and this guard also ignores any stray
        // click.
        if (!_editMode) return;
        _dragOffset = e.GetPosition(this);
        // Capturing the mouse keeps move and up events arriving when a fast drag leaves the card.
        CaptureMouse();
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
        if (!_editMode || _dragOffset is null || e.LeftButton != MouseButtonState.Pressed) return;
        // The move is taken within the card, in the same device-independent units as Left and Top;
        // PointToScreen would give physical pixels, which differ from them above 100% scaling.
        var point = e.GetPosition(this);
        Left += point.X - _dragOffset.Value.X;
        Top += point.Y - _dragOffset.Value.Y;
    }

    protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
    {
        if (!_editMode || _dragOffset is null) return;
        _dragOffset = null;
        ReleaseMouseCapture();
        // Coordinates are truncated to int; the controller stores them relative to the game
        // window.
        MovedByUser?.Invoke(CardId, (int)Left, (int)Top);
    }
}
