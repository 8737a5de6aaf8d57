/*
 * Holds the overlay settings, with defaults supplied by property initializers. Normalized returns
 * a fresh copy with each value brought back into its allowed range or set, and the settings store
 * runs it on every load and save. Deserialized JSON can set any value, so Normalized is where
 * those limits are enforced.
 */
namespace GalriVo.App.Overlay;

/// <summary>
/// User-tunable overlay settings, persisted by <see cref="OverlaySettingsStore"/>.
/// </summary>
public sealed class OverlayPreferences
{
    /// <summary>
    /// Only these codes survive Normalized; any other language becomes "ro".
    /// </summary>
    private static readonly string[] SupportedLanguages = ["ro", "en", "fr", "de"];

    public double Opacity { get; set; } = 0.94;

    public double Scale { get; set; } = 1.0;

    public bool Compact { get; set; }

    public bool Locked { get; set; }

    public bool ShowExplanations { get; set; } = true;

    public bool ShowAlternatives { get; set; } = true;

    public bool ShowItemCoach { get; set; } = true;

    public bool ShowRuneAdvisor { get; set; } = true;

    public bool ShowMatchupCoach { get; set; } = true;

    public bool ShowMacroCoach { get; set; } = true;

    public bool AutoUpdate { get; set; } = true;

    public string Language { get; set; } = "ro";

    /// <summary>Toggles the overlay; matched against <see cref="Hotkeys"/> names (e.g. "F8", "Ctrl+Shift+G").</summary>
    public string Hotkey { get; set; } = "F8";

    /// <summary>When on, the overlay stays hidden until the hotkey is pressed.</summary>
    public bool StartHidden { get; set; }

    /// <summary>Last screen position, persisted across sessions; unset on first run.</summary>
    public int? X { get; set; }

    /// <summary>
    /// X and Y are copied through Normalized unchanged, with no clamping to any screen.
    /// </summary>
    public int? Y { get; set; }

    public static OverlayPreferences Defaults() => new();

    public OverlayPreferences Normalized()
    {
        // A null Language, as JSON null can produce, is treated as "ro". For example, " EN "
        // becomes "en" and "es" becomes "ro".
        string language = (Language ?? "ro").Trim().ToLowerInvariant();
        if (!SupportedLanguages.Contains(language))
        {
            language = "ro";
        }

        // Clamps Opacity to 0.55–1.0 and Scale to 0.8–1.35; for example, Opacity 0.3 becomes 0.55
        // and Scale 2 becomes 1.35. Hotkey is replaced by the Name that Hotkeys.Resolve returns.
        return new OverlayPreferences
        {
            Opacity = Math.Clamp(Opacity, 0.55, 1.0),
            Scale = Math.Clamp(Scale, 0.8, 1.35),
            Compact = Compact,
            Locked = Locked,
            ShowExplanations = ShowExplanations,
            ShowAlternatives = ShowAlternatives,
            ShowItemCoach = ShowItemCoach,
            ShowRuneAdvisor = ShowRuneAdvisor,
            ShowMatchupCoach = ShowMatchupCoach,
            ShowMacroCoach = ShowMacroCoach,
            AutoUpdate = AutoUpdate,
            Language = language,
            Hotkey = Hotkeys.Resolve(Hotkey).Name,
            StartHidden = StartHidden,
            X = X,
            Y = Y
        };
    }
}
