/*
 * Loads champion counter and synergy scores, plus optional JSON overrides, from a knowledge folder
 * into read-only dictionaries. Default loads once, lazily, from the Knowledge folder under the
 * application base directory. Load can read any other folder and builds a fresh instance each
 * time. All maps are filled at load time, and the instance exposes no way to change them.
 */
using System.Text.Json;

namespace GalriVo.Core.Knowledge;

public sealed class KnowledgeBase
{
    /// <summary>
    /// With the default Lazy&lt;T&gt; mode, concurrent first accesses run Load once. An exception
    /// from Load is cached and rethrown on every later access.
    /// </summary>
    private static readonly Lazy<KnowledgeBase> LazyDefault = new(() => Load());
    public static KnowledgeBase Default => LazyDefault.Value;

    public IReadOnlyDictionary<string, IReadOnlyDictionary<string, int>> Counters { get; }
    public IReadOnlyDictionary<string, IReadOnlyDictionary<string, int>> Synergies { get; }
    public IReadOnlyDictionary<string, JsonElement> Overrides { get; }

    private KnowledgeBase(
        IReadOnlyDictionary<string, IReadOnlyDictionary<string, int>> counters,
        IReadOnlyDictionary<string, IReadOnlyDictionary<string, int>> synergies,
        IReadOnlyDictionary<string, JsonElement> overrides)
    {
        Counters = counters;
        Synergies = synergies;
        Overrides = overrides;
    }

    public static KnowledgeBase Load(string? knowledgeFolder = null)
    {
        var folder = knowledgeFolder ?? Path.Combine(AppContext.BaseDirectory, "Knowledge");
        // This file is required: a missing file, invalid JSON, or a missing counters or synergies
        // property throws.
        using var doc = JsonDocument.Parse(File.ReadAllText(Path.Combine(folder, "counters_synergies.json")));
        var counters = ReadNestedIntMap(doc.RootElement.GetProperty("counters"));
        var synergies = ReadNestedIntMap(doc.RootElement.GetProperty("synergies"));

        var overridesPath = Path.Combine(folder, "overrides.json");
        // Override keys compare case-insensitively, unlike the counter and synergy maps, which use
        // the default comparer. If a key repeats, its last value wins.
        var overrides = new Dictionary<string, JsonElement>(StringComparer.OrdinalIgnoreCase);
        if (File.Exists(overridesPath))
        {
            using var ov = JsonDocument.Parse(File.ReadAllText(overridesPath));
            // Clone detaches each value from ov, which is disposed when this block ends; without
            // it, the stored elements could no longer be read.
            foreach (var p in ov.RootElement.EnumerateObject())
                overrides[p.Name] = p.Value.Clone();
        }

        return new KnowledgeBase(counters, synergies, overrides);
    }

    private static IReadOnlyDictionary<string, IReadOnlyDictionary<string, int>> ReadNestedIntMap(JsonElement element)
    {
        var result = new Dictionary<string, IReadOnlyDictionary<string, int>>();
        foreach (var p in element.EnumerateObject())
        {
            var inner = new Dictionary<string, int>();
            // GetInt32 throws for non-integer or out-of-range values. A repeated inner key keeps
            // its last value.
            foreach (var q in p.Value.EnumerateObject())
                inner[q.Name] = q.Value.GetInt32();
            result[p.Name] = inner;
        }
        return result;
    }
}
