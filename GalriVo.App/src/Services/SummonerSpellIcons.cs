using System.Collections.Generic;

namespace GalriVo.App.Services;

/// <summary>
/// Riot's fixed summoner-spell icon art, addressed by semantic spell names ("Flash", "Ignite",
/// "Heal", ...) rather than Data Dragon numeric spell IDs.
/// </summary>
public static class SummonerSpellIcons
{
    /// <summary>
    /// Every name here must also be a key in FileByName; otherwise RemoteUrl returns "" and the
    /// spell gets no icon.
    /// </summary>
    public static readonly IReadOnlyList<string> Names =
        ["Flash", "Ignite", "Teleport", "Heal", "Exhaust", "Cleanse", "Barrier", "Smite", "Ghost"];

    /// <summary>
    /// Several file names differ from the spell names (Ignite is SummonerDot.png), so the mapping
    /// is explicit.
    /// </summary>
    private static readonly Dictionary<string, string> FileByName = new(StringComparer.OrdinalIgnoreCase)
    {
        ["Flash"] = "SummonerFlash.png",
        ["Ignite"] = "SummonerDot.png",
        ["Teleport"] = "SummonerTeleport.png",
        ["Heal"] = "SummonerHeal.png",
        ["Exhaust"] = "SummonerExhaust.png",
        ["Cleanse"] = "SummonerBoost.png",
        ["Barrier"] = "SummonerBarrier.png",
        ["Smite"] = "SummonerSmite.png",
        ["Ghost"] = "SummonerHaste.png",
    };

    /// <summary>Resolved to the given game patch through Riot's versioned asset path.
    /// Empty when the patch version is empty or the spell is unknown.</summary>
    public static string RemoteUrl(string spellName, string patchVersion)
    {
        if (patchVersion.Length == 0 || !FileByName.TryGetValue(spellName, out var file)) return "";
        // Escaping keeps the patch a single path segment; "14.1.1" passes through unchanged, while
        // a "/" would become %2F.
        return $"https://ddragon.leagueoflegends.com/cdn/{Uri.EscapeDataString(patchVersion)}/img/spell/{file}";
    }
}
