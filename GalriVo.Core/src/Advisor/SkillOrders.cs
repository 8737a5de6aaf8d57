/*
 * Holds a hard-coded table of skill plans per champion and role, and resolves which plan applies
 * to a champion and position. Plan builds each entry from slash-separated strings. The table is
 * indexed once into ByKey by lower-cased name and role. GetSkillPlan tries an exact role match,
 * then the champion's ANY row, then a generic preset.
 */
using GalriVo.Core.ItemEngine;

namespace GalriVo.Core.Advisor;

/// <summary>
/// Ordini preferate de sloturi pentru cele mai întâlnite campioni pe poziție.
///
/// Opening = primele puncte de skill. Advisor-ul forțează R
/// la 6/11/16, apoi urmează priority pentru Q/W/E.
/// </summary>
public static class SkillOrders
{
    /// <summary>
    /// Priority must split into at least three parts, since only p[0] to p[2] are read and fewer
    /// would throw. Opening keeps every part, so its length sets how many early points it covers.
    /// Role defaults to ANY, the row GetSkillPlan falls back to.
    /// </summary>
    private static SkillPlan Plan(string champion, string priority, string opening,
        string role = "ANY", string note = "")
    {
        var p = priority.Split('/');
        return new SkillPlan(champion, role, (p[0], p[1], p[2]),
            opening.Split('/'), note);
    }

    /// <summary>
    /// A champion may appear more than once as long as each row has a different role; for example,
    /// Malphite has TOP and MID rows but no ANY row.
    /// </summary>
    private static readonly SkillPlan[] Plans =
    [
        Plan("Alistar", "Q/W/E", "Q/W/E", "SUPPORT", ""),
Plan("Amumu", "E/Q/W", "W/Q/E", "JUNGLE", ""),
Plan("Anivia", "E/Q/W", "Q/E/W", "ANY", ""),
Plan("Annie", "Q/W/E", "Q/W/E", "ANY", ""),
Plan("Ashe", "W/Q/E", "W/Q/E", "ANY", ""),
Plan("Blitzcrank", "Q/W/E", "Q/E/W", "SUPPORT", ""),
Plan("Cho'Gath", "E/W/Q", "E/Q/W", "TOP", "Lane tank: E pentru trade și waveclear."),
Plan("Cho'Gath", "W/E/Q", "E/Q/W", "SUPPORT", ""),
Plan("Corki", "Q/E/W", "Q/E/W", "ANY", ""),
Plan("Dr. Mundo", "Q/E/W", "Q/E/W", "ANY", ""),
Plan("Evelynn", "Q/E/W", "Q/E/W", "ANY", ""),
Plan("Fiddlesticks", "W/E/Q", "W/E/Q", "JUNGLE", ""),
Plan("Fiddlesticks", "E/Q/W", "E/Q/W", "SUPPORT", ""),
Plan("Gangplank", "Q/E/W", "Q/E/W", "ANY", ""),
Plan("Heimerdinger", "Q/W/E", "Q/W/E", "ANY", ""),
Plan("Janna", "E/W/Q", "W/E/Q", "SUPPORT", ""),
Plan("Jax", "W/Q/E", "E/W/Q", "ANY", ""),
Plan("Karthus", "Q/E/W", "Q/E/W", "ANY", ""),
Plan("Kassadin", "Q/E/W", "Q/W/E", "ANY", ""),
Plan("Katarina", "Q/E/W", "Q/E/W", "ANY", ""),
Plan("Kayle", "E/Q/W", "E/Q/W", "ANY", ""),
Plan("Malphite", "E/Q/W", "Q/E/W", "TOP", "Tank: E este bun contra auto-attacks; Q rămâne alternativa de poke."),
Plan("Malphite", "Q/E/W", "Q/E/W", "MID", ""),
Plan("Master Yi", "Q/E/W", "Q/E/W", "ANY", ""),
Plan("Morgana", "W/Q/E", "W/Q/E", "MID", ""),
Plan("Morgana", "Q/E/W", "Q/E/W", "SUPPORT", ""),
Plan("Nasus", "Q/E/W", "Q/E/W", "ANY", ""),
Plan("Nunu & Willump", "Q/E/W", "Q/E/W", "JUNGLE", ""),
Plan("Rammus", "E/W/Q", "W/Q/E", "JUNGLE", ""),
Plan("Ryze", "Q/W/E", "Q/W/E", "ANY", ""),
Plan("Shaco", "E/W/Q", "W/E/Q", "JUNGLE", ""),
Plan("Singed", "Q/E/W", "Q/E/W", "ANY", ""),
Plan("Sion", "W/Q/E", "W/Q/E", "MID", "Preset orientat spre vechiul Sion AP."),
Plan("Sivir", "Q/W/E", "Q/W/E", "ANY", ""),
Plan("Soraka", "W/E/Q", "Q/W/E", "SUPPORT", ""),
Plan("Taric", "W/Q/E", "E/W/Q", "SUPPORT", ""),
Plan("Teemo", "E/Q/W", "E/Q/W", "ANY", ""),
Plan("Tristana", "E/Q/W", "E/Q/W", "ANY", ""),
Plan("Tryndamere", "Q/E/W", "E/Q/W", "ANY", ""),
Plan("Twisted Fate", "Q/W/E", "W/Q/E", "ANY", ""),
Plan("Twitch", "E/Q/W", "E/Q/W", "ANY", ""),
Plan("Veigar", "Q/W/E", "Q/E/W", "ANY", ""),
Plan("Warwick", "Q/W/E", "Q/W/E", "ANY", ""),
Plan("Zilean", "Q/W/E", "Q/W/E", "SUPPORT", ""),
Plan("Aatrox", "E/W/Q", "E/Q/W", "ANY", ""),
Plan("Ahri", "Q/W/E", "Q/E/W", "ANY", ""),
Plan("Akali", "Q/E/W", "Q/E/W", "ANY", ""),
Plan("Caitlyn", "Q/W/E", "Q/W/E", "ANY", ""),
Plan("Darius", "Q/E/W", "W/Q/E", "ANY", ""),
Plan("Diana", "Q/W/E", "Q/W/E", "ANY", ""),
Plan("Draven", "Q/W/E", "Q/W/E", "ANY", ""),
Plan("Elise", "Q/W/E", "W/Q/E", "JUNGLE", ""),
Plan("Ezreal", "Q/E/W", "Q/E/W", "ANY", ""),
Plan("Fiora", "W/E/Q", "W/Q/E", "ANY", ""),
Plan("Graves", "Q/E/W", "Q/E/W", "ANY", ""),
Plan("Jarvan IV", "Q/E/W", "E/Q/W", "JUNGLE", ""),
Plan("Jayce", "Q/W/E", "Q/W/E", "ANY", ""),
Plan("Kennen", "Q/W/E", "Q/W/E", "ANY", ""),
Plan("Lee Sin", "Q/W/E", "Q/W/E", "JUNGLE", ""),
Plan("Leona", "W/E/Q", "E/Q/W", "SUPPORT", ""),
Plan("Lulu", "E/W/Q", "E/Q/W", "SUPPORT", ""),
Plan("Lux", "E/Q/W", "E/Q/W", "ANY", ""),
Plan("Maokai", "Q/W/E", "Q/W/E", "ANY", ""),
Plan("Miss Fortune", "Q/W/E", "Q/W/E", "ANY", ""),
Plan("Nocturne", "Q/E/W", "Q/W/E", "JUNGLE", ""),
Plan("Olaf", "Q/E/W", "Q/E/W", "ANY", ""),
Plan("Orianna", "Q/W/E", "Q/W/E", "ANY", ""),
Plan("Pantheon", "Q/E/W", "Q/W/E", "TOP", ""),
Plan("Pantheon", "Q/E/W", "Q/W/E", "SUPPORT", "Agresiv: Q pentru poke, W pentru engage, apoi E."),
Plan("Renekton", "Q/E/W", "Q/E/W", "ANY", ""),
Plan("Riven", "Q/E/W", "Q/E/W", "ANY", ""),
Plan("Rumble", "Q/E/W", "Q/E/W", "ANY", ""),
Plan("Shen", "Q/E/W", "Q/E/W", "ANY", ""),
Plan("Swain", "E/Q/W", "E/Q/W", "ANY", ""),
Plan("Syndra", "Q/E/W", "Q/E/W", "ANY", ""),
Plan("Thresh", "E/Q/W", "E/Q/W", "SUPPORT", ""),
Plan("Vayne", "W/Q/E", "Q/W/E", "ANY", ""),
Plan("Vladimir", "Q/E/W", "Q/E/W", "ANY", ""),
Plan("Volibear", "W/Q/E", "W/Q/E", "ANY", ""),
Plan("Xin Zhao", "W/E/Q", "E/W/Q", "JUNGLE", ""),
Plan("Zac", "W/E/Q", "W/E/Q", "JUNGLE", ""),
Plan("Zed", "Q/E/W", "Q/E/W", "ANY", ""),
Plan("Ziggs", "Q/E/W", "Q/E/W", "ANY", "")
    ];

