/*
 * Classify maps a champion and a lane position to a ClassicArchetype by checking rules in a fixed
 * priority order. It first applies name-and-position overrides, then support-only name sets and
 * stat rules. Next come the non-support name sets, then tag rules, and finally a comparison of the
 * magic and attack ratings. The static name sets are never written after initialization, and
 * Classify keeps no state between calls.
 */
using GalriVo.Core.Models;

namespace GalriVo.Core.ClassicItems;

public sealed class ClassicChampionClassifier
{
    /// <summary>
    /// The name sets are matched against champion.Name with the default HashSet comparer, so a
    /// match needs the exact spelling, case and punctuation.
    /// </summary>
    private static readonly HashSet<string> Enchanters = new()
    {
        "Janna", "Lulu", "Sona", "Soraka", "Karma"
    };

    private static readonly HashSet<string> TankSupports = new()
    {
        "Alistar", "Blitzcrank", "Leona", "Taric", "Nautilus"
    };

    private static readonly HashSet<string> ApSupports = new()
    {
        "Annie", "Lux", "Morgana", "Zyra", "Fiddlesticks"
    };

    private static readonly HashSet<string> AdCasterSupports = new()
    {
        "Pantheon", "Gangplank"
    };

    /// <summary>
    /// Cho'Gath and Singed are also in ApBruisers, but Tanks is checked first, so they become
    /// ApBruiser only in MID.
    /// </summary>
    private static readonly HashSet<string> Tanks = new()
    {
        "Amumu", "Cho'Gath", "Malphite", "Maokai", "Nunu", "Rammus",
        "Shen", "Singed", "Skarner", "Volibear"
    };

    private static readonly HashSet<string> ApBruisers = new()
    {
        "Cho'Gath", "Gragas", "Mordekaiser", "Rumble", "Singed", "Vladimir"
    };

    private static readonly HashSet<string> AdCasters = new()
    {
        "Corki", "Ezreal", "Gangplank", "Pantheon", "Urgot"
    };

    private static readonly HashSet<string> Hybrids = new()
    {
        "Jax", "Kayle", "Kog'Maw", "Teemo"
    };

    public ClassicArchetype Classify(RiotChampion champion, string position)
    {
        string normalizedPosition = ClassicItemRepository.NormalizePosition(position);
        string name = champion?.Name ?? "";
        // Tags are lowercased so the tag checks below ignore case. A null champion gives an empty
        // name, no tags and 5 for each stat, so only the stat fallbacks can apply.
        HashSet<string> tags = champion?.Tags.Select(t => t.ToLowerInvariant()).ToHashSet() ?? new HashSet<string>();
        int attack = champion?.Attack ?? 5;
        int defense = champion?.Defense ?? 5;
        int magic = champion?.Magic ?? 5;

        // These overrides run before every set lookup, so each listed name and position pairing
        // beats every later rule.
        if (name == "Master Yi" && normalizedPosition == "MID") return ClassicArchetype.ApMage;
        if (name == "Sion" && normalizedPosition == "MID") return ClassicArchetype.ApMage;
        if (name == "Tristana" && normalizedPosition == "MID") return ClassicArchetype.ApMage;
        if (name == "Alistar" && normalizedPosition == "TOP") return ClassicArchetype.AdBruiser;

        if (normalizedPosition == "SUPPORT")
        {
            if (Enchanters.Contains(name)) return ClassicArchetype.Enchanter;
            if (TankSupports.Contains(name)) return ClassicArchetype.TankSupport;
            if (ApSupports.Contains(name)) return ClassicArchetype.ApMage;
            if (AdCasterSupports.Contains(name)) return ClassicArchetype.AdCaster;
            // When no support set matches the name, defense 8 or more wins here even if the
            // champion is also tagged mage.
            if (tags.Contains("tank") || defense >= 8) return ClassicArchetype.TankSupport;
            if (tags.Contains("support") && !tags.Contains("mage")) return ClassicArchetype.Enchanter;
            if (tags.Contains("mage") || magic > attack) return ClassicArchetype.ApMage;
            return ClassicArchetype.AdCaster;
        }

        // Gangplank and Pantheon are also in AdCasterSupports, so they classify as AdCaster in
        // every position.
        if (AdCasters.Contains(name)) return ClassicArchetype.AdCaster;
        if (Hybrids.Contains(name)) return ClassicArchetype.Hybrid;
        if (Tanks.Contains(name) && normalizedPosition != "MID") return ClassicArchetype.Tank;
        if (ApBruisers.Contains(name)) return ClassicArchetype.ApBruiser;
        // Any champion not caught by a name set gets Marksman in ADC, whatever its tags.
        if (normalizedPosition == "ADC") return ClassicArchetype.Marksman;

        if (tags.Contains("assassin"))
        {
            // Ties go to AD: attack 5 and magic 5 give AdAssassin.
            return magic <= attack ? ClassicArchetype.AdAssassin : ClassicArchetype.ApAssassin;
        }

        if (tags.Contains("marksman")) return ClassicArchetype.Marksman;
        if (tags.Contains("tank") && defense >= 7) return ClassicArchetype.Tank;
        if (tags.Contains("fighter"))
        {
            // Fighters lean AD by one point: attack 4 with magic 5 gives AdBruiser, and magic 6
            // gives ApBruiser.
            return magic <= attack + 1 ? ClassicArchetype.AdBruiser : ClassicArchetype.ApBruiser;
        }
        if (tags.Contains("mage")) return ClassicArchetype.ApMage;

        // Only a gap larger than 2 decides: magic 8 with attack 5 gives ApMage, while magic 7 with
        // attack 5 falls through to Hybrid.
        if (magic > attack + 2) return ClassicArchetype.ApMage;
        if (attack > magic + 2) return ClassicArchetype.AdBruiser;
        return ClassicArchetype.Hybrid;
    }
}
