using System.Diagnostics;
using System.Globalization;
using System.Windows;
using GalriVo.App.Services;
using GalriVo.Core.Localization;
using GalriVo.Licensing;

namespace GalriVo.App;

/// <summary>
/// Shows the licence snapshot and lets the player enter, re-check or remove a key, open the
/// customer portal and start a purchase. Every change goes through LicenseManager, so the
/// licence and trial rules stay in force; LicenseChanged is raised after each change.
/// </summary>
public partial class LicenseWindow : Window
{
    private readonly LicenseManager _license;

    public event Action? LicenseChanged;

    /// <summary>True once a purchase started here turned the licence Pro.</summary>
    public bool PurchaseCompleted { get; private set; }

    public LicenseWindow(LicenseManager license)
    {
        _license = license;
        InitializeComponent();
        Title = Strings.T("licenseWindow.title");
        KeyLabel.Text = Strings.T("licenseWindow.keyLabel");
        ActivateButton.Content = Strings.T("licenseWindow.activate");
        ValidateButton.Content = Strings.T("licenseWindow.validate");
        DeactivateButton.Content = Strings.T("licenseWindow.deactivate");
        PortalButton.Content = Strings.T("licenseWindow.portal");
        BuyProButton.Content = Strings.T("license.buyPro");
        ShowSnapshot(_license.Snapshot);
    }

    private void ShowSnapshot(LicenseSnapshot snapshot)
    {
        StatusText.Text = Strings.T("licenseWindow.status", snapshot.StatusLabel);
        MessageText.Text = snapshot.Message;
        KeyText.Text = Strings.T("licenseWindow.key", snapshot.MaskedKey.Length > 0 ? snapshot.MaskedKey : "—");
        ExpiresText.Text = snapshot.ExpiresAt is { } expires
            ? Strings.T("licenseWindow.expires", expires.LocalDateTime.ToString("d", CultureInfo.CurrentCulture))
            : Strings.T("licenseWindow.expiresNever");
        ExpiresText.Visibility = snapshot.MaskedKey.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
        // The trial line matters only while the player is not Pro.
        TrialText.Text = Strings.T("licenseWindow.trialGamesLeft", snapshot.TrialGamesRemaining, snapshot.TrialGamesLimit);
        TrialText.Visibility = snapshot.IsPro ? Visibility.Collapsed : Visibility.Visible;
        DeactivateButton.IsEnabled = snapshot.MaskedKey.Length > 0;
        PortalButton.Visibility = _license.CustomerPortalUrl().Length > 0 ? Visibility.Visible : Visibility.Collapsed;
        BuyProButton.Visibility = !snapshot.IsPro && _license.CheckoutUrl().Length > 0
            ? Visibility.Visible
            : Visibility.Collapsed;
    }

    private async void OnActivateClicked(object sender, RoutedEventArgs e)
        => await RunAsync(() => _license.ActivateAsync(KeyBox.Text));

    private async void OnValidateClicked(object sender, RoutedEventArgs e)
        => await RunAsync(() => _license.ValidateAsync(force: true));

    private async void OnDeactivateClicked(object sender, RoutedEventArgs e)
        => await RunAsync(() => _license.DeactivateAsync());

    /// <summary>
    /// Runs one licence call with the buttons disabled, shows its snapshot and tells the owner.
    /// A store that cannot be written shows its message instead of closing the app.
    /// </summary>
    private async Task RunAsync(Func<Task<LicenseSnapshot>> action)
    {
        IsEnabled = false;
        try
        {
            var snapshot = await action();
            // A rejected key stays in the box so the player can correct it.
            if (snapshot.IsPro)
            {
                KeyBox.Clear();
            }

            ShowSnapshot(snapshot);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or HttpRequestException)
        {
            ShowSnapshot(_license.Snapshot);
            MessageText.Text = ex.Message;
        }
        finally
        {
            IsEnabled = true;
        }

        LicenseChanged?.Invoke();
    }

    private void OnPortalClicked(object sender, RoutedEventArgs e)
    {
        var url = _license.CustomerPortalUrl();
        if (url.Length > 0)
        {
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }
    }

    private void OnBuyProClicked(object sender, RoutedEventArgs e)
    {
        if (LicensePurchaseFlow.OpenCheckout(this, _license))
        {
            PurchaseCompleted = true;
        }

        ShowSnapshot(_license.Snapshot);
        LicenseChanged?.Invoke();
    }
}
