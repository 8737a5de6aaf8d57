using System.Linq;

namespace GalriVo.App.Overlay;

public sealed record HotkeyBinding(string Name, uint Modifiers, uint VirtualKey);

public static class Hotkeys
{
    private const uint MOD_ALT = 0x0001;
    private const uint MOD_CONTROL = 0x0002;
    private const uint MOD_SHIFT = 0x0004;

    // Each binding pairs the string accepted in settings with its Win32 constants.
    // A table instead of a switch keeps SupportedHotkeys (used by the settings
    // ComboBox) in sync with what Resolve actually accepts.
    private static readonly IReadOnlyDictionary<string, HotkeyBinding> Bindings = new Dictionary<string, HotkeyBinding>
    {
        ["ctrl+g"] = new("Ctrl+G", MOD_CONTROL, 0x47),
        ["ctrl+shift+g"] = new("Ctrl+Shift+G", MOD_CONTROL | MOD_SHIFT, 0x47),
        ["alt+g"] = new("Alt+G", MOD_ALT, 0x47),
        ["f8"] = new("F8", 0, 0x77),
        ["f9"] = new("F9", 0, 0x78),
    };

    /// <summary>
    /// Resolves the configured overlay hotkey. Missing or unknown values fall back to F8.
    /// </summary>
    public static HotkeyBinding Resolve(string? value) =>
        Bindings.GetValueOrDefault((value ?? "F8").Trim().ToLowerInvariant(), Bindings["f8"]);

    /// <summary>
    /// This order, F8 first, is the order the settings list shows; every key must exist in Bindings
    /// or initialisation throws.
    /// </summary>
    public static IReadOnlyList<string> SupportedHotkeys { get; } = new[] { "f8", "alt+g", "ctrl+shift+g", "ctrl+g" }
        .Select(key => Bindings[key].Name)
        .ToList();
}
