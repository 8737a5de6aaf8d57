using GalriVo.Core;

namespace GalriVo.App.Diagnostics;

/// <summary>
/// The app's log file under the per-user data folder. Written from the UI, thread-pool, timer and
/// hook threads and from the crash handlers, so every write is serialised and never throws.
/// </summary>
public static class AppLog
{
    private static readonly object Gate = new();

    public static string LogPath => AppPaths.In("logs", "galrivo.log");

    public static void Write(string message)
    {
        try
        {
            lock (Gate)
            {
                var path = LogPath;
                Directory.CreateDirectory(Path.GetDirectoryName(path)!);
                File.AppendAllText(path, $"{DateTimeOffset.Now:yyyy-MM-dd HH:mm:ss.fff zzz} {message}{Environment.NewLine}");
            }
        }
        catch (Exception)
        {
            // Logging is best effort: a locked or unwritable file must never take the app down.
        }
    }
}
