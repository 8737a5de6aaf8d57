/*
 * Adjusts the native window behind a WPF Window. Both methods need its HWND and return without
 * doing anything before it exists, which is why the overlay windows call SetClickThrough from
 * their SourceInitialized handler.
 */
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace GalriVo.App.Overlay;

public static class Win32Overlay
{
    private static readonly IntPtr HWND_TOPMOST = new(-1);

    private const int GWL_EXSTYLE = -20;
    private const int WS_EX_TRANSPARENT = 0x20;
    private const int WS_EX_TOOLWINDOW = 0x80;
    private const int WS_EX_LAYERED = 0x80000;
    private const int WS_EX_NOACTIVATE = 0x08000000;

    private const uint SWP_NOSIZE = 0x0001;
    private const uint SWP_NOMOVE = 0x0002;
    private const uint SWP_NOACTIVATE = 0x0010;
    private const uint SWP_SHOWWINDOW = 0x0040;

    [DllImport("user32.dll")]
    private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

    [DllImport("user32.dll")]
    private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

    [DllImport("user32.dll")]
    private static extern bool SetWindowPos(
        IntPtr hWnd,
        IntPtr hWndInsertAfter,
        int x,
        int y,
        int cx,
        int cy,
        uint uFlags);

    public static void SetClickThrough(Window window, bool enabled)
    {
        var handle = new WindowInteropHelper(window).Handle;
        if (handle == IntPtr.Zero)
        {
            return;
        }

        int exStyle = GetWindowLong(handle, GWL_EXSTYLE);
        // Always adds the tool-window style, which keeps the window off the taskbar and Alt+Tab,
        // plus the layered and no-activate styles, whatever enabled is. Only the transparent bit
        // toggles, and that bit lets mouse input fall through to the window beneath.
        exStyle |= WS_EX_TOOLWINDOW | WS_EX_LAYERED | WS_EX_NOACTIVATE;

        exStyle = enabled
            ? exStyle | WS_EX_TRANSPARENT
            : exStyle & ~WS_EX_TRANSPARENT;

        _ = SetWindowLong(handle, GWL_EXSTYLE, exStyle);
    }

    public static void KeepTopmostWithoutFocus(Window window)
    {
        var handle = new WindowInteropHelper(window).Handle;
        if (handle == IntPtr.Zero)
        {
            return;
        }

        // HWND_TOPMOST lifts the window above non-topmost windows. The zero position and size are
        // ignored because of the no-move and no-size flags, and no-activate leaves keyboard focus
        // with the game.
        _ = SetWindowPos(
            handle,
            HWND_TOPMOST,
            0,
            0,
            0,
            0,
            SWP_NOSIZE | SWP_NOMOVE | SWP_NOACTIVATE | SWP_SHOWWINDOW);
    }
}
