/*
 * Reads and writes OverlayPreferences as JSON. Load tries settings.json first, then the older
 * overlay_settings.json. When neither exists, it builds defaults and applies a one-shot language
 * taken from an installer marker file. Every successfully parsed file passes through Normalized.
 * Save normalizes and then writes through a temporary file and a move, and Reset writes the
 * defaults.
 */
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using GalriVo.Core;

namespace GalriVo.App.Overlay;

public sealed class OverlaySettingsStore
{
    /// <summary>
    /// With Never, null values such as an unset X or Y are written explicitly, not omitted.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true,
        DefaultIgnoreCondition = JsonIgnoreCondition.Never
    };

    public string Path { get; }

    public OverlaySettingsStore(string? path = null)
    {
        Path = path ?? DefaultPath();
    }

    public static string DefaultPath() => AppPaths.In("settings.json");

    public static string LegacyPath() => AppPaths.In("overlay_settings.json");

    private static string InstallLanguageMarkerPath() => AppPaths.In("install_language.txt");

    /// <summary>A non-default installer language fills in only a default (Romanian) preferences file.</summary>
    private static OverlayPreferences ApplyInstallLanguageHint(OverlayPreferences preferences)
    {
        string marker = InstallLanguageMarkerPath();
        if (!File.Exists(marker))
        {
            return preferences;
        }

        // Reading the marker is best effort. An empty or whitespace-only marker leaves the
        // language unchanged.
        try
        {
            string requested = File.ReadAllText(marker).Trim();
            if (requested.Length > 0)
            {
                preferences.Language = requested;
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
        }
        finally
        {
            // The marker is deleted whether or not it could be read, so it affects at most one
            // Load, and only when no settings file exists yet.
            try
            {
                File.Delete(marker);
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
            }
        }

        // Normalizing makes an unsupported code in the marker fall back to "ro".
        return preferences.Normalized();
    }

    public OverlayPreferences Load()
    {
        string path = Path;
        if (!File.Exists(path))
        {
            string legacyPath = LegacyPath();
            // The legacy file is only read here. Save writes to Path, so the legacy file is left
            // unused once settings are saved.
            if (File.Exists(legacyPath))
            {
                path = legacyPath;
            }
            else
            {
                return ApplyInstallLanguageHint(OverlayPreferences.Defaults());
            }
        }

        try
        {
            // A JSON literal null deserializes to null and yields defaults. These fallback
            // defaults, like the error path below, skip the install-language hint.
            return JsonSerializer.Deserialize<OverlayPreferences>(File.ReadAllText(path), JsonOptions)?.Normalized()
                   ?? OverlayPreferences.Defaults();
        }
        catch (Exception ex) when (ex is IOException or JsonException)
        {
            return OverlayPreferences.Defaults();
        }
    }

    public void Save(OverlayPreferences preferences)
    {
        OverlayPreferences normalized = preferences.Normalized();
        Directory.CreateDirectory(System.IO.Path.GetDirectoryName(Path)!);
        var temp = $"{Path}.tmp";
        File.WriteAllText(temp, JsonSerializer.Serialize(normalized, JsonOptions));
        File.Move(temp, Path, overwrite: true);
    }

    public OverlayPreferences Reset()
    {
        var defaults = OverlayPreferences.Defaults();
        // Saves defaults without consulting the install-language marker.
        Save(defaults);
        return defaults;
    }
}
