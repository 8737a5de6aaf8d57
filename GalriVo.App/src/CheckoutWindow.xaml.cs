/*
 * Hosts the checkout page in an embedded WebView2 browser and watches its navigations for the
 * configured redirect address. When that redirect carries a non-blank key query value, the window
 * cancels the navigation and activates the key through LicenseManager. On a Pro result the window
 * closes; otherwise it shows the returned message and waits for another try. Without the WebView2
 * runtime, the page opens in the system browser instead.
 */
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using GalriVo.Core.Localization;
using GalriVo.Licensing;
using Microsoft.Web.WebView2.Core;

namespace GalriVo.App;

public partial class CheckoutWindow : Window
{
    private readonly LicenseManager _license;
    private readonly string _checkoutUrl;
    private readonly string _redirectPrefix;
    /// <summary>
    /// Set while an activation is in flight so that repeated redirects are ignored, and cleared
    /// again when the key is rejected.
    /// </summary>
    private bool _handled;

    public CheckoutWindow(LicenseManager license, string checkoutUrl, string redirectPrefix)
    {
        _license = license;
        _checkoutUrl = checkoutUrl;
        // Keeps only scheme, host and path, dropping query, fragment and any trailing slash, so it
        // compares equal to targets normalised the same way in OnNavigationStarting.
        _redirectPrefix = new Uri(redirectPrefix).GetLeftPart(UriPartial.Path).TrimEnd('/');

        InitializeComponent();
        Title = Strings.T("checkout.windowTitle");
        AddressText.Text = Strings.T("checkout.loading");

        Loaded += async (_, _) => await InitializeBrowserAsync();
    }

    private async Task InitializeBrowserAsync()
    {
        try
        {
            await Browser.EnsureCoreWebView2Async();
        }
        catch (WebView2RuntimeNotFoundException)
        {
            MessageBox.Show(this, Strings.T("checkout.webviewUnavailable"), Strings.T("checkout.windowTitle"), MessageBoxButton.OK, MessageBoxImage.Warning);
            // The external browser's redirect never reaches this window, so no activation happens
            // on this path.
            Process.Start(new ProcessStartInfo(_checkoutUrl) { UseShellExecute = true });
            Close();
            return;
        }

        Browser.CoreWebView2.SourceChanged += (_, _) => AddressText.Text = Browser.CoreWebView2.Source;
        Browser.CoreWebView2.NavigationStarting += OnNavigationStarting;
        Browser.CoreWebView2.Navigate(_checkoutUrl);
    }

    private async void OnNavigationStarting(object? sender, CoreWebView2NavigationStartingEventArgs e)
    {
        if (_handled)
        {
            return;
        }

        var target = new Uri(e.Uri).GetLeftPart(UriPartial.Path).TrimEnd('/');

        if (!target.Equals(_redirectPrefix, StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        var key = ExtractQueryParam(e.Uri, "key");

        if (string.IsNullOrWhiteSpace(key))
        {
            return;
        }

        // Cancel is set before the first await because the navigation reads the event args once
        // the handler returns at that await.
        e.Cancel = true;
        _handled = true;

        var snapshot = await _license.ActivateAsync(key);

        if (snapshot.IsPro)
        {
            Close();
            return;
        }

        // Key didn't work — let the customer retry with a correct one.
        _handled = false;
        AddressText.Text = snapshot.Message;
        AddressText.Foreground = (System.Windows.Media.Brush)FindResource("WarningBrush");
    }

    private static string? ExtractQueryParam(string url, string name)
    {
        foreach (var pair in new Uri(url).Query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            var parts = pair.Split('=', 2);

            if (parts.Length == 2 && Uri.UnescapeDataString(parts[0]) == name)
            {
                // Splitting with a limit of 2 keeps any later '=' in the value, so key=AB%3D=C
                // yields AB==C. UnescapeDataString does not turn '+' into a space.
                return Uri.UnescapeDataString(parts[1]);
            }
        }

        return null;
    }
}
