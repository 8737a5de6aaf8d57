using System.Windows;
using System.Windows.Input;
using GalriVo.App.ViewModels;
using GalriVo.Core.Localization;

namespace GalriVo.App.Overlay;

/// <summary>
/// Recommendation cards for the overlay — your bans and the locked picks. Shown independently of
/// <see cref="PicksOverlayWindow"/>.
/// </summary>
public partial class RecommendationsOverlayWindow : Window
{
    public RecommendationsOverlayWindow(ChampSelectViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
        ShowActivated = false;
        RefreshLocalizedLabels();
        SourceInitialized += (_, _) => Win32Overlay.SetClickThrough(this, false);
    }

    /// <summary>Re-reads the eyebrow labels in the active language.</summary>
    public void RefreshLocalizedLabels()
    {
        BansHeading.Text = Strings.T("mainWindow.banRecommendationsHeading");
        LockedHeading.Text = Strings.T("champSelectOverlay.locksInHeading");
    }

    public void ShowWithoutFocus()
    {
        // Show comes first because the HWND must exist before topmost can be set; with
        // ShowActivated false the game keeps focus.
        Show();
        Win32Overlay.KeepTopmostWithoutFocus(this);
    }

    private void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
    {
        // Same half-delta scrolling as the picks card; Handled stops the wheel from bubbling.
        Scroller.ScrollToVerticalOffset(Scroller.VerticalOffset - e.Delta / 2.0);
        e.Handled = true;
    }
}
