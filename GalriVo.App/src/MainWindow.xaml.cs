using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using GalriVo.App.Diagnostics;
using GalriVo.App.Overlay;
using GalriVo.App.Services;
using GalriVo.App.ViewModels;
using GalriVo.Core;
using GalriVo.Core.CoachSuite;
using GalriVo.Core.Draft;
using GalriVo.Core.Localization;
using GalriVo.Data;

namespace GalriVo.App;

public partial class MainWindow : Window
{
    private readonly ChampSelectViewModel _viewModel = new();
    private readonly ApplicationRuntimeCoordinator _runtime = new();
    private readonly OverlaySettingsStore _settingsStore = new();
    private readonly OverlayPreferences _preferences;
    private readonly RiotPatchNotesService _patchNotesService = new();
    private GameOverlayController? _overlayController;
    private ChampSelectOverlayController? _champSelectOverlay;
    private GlobalHotkeyManager? _visibilityHotkey;
    private GlobalHotkeyManager? _editModeHotkey;
    private PostGameReportWindow? _postGameWindow;
    private MatchHistoryWindow? _historyWindow;
    private DraftSimulatorWindow? _simulatorWindow;
    private LicenseWindow? _licenseWindow;
    private IChampionRepository? _champions;
    private readonly AppUpdateService _appUpdateService = new();
    private AppUpdateInfo? _availableUpdate;
    private bool _isInitializing;
    private TrayIconService? _trayIcon;
    private bool _isExiting;

    public MainWindow()
    {
        InitializeComponent();
        DataContext = _viewModel;
        // Preferences are loaded before the language is set, and the language is set before the
        // selector and labels read localized strings.
        _preferences = _settingsStore.Load();
        Strings.SetLanguage(_preferences.Language);
        InitializeLanguageSelector();
        ApplyStaticLabels();
        RefreshLicenseBadge();
        // The tray receives RequestExit so its exit command takes the real exit path rather than
        // the hide-to-tray one.
        _trayIcon = new TrayIconService(this, RequestExit);
        WireRuntimeEvents();
        Loaded += OnLoaded;
        Closing += OnClosing;
        Closed += OnClosed;
        // Re-check the Pro state whenever the player returns to the window so
        // a purchase completed in the browser flips the badge without a relaunch.
        Activated += async (_, _) => await RecheckLicenseAsync();
    }

    /// <summary>
    /// Shows the current badge at once, then validates the stored licence. ValidateAsync keeps to
    /// the configured validation interval, so most activations only re-read the stored record.
    /// </summary>
    private async Task RecheckLicenseAsync()
    {
        RefreshLicenseBadge();
        await _runtime.License.ValidateAsync();
        RefreshLicenseBadge();
    }

    private void RequestExit()
    {
        // The flag must be set before Close(), or OnClosing would cancel the close and hide the
        // window instead of exiting.
        _isExiting = true;
        Close();
    }

    private void OnClosing(object? sender, System.ComponentModel.CancelEventArgs e)
    {
        // When the exit flag is set, child windows are closed and the close is allowed to proceed.
        // Any other close, such as the title-bar X, is cancelled further down and the window only
        // hides.
        if (_isExiting)
        {
            _postGameWindow?.ForceClose();
            _historyWindow?.Close();
            _simulatorWindow?.Close();
            _licenseWindow?.Close();
            return;
        }
        // Minimise to the tray instead of exiting.
        e.Cancel = true;
        Hide();
        _trayIcon?.ShowMinimizedHint();
    }

