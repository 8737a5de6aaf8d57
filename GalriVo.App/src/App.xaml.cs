/*
 * Starts the application: moves user data out of the legacy folder when needed, applies the
 * configured language, then uses a named mutex to allow one running copy before any window opens.
 * A second copy reads the hotkey from settings.json, tells the user how to reach the running copy,
 * and shuts down. The first copy keeps the mutex until exit. It sends unhandled exceptions from
 * the UI thread and from other threads to a log entry and a crash dialog.
 */
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using GalriVo.App.Diagnostics;
using GalriVo.Core;
using GalriVo.Core.Localization;
using GalriVo.App.Overlay;
using GalriVo.App.Services;

namespace GalriVo.App;

public partial class App : Application
{
    private const string AppName = "GalriVo";
    private const string MutexName = @"Local\LoLCoachOverlayV2";

    private Mutex? _instanceMutex;
    /// <summary>
    /// True only when this process created the mutex. ReleaseMutex throws when called by a thread
    /// that does not own the mutex, so OnExit checks this flag first.
    /// </summary>
    private bool _ownsInstanceMutex;

    [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
    private static extern int SetCurrentProcessExplicitAppUserModelID(string appId);

    protected override void OnStartup(StartupEventArgs e)
    {
        if (AppPaths.MigrateLegacyDataFolder())
        {
            AppLog.Write("Migrated user data from " + AppPaths.LegacyDataRoot + " to " + AppPaths.DataRoot);
        }

        // The language is set before the single-instance check so that the already-running dialog
        // appears in the configured language.
        Strings.SetLanguage(ConfiguredLanguage());
        // Windows applies an explicit app ID to the taskbar only if it is set before the process
        // presents any UI, so this runs early.
        SetCurrentProcessExplicitAppUserModelID("GalriVo.App");
        WindowFitter.Install();

        if (!AcquireSingleInstance())
        {
            MessageBox.Show(Strings.T("app.alreadyRunningBody", ConfiguredHotkey()), AppName, MessageBoxButton.OK, MessageBoxImage.Information);
            Shutdown();
            // Returning here skips base.OnStartup, so the Startup event is never raised and no
            // exception handlers are attached in the second copy.
            return;
        }

        DispatcherUnhandledException += OnDispatcherUnhandledException;
        AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
        base.OnStartup(e);
    }

    protected override void OnExit(ExitEventArgs e)
    {
        if (_ownsInstanceMutex)
        {
            _instanceMutex?.ReleaseMutex();
        }

        _instanceMutex?.Dispose();
        base.OnExit(e);
    }

    private bool AcquireSingleInstance()
    {
        // initiallyOwned is true, but this call gets ownership only when createdNew reports that
        // it made the mutex. An existing mutex is opened without being acquired.
        _instanceMutex = new Mutex(true, MutexName, out var createdNew);
        _ownsInstanceMutex = createdNew;
        return createdNew;
    }

    private static string ConfiguredHotkey()
    {
        try
        {
            var settingsPath = SettingsPath();

            if (!File.Exists(settingsPath))
            {
                return Hotkeys.Resolve(null).Name;
            }

            using var document = JsonDocument.Parse(File.ReadAllText(settingsPath));

            // A missing, non-string, empty or unknown Hotkey falls back to the same default as a
            // missing file or an unreadable or malformed one, so the hint names the key the
            // running copy registered.
            return document.RootElement.TryGetProperty("Hotkey", out var hotkey) && hotkey.ValueKind == JsonValueKind.String
                && hotkey.GetString() is { Length: > 0 } value
                    ? Hotkeys.Resolve(value).Name
                    : Hotkeys.Resolve(null).Name;
        }
        catch (Exception exception) when (exception is IOException or JsonException)
        {
        }

        return Hotkeys.Resolve(null).Name;
    }

    private static string? ConfiguredLanguage()
    {
        try
        {
            var settingsPath = SettingsPath();

            if (!File.Exists(settingsPath))
            {
                return null;
            }

            using var document = JsonDocument.Parse(File.ReadAllText(settingsPath));

            return document.RootElement.TryGetProperty("Language", out var language)
                && language.ValueKind == JsonValueKind.String
                    ? language.GetString()
                    : null;
        }
        catch (Exception exception) when (exception is IOException or JsonException)
        {
            return null;
        }
    }

    private static string SettingsPath() => AppPaths.In("settings.json");

    private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
    {
        AppLog.Write(Strings.T("app.logFatalUiThread", e.Exception));
        ShowFatalErrorMessage();
        // Marking the exception handled stops WPF from rethrowing it, so the app can shut down
        // explicitly with exit code 1.
        e.Handled = true;
        Shutdown(1);
    }

    private void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
        // This handler only logs and shows the dialog. Unlike the UI-thread handler, it neither
        // marks the exception handled nor calls Shutdown.
        AppLog.Write(Strings.T("app.logFatal", e.ExceptionObject));
        ShowFatalErrorMessage();
    }

    private void ShowFatalErrorMessage()
    {
        MessageBox.Show(Strings.T("app.crashDialogBody", AppLog.LogPath), Strings.T("app.crashDialogTitle", AppName), MessageBoxButton.OK, MessageBoxImage.Error);
    }
}
