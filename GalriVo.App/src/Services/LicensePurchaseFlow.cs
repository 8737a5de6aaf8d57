using System.Windows;
using GalriVo.Licensing;
namespace GalriVo.App.Services;
/// <summary>Opens the checkout for buying the paid edition.</summary>
public static class LicensePurchaseFlow
{
    /// <summary>True when the account obtained edition access during checkout.</summary>
    public static bool OpenCheckout(Window owner, LicenseManager license)
    {
        string url = license.CheckoutUrl();
        // An empty checkout URL means no purchase can start, reported as no access gained.
        if (url.Length == 0) return false;                 // not configured for payments
        string returnUrl = license.Config.CheckoutRedirectUrl;
        if (returnUrl.Length == 0)
        {
            // No in-app return page configured: open the system browser.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(url) { UseShellExecute = true });
            // The browser path cannot observe the result, so it always reports false even if the
            // purchase later succeeds.
            return false;
        }
        bool wasPro = license.Snapshot.IsPro;
        var window = new CheckoutWindow(license, url, returnUrl) { Owner = owner };
        window.ShowDialog();
        // Compares against the state captured before the dialog, so an account that was already
        // paid returns false.
        return !wasPro && license.Snapshot.IsPro;
    }
}