    private void ApplyStaticLabels()
    {
        AllyTeamHeading.Text = Strings.T("mainWindow.allyTeamHeading");
        RiotDisclaimerText.Text = Strings.T("mainWindow.riotDisclaimer");
        TeamNeedsHeading.Text = Strings.T("mainWindow.teamNeedsHeading");
        RecommendationsHeading.Text = Strings.T("mainWindow.recommendationsHeading");
        DraftAlternativesHeading.Text = Strings.T("mainWindow.draftAlternativesHeading");
        ClassicBannerHeading.Text = Strings.T("mainWindow.classicBannerHeading");
        ClassicBannerDetail.Text = Strings.T("mainWindow.classicBannerDetail");
        BanRecommendationsHeading.Text = Strings.T("mainWindow.banRecommendationsHeading");
        EnemyTeamHeading.Text = Strings.T("mainWindow.enemyTeamHeading");
        GeneralRecommendationsHeading.Text = Strings.T("mainWindow.generalRecommendationsHeading");
        OwnedRecommendationsHeading.Text = Strings.T("mainWindow.ownedRecommendationsHeading");
        FocusedChampionHeading.Text = Strings.T("mainWindow.focusedChampionHeading");
        // The row templates read the feedback captions as dynamic resources, so a language change
        // reaches every row already shown.
        Resources["FeedbackHelpfulCaption"] = Strings.T("draftUi.feedbackHelpful");
        Resources["FeedbackDontPlayCaption"] = Strings.T("draftUi.feedbackDontPlay");
        Resources["FeedbackNotForMeCaption"] = Strings.T("draftUi.feedbackNotForMe");
        ExplainPatchButton.Content   = Strings.T("patchUi.explainButton");
        PatchSourceButton.Content    = Strings.T("patchUi.officialSource");
        RuneAdviceHeading.Text = Strings.T("draftAdvisor.runesHeading");
        SkillAdviceHeading.Text = Strings.T("draftAdvisor.skillsHeading");

        PregamePlanHeading.Text = Strings.T("pregameUi.heading");
        LanePlanHeading.Text = Strings.T("pregameUi.lane");
        MatchupWarningsHeading.Text = Strings.T("pregameUi.warnings");
        CombosHeading.Text = Strings.T("pregameUi.combos");
        PowerSpikesHeading.Text = Strings.T("pregameUi.spikes");
        RecallsHeading.Text = Strings.T("pregameUi.recalls");
        BuildBranchesHeading.Text = Strings.T("pregameUi.builds");
        WinConditionsHeading.Text = Strings.T("pregameUi.winConditions");

        HistoryButton.Content = Strings.T("history.open");
        SimulatorButton.Content = Strings.T("simulator.open");
        RetryButton.Content = Strings.T("runtime.retryNow");
        // The license control is an unlabelled badge, so it needs an explicit
        // accessible name and tooltip rather than relying on button content.
        System.Windows.Automation.AutomationProperties.SetName(LicenseButton, Strings.T("license.open"));
        LicenseButton.ToolTip = Strings.T("license.open");
        BuyProHeaderButton.Content = Strings.T("license.buyPro");
    }

    /// <summary>
    /// Reflects the live license state in the header badge and shows the Pro
    /// call-to-action only while the player still has to upgrade.
    /// </summary>
    private void RefreshLicenseBadge()
    {
        var snapshot = _runtime.License.Snapshot;
        LicenseBadgeText.Text = snapshot.StatusLabel;
        // The badge colour goes gold for Pro, warning for Expired, Invalid or OfflineGrace, and
        // teal for every other state.
        LicenseBadgeText.Foreground = snapshot.IsPro
            ? (System.Windows.Media.Brush)FindResource("AccentGoldBrush")
            : snapshot.State is GalriVo.Licensing.LicenseState.Expired
                or GalriVo.Licensing.LicenseState.Invalid
                or GalriVo.Licensing.LicenseState.OfflineGrace
                ? (System.Windows.Media.Brush)FindResource("WarningBrush")
                : (System.Windows.Media.Brush)FindResource("AccentTealBrush");
        // Buy Pro is shown only when the player is not Pro and a checkout URL is configured. An
        // empty URL hides it even for free users.
        BuyProHeaderButton.Visibility = !snapshot.IsPro
            && _runtime.License.CheckoutUrl().Length > 0
            ? Visibility.Visible
            : Visibility.Collapsed;
    }

    /// <summary>Opens the licensing window so the player can start a checkout.</summary>
    private void OnLicenseClicked(object sender, RoutedEventArgs e)
    {
        // Only one license window exists at a time, and a second click just focuses it.
        if (_licenseWindow is not null) { _licenseWindow.Activate(); return; }
        var window = new LicenseWindow(_runtime.License) { Owner = this };
        // The local window is kept because _licenseWindow is set to null inside Closed before
        // PurchaseCompleted is read.
        _licenseWindow = window;
        _licenseWindow.LicenseChanged += RefreshLicenseBadge;
        _licenseWindow.Closed += (_, _) =>
        {
            _licenseWindow = null;
            RefreshLicenseBadge();
            // After a completed purchase, pull GalriVo back over the browser
            // window where the purchase was made.
            if (window.PurchaseCompleted)
            {
                Dispatcher.BeginInvoke(new Action(() => WindowActivation.BringToFront(this)),
                    System.Windows.Threading.DispatcherPriority.Background);
            }
        };
        _licenseWindow.Show();
    }

