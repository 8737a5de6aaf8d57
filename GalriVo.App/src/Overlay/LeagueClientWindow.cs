namespace GalriVo.App.Overlay;

/// <summary>
/// Locates the League client window (the pre/champion-select UI) and reports its screen rect, so the
/// pick overlay can be snapped onto it.
/// </summary>
public static class LeagueClientWindow
{
    /// <summary>Best League client window still on screen, or <see cref="nint.Zero"/>.</summary>
    public static nint Find() => Win32WindowLocator.Find(ScoreLeagueClientWindow);

    /// <summary>Resolves the League client window using the same preferred placement and foreground evidence as other overlay captures.</summary>
    public static LeagueWindowSnapshot? Snapshot(nint preferredHwnd = 0) =>
        Win32WindowLocator.Snapshot(preferredHwnd, ScoreLeagueClientWindow);

    /// <summary>
    /// Only the launcher process qualifies; every candidate starts at 100 so size and focus only
    /// rank launcher windows against each other.
    /// </summary>
    private static int ScoreLeagueClientWindow(nint hwnd)
    {
        if (Win32WindowLocator.ProcessName(hwnd) != "leagueclientux.exe")
        {
            return 0;
        }

        var rect = Win32WindowLocator.WindowRect(hwnd);
        if (rect is null)
        {
            return 0;
        }

        // Area bonus is one point per 150,000 px², capped at 30; 1280x720 gives 921,600 / 150,000
        // = 6, so 106 before the foreground bonus.
        int score = 100 + Math.Min(30, rect.Width * rect.Height / 150_000);
        if (Win32WindowLocator.IsForeground(hwnd))
        {
            score += 40;
        }

        return score;
    }
}