    /// <summary>
    /// Built when the class is first used; a repeated name and role pair would make ToDictionary
    /// throw and the type fail to initialize. Only the name is lower-cased, so a looked-up role
    /// must match the table's upper-case spelling exactly.
    /// </summary>
    private static readonly Dictionary<(string Champion, string Role), SkillPlan> ByKey = Plans.ToDictionary(
        plan => (plan.ChampionName.ToLowerInvariant(), plan.Role),
        plan => plan);

    public static SkillPlan GetSkillPlan(string championName, string position)
    {
        var role = RoleProfiles.NormalizePosition(position);
        var key = championName.ToLowerInvariant();
        // An exact role row wins, so Cho'Gath as SUPPORT gets the W/E/Q priority rather than the
        // TOP plan.
        if (ByKey.TryGetValue((key, role), out var exact))
            return exact;

        // This step only finds champions that have an ANY row; Malphite as JUNGLE matches neither
        // lookup and falls through to the preset.
        if (ByKey.TryGetValue((key, "ANY"), out var any))
            return any;

        // The generic preset keeps the caller's spelling of the name and the normalized role, and
        // only supports get the Q/E/W opening.
        return new SkillPlan(championName, role, ("Q", "W", "E"),
            role == "SUPPORT" ? ["Q", "E", "W"] : ["Q", "W", "E"],
            "Preset generic; poate fi rafinat după un test real cu acest campion.");
    }
}