    private void OnBuyProHeaderClicked(object sender, RoutedEventArgs e)
    {
        var started = LicensePurchaseFlow.OpenCheckout(this, _runtime.License);
        RefreshLicenseBadge();
        // Bring GalriVo back from the browser immediately too, so the player
        // returns to the main window rather than having to alt-tab across it.
        if (started)
        {
            WindowActivation.BringToFront(this);
        }
    }

    private void InitializeLanguageSelector()
    {
        // The items are key/value pairs: the code is the selected value and the native language
        // name is what the player sees.
        LanguageSelector.DisplayMemberPath = "Value";
        LanguageSelector.SelectedValuePath = "Key";
        LanguageSelector.ItemsSource = new Dictionary<string, string>
        {
            ["ro"] = "Română",
            ["en"] = "English",
            ["fr"] = "Français",
            ["de"] = "Deutsch"
        };
        LanguageSelector.SelectedValue = _preferences.Language;
    }

    private void OnLanguageChanged(object sender, SelectionChangedEventArgs e)
    {
        // The check against the current language also absorbs the SelectionChanged raised when the
        // constructor sets SelectedValue. Strings already holds that language by then, so nothing
        // is saved or re-applied at startup.
        if (LanguageSelector.SelectedValue is not string language || language == Strings.CurrentLanguage)
        {
            return;
        }
        // The choice is saved first, then every surface holding localized text is refreshed. A new
        // localized surface has to be added to this list or it keeps the old language.
        _preferences.Language = language;
        _settingsStore.Save(_preferences);
        Strings.SetLanguage(language);
        _overlayController?.SetLanguage(language);
        ApplyStaticLabels();
        _viewModel.RefreshLocalizedLabels();
        _trayIcon?.RefreshLocalizedLabels();
        _champSelectOverlay?.RefreshLocalizedLabels();
    }

    private async void OnLoaded(object sender, RoutedEventArgs e)
    {
        // OnLoaded is also called directly from OnRetryClicked. This guard stops a second start
        // while one is still awaiting or after the runtime is already running.
        if (_isInitializing || _runtime.IsRunning)
        {
            return;
        }
        _isInitializing = true;
        _viewModel.ClearRecoverableError();
        _viewModel.ApplyWaiting(Strings.T("mainWindow.preparingDatabase"), Strings.T("mainWindow.preparingDatabaseDetail"), true);
        // Overlays and hotkeys are built only on the first pass. A retry after a failed start
        // reuses them rather than registering the hotkeys again.
        if (_overlayController is null)
        {
            SetUpOverlay(_preferences);
        }
        // The database bootstrap is network-bound, so it is awaited rather than
        // blocking window paint and input on a slow source.
        var result = await _runtime.StartAsync();
        // The champion repository is stored even when the start failed. The simulator and history
        // handlers test it for null themselves instead of relying on success.
        _champions = result.Champions;
        // The flag is cleared before the failure branch, so Retry can call OnLoaded again after an
        // error.
        _isInitializing = false;
        if (!result.Success)
        {
            _viewModel.ApplyRecoverableError(Strings.T("mainWindow.dataEngineError"), result.Error);
            return;
        }
        // Best effort: this only checks; nothing is installed here.
        _ = CheckForUpdatesAsync();
    }

