using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

using WinForms = System.Windows.Forms;

namespace GalriVo.App.Services;

/// <summary>
/// Keeps every top-level window inside the working area of the screen it opens on. Tablet mode
/// and fractional DPI scales both shrink that area, and <c>WindowStartupLocation.CenterScreen</c>
/// centers on the full bounds, which is what pushes a fixed-size window's header off the top.
/// Installed once at startup, before any window opens.
/// </summary>
public static class WindowFitter
{
    public static void Install()
    {
        // A class handler sees Loaded for every Window created afterwards, so it must be
        // registered before the first window opens.
        EventManager.RegisterClassHandler(typeof(Window), FrameworkElement.LoadedEvent, new RoutedEventHandler(OnWindowLoaded));
    }

    private static void OnWindowLoaded(object sender, RoutedEventArgs e)
    {
        if (sender is not Window window)
        {
            return;
        }
        // Chrome-less windows are overlays that deliberately cover their monitor.
        if (window.WindowStyle == WindowStyle.None)
        {
            return;
        }

        var hwnd = new WindowInteropHelper(window).Handle;
        if (hwnd == IntPtr.Zero)
        {
            return;
        }

        // WorkingArea is in device pixels and WPF sizes in DIPs. For example, 1040 px at a 1.25
        // scale gives 832 DIPs.
        var dpi = VisualTreeHelper.GetDpi(window);
        var area = WinForms.Screen.FromHandle(hwnd).WorkingArea;
        var maxWidth = area.Width / dpi.DpiScaleX;
        var maxHeight = area.Height / dpi.DpiScaleY;

        // Lowered because WPF lets MinWidth/MinHeight win over MaxWidth/MaxHeight and the window's
        // size.
        window.MinWidth = Math.Min(window.MinWidth, maxWidth);
        window.MinHeight = Math.Min(window.MinHeight, maxHeight);
        if (window.SizeToContent is not SizeToContent.Manual)
        {
            // Content-sized windows stop growing instead of shrinking back toward MinWidth.
            window.MaxWidth = maxWidth;
            window.MaxHeight = maxHeight;
        }

        // Maximized or minimized windows keep their size and position.
        if (window.WindowState != WindowState.Normal)
        {
            return;
        }

        // NaN means the dimension is automatic, so it is left unset.
        if (!double.IsNaN(window.Width))
        {
            window.Width = Math.Min(window.Width, maxWidth);
        }
        if (!double.IsNaN(window.Height))
        {
            window.Height = Math.Min(window.Height, maxHeight);
        }

        // ActualWidth may still reflect the size before the clamp above, so it is capped again.
        var width = Math.Min(window.ActualWidth, maxWidth);
        var height = Math.Min(window.ActualHeight, maxHeight);
        var left = area.Left / dpi.DpiScaleX;
        var top = area.Top / dpi.DpiScaleY;
        // Math.Max keeps the upper bound at or above the lower one, which Math.Clamp requires. For
        // example, left 0, maxWidth 1536 and width 800 limit Left to 0–736.
        window.Left = Math.Clamp(window.Left, left, Math.Max(left, left + maxWidth - width));
        window.Top = Math.Clamp(window.Top, top, Math.Max(top, top + maxHeight - height));
    }
}
