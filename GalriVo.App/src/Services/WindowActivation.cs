using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace GalriVo.App.Services;

/// <summary>
/// Brings the already-running window forward. The normal path is a plain foreground activation.
/// Only when Windows' foreground-lock policy refuses that activation do we add the taskbar flash
/// as a visual fallback.
/// </summary>
public static class WindowActivation
{
    /// <summary>
    /// ALL flashes both caption and taskbar button. TIMERNOFG keeps flashing until the window
    /// reaches the foreground.
    /// </summary>
    private const uint FLASHW_ALL = 0x00000003;
    private const uint FLASHW_TIMERNOFG = 0x0000000C;

    /// <summary>Activates the app; flashes its taskbar slot only if focus was actually refused.</summary>
    public static void BringToFront(Window window)
    {
        if (!window.IsVisible)
        {
            window.Show();
        }
        if (window.WindowState == WindowState.Minimized)
        {
            window.WindowState = WindowState.Normal;
        }

        window.Activate();

        var handle = new WindowInteropHelper(window).Handle;
        // A zero handle means no native window exists yet. A matching foreground window means
        // activation succeeded, so no flash is needed.
        if (handle == IntPtr.Zero || GetForegroundWindow() == handle)
        {
            return;
        }

        var info = new FLASHWINFO
        {
            cbSize = (uint)Marshal.SizeOf<FLASHWINFO>(),
            hwnd = handle,
            dwFlags = FLASHW_ALL | FLASHW_TIMERNOFG,
            uCount = uint.MaxValue,
            dwTimeout = 0,
        };
        FlashWindowEx(ref info);
    }

    /// <summary>
    /// Sequential layout keeps field order identical to the native FLASHWINFO.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct FLASHWINFO
    {
        public uint cbSize;
        public IntPtr hwnd;
        public uint dwFlags;
        public uint uCount;
        public uint dwTimeout;
    }

    [DllImport("user32.dll")]
    private static extern bool FlashWindowEx(ref FLASHWINFO pwfi);

    [DllImport("user32.dll")]
    private static extern IntPtr GetForegroundWindow();
}