    /// <summary>
    /// Maps coordinator lifecycle events onto the view model and overlay.
    /// These fire on the coordinator's background task, so every UI touch
    /// is marshalled back onto the Dispatcher.
    /// </summary>
    private void WireRuntimeEvents()
    {
        _runtime.FeedUpdated += (url, name, title) =>
            _ = Dispatcher.InvokeAsync(() => _viewModel.ApplyFeed(url, name, title));
        _runtime.Waiting += (headline, detail, preDraft) =>
            _ = Dispatcher.InvokeAsync(() => _viewModel.ApplyWaiting(headline, detail, preDraft));
        _runtime.StatusChanged += status =>
            _ = Dispatcher.InvokeAsync(() => _viewModel.ApplyRuntimeStatus(status));
        _runtime.DraftUpdated += snapshot =>
            _ = Dispatcher.InvokeAsync(() => ApplySnapshot(snapshot));
        _runtime.DraftTimerUpdated += (phase, seconds) => _ = Dispatcher.InvokeAsync(() =>
        {
            _viewModel.TimerPhase = phase;
            _viewModel.TimeLeftSeconds = seconds;
        });
        _runtime.LiveContentUpdated += content => _ = Dispatcher.InvokeAsync(() =>
            _overlayController?.SetContent(
                content.PrimaryHeading, content.Primary, content.PrimaryBody,
                content.PrimaryBadge, content.PrimaryIconUrl, content.CoachBody, content.AlternativesBody));
        _runtime.MatchEnded += () =>
            _ = Dispatcher.InvokeAsync(() => _overlayController?.ClearContent());
        _runtime.PostGameReady += report =>
            _ = Dispatcher.InvokeAsync(() => ShowPostGameReport(report));

        // Only poll while the window is visible.
        IsVisibleChanged += (_, _) => _runtime.SetWindowVisible(IsVisible);
    }

    private async Task CheckForUpdatesAsync()
    {
        try
        {
            _availableUpdate = await _appUpdateService.CheckAsync();
            if (_availableUpdate is not null)
            {
                // The view-model update is marshalled because the code after the await may resume
                // off the UI thread.
                await Dispatcher.InvokeAsync(() => _viewModel.ApplyUpdateAvailable(_availableUpdate.Version));
            }
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or System.Text.Json.JsonException)
        {
            AppLog.Write($"Update check failed: {ex.Message}");
        }
    }

    private void OnRetryClicked(object sender, RoutedEventArgs e)
    {
        // If the runtime never started, Retry runs the full startup path. Otherwise it only nudges
        // the running coordinator.
        if (!_runtime.IsRunning)
        {
            OnLoaded(sender, e);
            return;
        }
        _viewModel.ApplyWaiting(Strings.T("runtime.connecting"), Strings.T("runtime.readingClient"), true);
        _viewModel.ClearRecoverableError();
        _runtime.RetryNow();
    }

    private async void OnUpdateClicked(object sender, RoutedEventArgs e)
    {
        if (_availableUpdate is null) return;
        if (!_availableUpdate.CanInstall)
        {
            // When the update cannot be installed in place, the release page is opened in the
            // default browser and the app keeps running.
            Process.Start(new ProcessStartInfo(_availableUpdate.ReleasePage.ToString()) { UseShellExecute = true });
            return;
        }
        if (MessageBox.Show(this, Strings.T("update.confirm", _availableUpdate.Version),
            Strings.T("update.title"), MessageBoxButton.YesNo, MessageBoxImage.Information) != MessageBoxResult.Yes) return;
        try
        {
            // The button is disabled for the whole download so a second click cannot start a
            // parallel download. The catch block re-enables it.
            UpdateButton.IsEnabled = false;
            _viewModel.UpdateText = Strings.T("update.downloading");
            // Progress<T> posts callbacks to the context it was created on, here the UI thread. A
            // value of 0.42 is shown as about 42 % in the current culture's percent format.
            var progress = new Progress<double>(value => _viewModel.UpdateText = $"{value:P0}");
            var installer = await _appUpdateService.DownloadVerifiedInstallerAsync(_availableUpdate, progress);
            Process.Start(new ProcessStartInfo(installer) { UseShellExecute = true });
            // Same ordering as RequestExit: the flag goes first so this Close() really exits and
            // the running installer is not left alongside a hidden instance.
            _isExiting = true;
            Close();
        }
        catch (Exception ex) when (ex is HttpRequestException or IOException or InvalidDataException or InvalidOperationException)
        {
            MessageBox.Show(this, ex.Message, Strings.T("update.failed"), MessageBoxButton.OK, MessageBoxImage.Error);
            // On failure the button text goes back to the "available" label so the player can try
            // again.
            _viewModel.UpdateText = Strings.T("update.available", _availableUpdate.Version);
            UpdateButton.IsEnabled = true;
        }
    }

