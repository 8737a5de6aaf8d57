using System.Windows;
using System.Windows.Input;
using GalriVo.App.ViewModels;
using GalriVo.Core.Localization;

namespace GalriVo.App.Overlay;

/// <summary>
/// Picks card for the overlay — the focused champion first, then your other picks.
/// </summary>
public partial class PicksOverlayWindow : Window
{
    public PicksOverlayWindow(ChampSelectViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
        ShowActivated = false;
        RefreshLocalizedLabels();
        // Extended styles need the native handle, which exists only after SourceInitialized; false
        // keeps the card clickable while adding no-activate and tool-window styles.
        SourceInitialized += (_, _) => Win32Overlay.SetClickThrough(this, false);
    }

    /// <summary>Re-reads the eyebrow labels in the active language.</summary>
    public void RefreshLocalizedLabels()
    {
        PicksHeading.Text = Strings.T("mainWindow.ownedRecommendationsHeading");
        FocusedChampionHeading.Text = Strings.T("mainWindow.focusedChampionHeading");
    }

    public void ShowWithoutFocus()
    {
        Show();
        Win32Overlay.KeepTopmostWithoutFocus(this);
    }

    private void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
    {
        // Scrolls half a wheel delta per notch (120 → 60 px) and marks the event handled so the
        // outer window does not also scroll.
        Scroller.ScrollToVerticalOffset(Scroller.VerticalOffset - e.Delta / 2.0);
        e.Handled = true;
    }
}
