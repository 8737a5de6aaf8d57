namespace GalriVo.App.Overlay;

/// <summary>A window rectangle in screen coordinates.</summary>
public sealed record GameRect(int Left, int Top, int Right, int Bottom)
{
    /// <summary>
    /// Clamped at 0 so an inverted or minimized rect never yields a negative size or key.
    /// </summary>
    public int Width => Math.Max(0, Right - Left);

    public int Height => Math.Max(0, Bottom - Top);

    /// <summary>Resolution key, e.g. "1920x1080".</summary>
    public string Key => $"{Width}x{Height}";
}