    /// <summary>
    /// Follows the player into or out of Classic mode. Marshalled onto the UI
    /// thread because the mode detector may report from another thread.
    /// </summary>
    private void OnGameModeChanged()
    {
        _ = Dispatcher.Invoke(() => _viewModel.IsClassicMode = _runtime.GameMode.IsClassic);
    }

    private void OnSimulatorClicked(object sender, RoutedEventArgs e)
    {
        if (_simulatorWindow is not null)
        {
            _simulatorWindow.Activate();
            return;
        }
        if (_champions is null)
        {
            _viewModel.ApplyRecoverableError(Strings.T("simulator.unavailable"), Strings.T("simulator.dataNotReady"));
            return;
        }
        _simulatorWindow = new DraftSimulatorWindow(_champions) { Owner = this };
        // Clearing the field on close lets the next click create a fresh window instead of
        // activating a closed one.
        _simulatorWindow.Closed += (_, _) => _simulatorWindow = null;
        _simulatorWindow.Show();
    }

    /// <summary>
    /// Builds the overlays and their hotkeys once, when the window first loads.
    /// </summary>
    private void SetUpOverlay(OverlayPreferences preferences)
    {
        Strings.SetLanguage(preferences.Language);
        _overlayController = new GameOverlayController(preferences.Language, _runtime.License, _runtime.GameMode);
        _overlayController.Start();
        _champSelectOverlay = new ChampSelectOverlayController(_viewModel, _runtime.License, _runtime.GameMode);
        _champSelectOverlay.Start();
        // The Changed handler is subscribed before the initial mode is read, so a change landing
        // between the two still gets applied.
        _runtime.GameMode.Changed += OnGameModeChanged;
        // Start with whichever mode the client is already in, so the right
        // overlay shows from the moment the app is ready.
        _viewModel.IsClassicMode = _runtime.GameMode.IsClassic;

        // Each GlobalHotkeyManager gets its own id (1 and 2) so the two registrations stay
        // distinct.
        _visibilityHotkey = new GlobalHotkeyManager(() => _overlayController?.ToggleVisible(), 1);
        // The visibility key comes from preferences, while edit mode is fixed to F9 below.
        _visibilityHotkey.Register(Hotkeys.Resolve(preferences.Hotkey));

        _editModeHotkey = new GlobalHotkeyManager(() => _overlayController?.ToggleEditMode(), 2);
        _editModeHotkey.Register(Hotkeys.Resolve("f9"));
    }

    private void ApplySnapshot(ChampSelectSnapshot snapshot)
    {
        // Only ally slots carry IsLocalPlayer. Enemy slots never mark a local player.
        var allies = snapshot.Allies.Select(a => new PlayerSlotViewModel
        {
            Role = a.Role,
            ChampionName = a.ChampionName,
            IsLocalPlayer = a.IsLocalPlayer
        }).ToList();
        var enemies = snapshot.Enemies.Select(e => new PlayerSlotViewModel
        {
            Role = e.Role,
            ChampionName = e.ChampionName
        }).ToList();
        _viewModel.ApplyChampSelect(
            snapshot.Role, snapshot.TimerPhase, snapshot.TimeLeftSeconds,
            allies, enemies, snapshot.Needs, snapshot.Recommendations,
            snapshot.OwnedRecommendations, snapshot.BanRecommendations,
            snapshot.Alternatives, snapshot.WhyNot,
            snapshot.OwnershipAvailable, snapshot.ContextConfidence,
            snapshot.KnownAllies, snapshot.KnownEnemies,
            snapshot.PatchVersion, snapshot.MetaSource,
            snapshot.FocusedRecommendation, snapshot.FocusedIconUrl ?? "",
            snapshot.ChampionIconUrls ?? new Dictionary<int, string>(),
            snapshot.FocusedRunes, snapshot.FocusedRuneGrid, snapshot.FocusedSkills,
            snapshot.FocusedSpells, snapshot.SpellPrimaryIconUrl ?? "", snapshot.SpellSecondaryIconUrl ?? "", snapshot.FocusedPlan,
            snapshot.RoleConfidence, snapshot.RoleSource ?? "", snapshot.LocalChampionLocked,
            snapshot.AuditIssues ?? []);
    }

    // Each handler names a single feedback kind and forwards the recommendation
    // the button was attached to, so the three choices stay deliberately separate.
    private async void OnHelpfulRecommendationClicked(object sender, RoutedEventArgs e)
        => await RecordRecommendationFeedbackAsync(sender, "helpful");

