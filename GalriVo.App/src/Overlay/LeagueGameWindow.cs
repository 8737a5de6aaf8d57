namespace GalriVo.App.Overlay;

/// <summary>
/// Locates the League of Legends game window so the overlay's positions can be mapped onto the game's
/// own screen rect rather than the monitor the app happens to run on.
/// </summary>
public static class LeagueGameWindow
{
    /// <summary>Best League game window, or <see cref="nint.Zero"/> when the game is not running or not visible.</summary>
    public static nint Find() => Win32WindowLocator.Find(ScoreLeagueGameWindow);

    /// <summary>Resolves the League game window, preferring the given handle when it still qualifies.</summary>
    public static LeagueWindowSnapshot? Snapshot(nint preferredHwnd = 0) =>
        Win32WindowLocator.Snapshot(preferredHwnd, ScoreLeagueGameWindow);

    /// <summary>
    /// Process name and title each add evidence; a window matching neither scores 0 and is rejected
    /// before its rect is read.
    /// </summary>
    private static int ScoreLeagueGameWindow(nint hwnd)
    {
        string title = Win32WindowLocator.WindowText(hwnd).ToLowerInvariant();
        string procName = Win32WindowLocator.ProcessName(hwnd);

        int score = 0;
        if (procName is "league of legends.exe" or "leagueoflegends.exe")
        {
            score += 120;
        }
        else if (procName.Contains("league of legends") && !procName.Contains("client"))
        {
            score += 90;
        }

        if (title.Contains("league of legends (tm) client"))
        {
            score += 70;
        }
        else if (title == "league of legends")
        {
            score += 45;
        }

        if (score <= 0)
        {
            return 0;
        }

        var rect = Win32WindowLocator.WindowRect(hwnd);
        if (rect is null)
        {
            return 0;
        }

        // Same area bonus as the launcher: 1920x1080 adds 2,073,600 / 150,000 = 13 (integer
        // division), capped at 30.
        score += Math.Min(30, rect.Width * rect.Height / 150_000);
        if (Win32WindowLocator.IsForeground(hwnd))
        {
            score += 40;
        }

        return score;
    }
}
