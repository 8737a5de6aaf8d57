/*
 * Keeps the rune names found in a client JSON payload, keyed by a loose form of each name, and
 * maps preset candidates onto the client's spelling. Sync walks the payload recursively, gathering
 * the string "name" property of every object. It replaces the catalog only if it found something.
 * Choose returns the first candidate known to the client, either directly or through the alias
 * table. Before any successful sync, Choose returns the first candidate unchanged and IsAvailable
 * accepts any name.
 */
using System.Text;
using System.Text.Json;

namespace GalriVo.Core.Runes;

public sealed class RuneCatalog
{
    /// <summary>
    /// Looked up with a candidate's normalized key, with values tried in order. For example,
    /// "Legend: Tenacity" normalizes to "legend tenacity" and resolves to Legend: Haste if listed,
    /// else Legend: Alacrity.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, string[]> AliasCandidates = new Dictionary<string, string[]>
    {
        ["phase rush"] = ["Stormraider's Surge"],
        ["stormraiders surge"] = ["Stormraider's Surge"],
        ["stormraider's surge"] = ["Stormraider's Surge"],
        ["legend tenacity"] = ["Legend: Haste", "Legend: Alacrity"]
    };

    /// <summary>
    /// Key is Normalize(name) and value is the trimmed name as the client wrote it. When two names
    /// normalize alike, the later one in payload order wins.
    /// </summary>
    private Dictionary<string, string> _namesByKey = new();
    public bool Validated => _namesByKey.Count > 0;
    public IReadOnlyList<string> Names => _namesByKey.Values.OrderBy(v => v, StringComparer.Ordinal).ToList();

    public int Sync(JsonElement payload)
    {
        // A fresh dictionary, so a payload without names leaves the previous catalog in place.
        var names = new Dictionary<string, string>();
        CollectNames(payload, names);
        if (names.Count > 0)
            _namesByKey = names;
        return names.Count;
    }

    public bool IsAvailable(string name) => !Validated || _namesByKey.ContainsKey(Normalize(name));

    public string Choose(IEnumerable<string> candidates)
    {
        // Trimmed and blank entries dropped, order kept: earlier candidates take priority.
        var orderedCandidates = candidates
            .Select(c => c.Trim())
            .Where(c => c.Length > 0)
            .ToList();
        if (orderedCandidates.Count == 0)
            throw new ArgumentException(Localization.Strings.T("runeCatalog.emptyCandidateList"));
        if (!Validated)
            return orderedCandidates[0];

        // Within a candidate an exact match beats its aliases, and any hit for an earlier
        // candidate beats every later one.
        foreach (var candidate in orderedCandidates)
        {
            var key = Normalize(candidate);
            if (_namesByKey.TryGetValue(key, out var exact))
                return exact;

            if (AliasCandidates.TryGetValue(key, out var aliases))
            {
                foreach (var alias in aliases)
                {
                    if (_namesByKey.TryGetValue(Normalize(alias), out var aliasName))
                        return aliasName;
                }
            }
        }

        // No candidate is known to the client, yet the page still gets a name: the first
        // candidate.
        return orderedCandidates[0];
    }

    private static void CollectNames(JsonElement value, Dictionary<string, string> result)
    {
        switch (value.ValueKind)
        {
            case JsonValueKind.Object:
                if (value.TryGetProperty("name", out var name) && name.ValueKind == JsonValueKind.String)
                {
                    var actualName = name.GetString()?.Trim();
                    if (!string.IsNullOrEmpty(actualName))
                        result[Normalize(actualName)] = actualName;
                }

                // Children are walked after the object's own name is stored, so a nested object
                // with the same normalized name overwrites it.
                foreach (var property in value.EnumerateObject())
                    CollectNames(property.Value, result);
                break;
            case JsonValueKind.Array:
                foreach (var child in value.EnumerateArray())
                    CollectNames(child, result);
                break;
        }
    }

    private static string Normalize(string value)
    {
        // FormKD splits accented letters into a base letter plus a mark. Curly quotes and
        // backticks become apostrophes, and these, like any character outside a-z and 0-9,
        // collapse into single spaces. For example, "Legend:  Haste" becomes "legend haste".
        var normalized = value.Normalize(NormalizationForm.FormKD)
            .Replace('’', '\'')
            .Replace('`', '\'');
        var result = new StringBuilder();
        var lastWasSeparator = false;
        foreach (var character in normalized.ToLowerInvariant())
        {
            if (character is >= 'a' and <= 'z' or >= '0' and <= '9')
            {
                result.Append(character);
                lastWasSeparator = false;
            }
            else if (!lastWasSeparator && result.Length > 0)
            {
                result.Append(' ');
                lastWasSeparator = true;
            }
        }

        // The Length check keeps leading separators out, and TrimEnd drops a trailing one.
        return result.ToString().TrimEnd();
    }
}
