/*
 * Maps raw lane names to canonical roles and supplies fixed archetype overrides for champions
 * played as support. NormalizePosition makes the position canonical. PositionArchetypeOverride
 * then looks up the champion name and the normalized position in a table built once from the
 * static name lists.
 */
namespace GalriVo.Core.ItemEngine;

public static class RoleProfiles
{
    /// <summary>
    /// This returns null for any position other than SUPPORT, because only SUPPORT keys exist.
    /// Names match case-sensitively: ("Senna", "utility") gives Marksman, but ("senna", "utility")
    /// gives null.
    /// </summary>
    public static ChampionArchetype? PositionArchetypeOverride(string championName, string position) =>
        PositionArchetypeOverrides.TryGetValue((championName, NormalizePosition(position)), out var archetype) ? archetype : null;

    public static string NormalizePosition(string position)
    {
        var normalized = (position ?? "").Trim().ToUpperInvariant();
        // Null and blank input become UNKNOWN, and unrecognized positions pass through uppercased;
        // for example " bottom " gives ADC and "jg" gives JG.
        return RoleAliases.TryGetValue(normalized, out var canonical) ? canonical : (normalized.Length > 0 ? normalized : "UNKNOWN");
    }

    private static readonly IReadOnlyDictionary<string, string> RoleAliases = new Dictionary<string, string>
    {
        ["TOP"] = "TOP",
        ["JUNGLE"] = "JUNGLE",
        ["MIDDLE"] = "MID",
        ["MID"] = "MID",
        ["BOTTOM"] = "ADC",
        ["ADC"] = "ADC",
        ["UTILITY"] = "SUPPORT",
        ["SUPPORT"] = "SUPPORT",
        ["NONE"] = "UNKNOWN",
        ["UNKNOWN"] = "UNKNOWN",
        [""] = "UNKNOWN"
    };

    private static readonly string[] EnchanterSupports =
    [
        "Bard", "Janna", "Karma", "Lulu", "Milio", "Nami", "Renata Glasc", "Seraphine", "Sona", "Soraka", "Taric", "Yuumi"
    ];

    private static readonly string[] TankSupports =
    [
        "Alistar", "Blitzcrank", "Braum", "Leona", "Maokai", "Nautilus", "Poppy", "Rakan", "Rell", "Tahm Kench", "Thresh"
    ];

    private static readonly string[] ApSupports =
    [
        "Brand", "Heimerdinger", "Lux", "Morgana", "Neeko", "Swain", "Vel'Koz", "Xerath", "Zyra"
    ];

    private static readonly string[] AdAssassinSupports = ["Pantheon", "Pyke"];
    private static readonly string[] MarksmanSupports = ["Senna"];
    private static readonly string[] AdCasterSupports = ["Ashe"];

    /// <summary>
    /// Static initializers run in textual order, so this must stay below the name arrays that
    /// BuildOverrides reads, or those arrays would still be null.
    /// </summary>
    private static readonly IReadOnlyDictionary<(string Champion, string Position), ChampionArchetype> PositionArchetypeOverrides = BuildOverrides();

    private static Dictionary<(string Champion, string Position), ChampionArchetype> BuildOverrides()
    {
        var result = new Dictionary<(string, string), ChampionArchetype>();

        void AddAll(IEnumerable<string> names, ChampionArchetype archetype)
        {
            foreach (var name in names)
            {
                // Because this uses indexer assignment, a name listed twice keeps the archetype
                // from the last AddAll call.
                result[(name, "SUPPORT")] = archetype;
            }
        }

        AddAll(EnchanterSupports, ChampionArchetype.Enchanter);
        AddAll(TankSupports, ChampionArchetype.TankSupport);
        AddAll(ApSupports, ChampionArchetype.ApMage);
        AddAll(AdAssassinSupports, ChampionArchetype.AdAssassin);
        AddAll(MarksmanSupports, ChampionArchetype.Marksman);
        AddAll(AdCasterSupports, ChampionArchetype.AdCaster);

        return result;
    }
}