    private async void OnDontPlayRecommendationClicked(object sender, RoutedEventArgs e)
        => await RecordRecommendationFeedbackAsync(sender, "dont_play");

    private async void OnNotForMeRecommendationClicked(object sender, RoutedEventArgs e)
        => await RecordRecommendationFeedbackAsync(sender, "not_for_me");

    /// <summary>
    /// Buttons without a string Tag are ignored, so no feedback is recorded without a
    /// recommendation attached.
    /// </summary>
    private async Task RecordRecommendationFeedbackAsync(object sender, string kind)
    {
        // The row button carries the champion name of its recommendation in its tag, so
        // the same three handlers serve every row instead of just the focused one.
        if (sender is not Button { Tag: string championName })
        {
            return;
        }
        await _viewModel.RecordRecommendationFeedbackAsync(championName, kind);
    }

    private async void OnClosed(object? sender, EventArgs e)
    {
        // The tray, hotkeys, overlays and report window are torn down first, and the runtime that
        // feeds them is disposed last.
        _trayIcon?.Dispose();
        _visibilityHotkey?.Dispose();
        _editModeHotkey?.Dispose();
        _overlayController?.Stop();
        _champSelectOverlay?.Stop();
        _postGameWindow?.ForceClose();
        await _runtime.DisposeAsync();
    }

    private async void OnExplainPatchClicked(object sender, RoutedEventArgs e)
    {
        if (!_viewModel.CanExplainPatch)
        {
            return;
        }

        // Both values are captured before the await so the check after it can tell whether the
        // request is stale.
        var champion = _viewModel.FocusedChampionName;
        var patch = _viewModel.CurrentPatchVersion;
        _viewModel.BeginPatchExplanation();

        try
        {
            var explanation = await _patchNotesService.ExplainAsync(
                patch,
                champion,
                Strings.CurrentLanguage);
            // The focused champion or patch can change while the explanation downloads, so the
            // result is applied only if both still match the values captured before the await.
            // Otherwise it is dropped and the newer selection keeps its own state. The champion
            // name is compared case-insensitively and the patch exactly.
            if (_viewModel.FocusedChampionName.Equals(champion, StringComparison.OrdinalIgnoreCase)
                && _viewModel.CurrentPatchVersion == patch)
            {
                _viewModel.ApplyPatchExplanation(explanation);
            }
        }
        catch (Exception ex) when (ex is PatchNotesException or HttpRequestException or TaskCanceledException)
        {
            _viewModel.ApplyPatchExplanationError(ex.Message);
        }
    }

    private void OnPatchSourceClicked(object sender, RoutedEventArgs e)
    {
        if (!_viewModel.HasPatchSource)
        {
            return;
        }

        // UseShellExecute hands the URL to the system's default handler rather than launching it
        // as an executable.
        Process.Start(new ProcessStartInfo(_viewModel.PatchSourceUrl) { UseShellExecute = true });
    }

    /// <summary>
    /// Opens the PostGameReport window. The runtime raises the report on a
    /// background thread, so it's marshalled onto the Dispatcher in
    /// WireRuntimeEvents before this runs.
    /// Only ever one report window at once — a second match replaces the first.
    /// </summary>
    private void ShowPostGameReport(PostGameReport report)
    {
        // A report window that is already open is force-closed before the new one is created, so
        // only one exists at a time.
        _postGameWindow?.ForceClose();
        _postGameWindow = new PostGameReportWindow(report) { Owner = this };
        // Clearing the field on Closed lets the next report or ForceClose skip a window that is
        // already gone.
        _postGameWindow.Closed += (_, _) => _postGameWindow = null;
        _postGameWindow.Show();
        _postGameWindow.Activate();
    }

    private void OnHistoryClicked(object sender, RoutedEventArgs e)
    {
        if (_historyWindow is not null)
        {
            _historyWindow.Activate();
            return;
        }
        // History opens silently with no effect until the champion data has loaded, while the
        // simulator shows an error in that case.
        if (_champions is null)
        {
            return;
        }
        _historyWindow = new MatchHistoryWindow(_champions) { Owner = this };
        _historyWindow.Closed += (_, _) => _historyWindow = null;
        _historyWindow.Show();
    }
}
