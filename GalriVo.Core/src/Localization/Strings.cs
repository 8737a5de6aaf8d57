/*
 * Resolves UI text by key from a JSON catalog embedded in the assembly, which is loaded once on
 * first lookup and maps each key to its text per language code. SetLanguage picks the active
 * language and sets the current culture. T looks the key up in the active language, then in
 * English, and otherwise returns the key itself. The active language is shared static state that
 * starts as "ro", and LanguageChanged fires only when it actually changes.
 */
using System.Globalization;
using System.Reflection;
using System.Text.Json;

namespace GalriVo.Core.Localization;

/// <summary>
/// Lightweight programmatic localization. Strings live in an embedded JSON catalog
/// (strings.json) keyed by a stable id, with one value per supported language.
/// </summary>
public static class Strings
{
    public static IReadOnlyList<string> SupportedLanguages { get; } = ["en", "ro", "fr", "de"];

    private const string FallbackLanguage = "en";

    private static readonly Lazy<IReadOnlyDictionary<string, IReadOnlyDictionary<string, string>>> Catalog =
        new(LoadCatalog);

    public static string CurrentLanguage => _language;
    private static string _language = "ro";

    /// <summary>Raised after the active language changes so the UI can refresh.</summary>
    public static event Action? LanguageChanged;

    /// <summary>Change the displayed language for the lifetime of the app process.</summary>
    public static void SetLanguage(string code)
    {
        // Null, blank or unsupported codes such as "es" all fall back to "en".
        var normalized = (code ?? "").Trim().ToLowerInvariant();
        var language = SupportedLanguages.Contains(normalized) ? normalized : FallbackLanguage;
        var culture = language switch
        {
            "ro" => "ro-RO",
            "fr" => "fr-FR",
            "de" => "de-DE",
            _ => "en-US"
        };
        // The culture is applied before the equality check, so it is set again even when the
        // language stays the same.
        var cultureInfo = CultureInfo.GetCultureInfo(culture);
        CultureInfo.CurrentCulture = cultureInfo;
        CultureInfo.CurrentUICulture = cultureInfo;

        if (_language == language)
        {
            return;
        }

        _language = language;
        LanguageChanged?.Invoke();
    }

    public static string T(string key)
    {
        // A missing key, or empty text in both the active and fallback languages, yields the key
        // itself, e.g. T("x") returns "x".
        if (Catalog.Value.TryGetValue(key, out var translations))
        {
            if (translations.TryGetValue(_language, out var value) && !string.IsNullOrEmpty(value))
            {
                return value;
            }

            if (translations.TryGetValue(FallbackLanguage, out var fallback) && !string.IsNullOrEmpty(fallback))
            {
                return fallback;
            }
        }

        return key;
    }

    /// <summary>
    /// Placeholders use the culture set by SetLanguage, so 1.5 formats as "1,5" under ro-RO.
    /// </summary>
    public static string T(string key, params object?[] args) =>
        string.Format(CultureInfo.CurrentCulture, T(key), args);

    private static IReadOnlyDictionary<string, IReadOnlyDictionary<string, string>> LoadCatalog()
    {
        var assembly = typeof(Strings).Assembly;
        // The first resource ending in strings.json is used, and with none every lookup returns
        // its key.
        var resourceName = assembly.GetManifestResourceNames()
            .FirstOrDefault(name => name.EndsWith("strings.json", StringComparison.OrdinalIgnoreCase));
        if (resourceName is null)
        {
            return new Dictionary<string, IReadOnlyDictionary<string, string>>();
        }

        using var stream = assembly.GetManifestResourceStream(resourceName)!;
        using var document = JsonDocument.Parse(stream);
        var result = new Dictionary<string, IReadOnlyDictionary<string, string>>();
        foreach (var property in document.RootElement.EnumerateObject())
        {
            var entries = new Dictionary<string, string>();
            foreach (var language in property.Value.EnumerateObject())
            {
                // JSON null becomes an empty string, which T treats as missing.
                entries[language.Name] = language.Value.GetString() ?? "";
            }

            // A key repeated in the JSON keeps its last entry.
            result[property.Name] = entries;
        }

        return result;
    }
}
