using System.Diagnostics;
using System.Drawing;
using System.Windows;
using GalriVo.Core.Localization;
using WinForms = System.Windows.Forms;

namespace GalriVo.App.Services;

/// <summary>
/// Owns the notification-area icon and its restore/exit menu; the main window's Closing only
/// hides to this tray, so a running game/client sync keeps working with the window closed.
/// </summary>
public sealed class TrayIconService : IDisposable
{
    private readonly Window _window;
    private readonly Action _onExitRequested;
    private readonly WinForms.NotifyIcon _notifyIcon;
    private readonly WinForms.ToolStripMenuItem _openItem;
    private readonly WinForms.ToolStripMenuItem _exitItem;
    private bool _hasShownHint;

    public TrayIconService(Window window, Action onExitRequested)
    {
        _window = window;
        _onExitRequested = onExitRequested;
        // The labels are read once here. RefreshLocalizedLabels must re-apply them after a
        // language change.
        _openItem = new WinForms.ToolStripMenuItem(Strings.T("tray.open"), null, (_, _) => Restore());
        _exitItem = new WinForms.ToolStripMenuItem(Strings.T("tray.exit"), null, (_, _) => _onExitRequested());
        var menu = new WinForms.ContextMenuStrip();
        menu.Items.Add(_openItem);
        menu.Items.Add(_exitItem);
        _notifyIcon = new WinForms.NotifyIcon
        {
            Icon = LoadIcon(),
            Text = Strings.T("tray.tooltip"),
            Visible = true,
            ContextMenuStrip = menu,
        };
        _notifyIcon.DoubleClick += (_, _) => Restore();
    }

    /// <summary>Re-labels the tray; called when the UI language is applied.</summary>
    public void RefreshLocalizedLabels()
    {
        _openItem.Text = Strings.T("tray.open");
        _exitItem.Text = Strings.T("tray.exit");
        // Keeps the tooltip within 63 characters.
        _notifyIcon.Text = Truncate(Strings.T("tray.tooltip"), 63);
    }

    /// <summary>Shows the "still running in the tray" balloon once per process.</summary>
    public void ShowMinimizedHint()
    {
        // Guarded per instance, so it is once per process only while a single service exists.
        if (_hasShownHint)
            return;

        _hasShownHint = true;
        // 3000 ms is the requested display time for the balloon.
        _notifyIcon.ShowBalloonTip(3000, Strings.T("tray.minimizedTitle"), Strings.T("tray.minimizedBody"), WinForms.ToolTipIcon.Info);
    }

    private void Restore()
    {
        // A hidden window must be shown first. Resetting the state undoes a minimize, and
        // activation comes last so it acts on a visible, restored window.
        _window.Show();
        _window.WindowState = WindowState.Normal;
        _window.Activate();
    }

    private static Icon LoadIcon()
    {
        // ProcessPath can be null. If no path or icon is found, the generic application icon is
        // used.
        var processPath = Environment.ProcessPath ?? Process.GetCurrentProcess().MainModule?.FileName;
        return (processPath is null ? null : Icon.ExtractAssociatedIcon(processPath)) ?? SystemIcons.Application;
    }

    private static string Truncate(string value, int maxLength) =>
        value.Length > maxLength ? value[..maxLength] : value;

    public void Dispose()
    {
        // Hiding before disposing keeps a stale icon from lingering in the notification area.
        _notifyIcon.Visible = false;
        _notifyIcon.Dispose();
    }
}
