namespace GalriVo.Core;

/// <summary>
/// Curated draft pools per role, as Data Dragon display names in priority order. Flex picks are
/// listed under every role they are played in.
/// </summary>
public static class ChampionPools
{
    public static readonly IReadOnlyDictionary<string, IReadOnlyList<string>> ByRole = new Dictionary<string, IReadOnlyList<string>>
    {
        ["TOP"] = ["Darius", "Garen", "Malphite", "Ornn", "Sett", "Aatrox", "Camille", "Jax", "Fiora", "Gragas", "Pantheon"],
        ["JUNGLE"] = ["Lee Sin", "Vi", "Jarvan IV", "Amumu", "Sejuani", "Kha'Zix", "Xin Zhao", "Warwick", "Jax", "Gragas"],
        ["MID"] = ["Ahri", "Syndra", "Orianna", "Viktor", "Zed", "Yasuo", "Annie", "Veigar", "Lux", "Gragas", "Pantheon"],
        ["ADC"] = ["Jinx", "Caitlyn", "Ashe", "Kai'Sa", "Ezreal", "Miss Fortune", "Jhin", "Varus", "Vayne", "Lucian"],
        ["SUPPORT"] = ["Leona", "Thresh", "Nautilus", "Braum", "Lulu", "Janna", "Nami", "Morgana", "Lux", "Senna", "Pantheon"],
    };
}
