/*
 * Turns the live state of the enemy team into threat scores between 0 and 1. The scores cover the
 * physical and magic damage split plus healing, crit, attack speed, tankiness, burst and
 * crowd-control pressure, and the result also names the highest-weighted enemy. Each enemy
 * contributes in proportion to a weight from PlayerThreatWeight, which is based on score, level
 * and creep score. Per-champion amounts come from ChampionProfileRepository profiles and the fixed
 * tables below. Items an enemy holds add more once ClassicItemRepository.GetItem recognizes them.
 */
using GalriVo.Core.LiveGame;
using GalriVo.Core.Models;

namespace GalriVo.Core.ClassicItems;

public sealed class ClassicThreatAnalyzer
{
    /// <summary>
    /// Keys are matched exactly and case-sensitively against LivePlayerSummary.ChampionName, and a
    /// champion missing from a table adds 0 to that metric. The same applies to every table below.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, double> HealingWeights = new Dictionary<string, double>
    {
        ["Dr. Mundo"] = 1.0,
        ["Fiora"] = 0.45,
        ["Olaf"] = 0.5,
        ["Renekton"] = 0.35,
        ["Soraka"] = 1.2,
        ["Swain"] = 0.75,
        ["Vladimir"] = 1.0,
        ["Warwick"] = 0.9,
        ["Volibear"] = 0.55,
    };

    private static readonly IReadOnlyDictionary<string, double> CritWeights = new Dictionary<string, double>
    {
        ["Ashe"] = 0.35,
        ["Caitlyn"] = 0.45,
        ["Draven"] = 0.45,
        ["Gangplank"] = 0.65,
        ["Jinx"] = 0.45,
        ["Miss Fortune"] = 0.40,
        ["Tristana"] = 0.45,
        ["Tryndamere"] = 0.80,
        ["Twitch"] = 0.40,
    };

    private static readonly IReadOnlyDictionary<string, double> AttackSpeedWeights = new Dictionary<string, double>
    {
        ["Jax"] = 0.55,
        ["Jinx"] = 0.55,
        ["Kayle"] = 0.7,
        ["Kog'Maw"] = 0.9,
        ["Master Yi"] = 0.9,
        ["Tristana"] = 0.55,
        ["Tryndamere"] = 0.65,
        ["Twitch"] = 0.65,
        ["Vayne"] = 0.85,
        ["Warwick"] = 0.55,
    };

    private static readonly IReadOnlyDictionary<string, double> BurstWeights = new Dictionary<string, double>
    {
        ["Annie"] = 0.95,
        ["Brand"] = 0.7,
        ["Diana"] = 0.75,
        ["Evelynn"] = 0.9,
        ["Fiddlesticks"] = 0.7,
        ["Kassadin"] = 0.85,
        ["Katarina"] = 0.75,
        ["LeBlanc"] = 0.95,
        ["Malzahar"] = 0.65,
        ["Sion"] = 0.7,
        ["Veigar"] = 0.9,
    };

    private static readonly IReadOnlyDictionary<string, double> CcWeights = new Dictionary<string, double>
    {
        ["Alistar"] = 0.9,
        ["Amumu"] = 1.0,
        ["Annie"] = 0.65,
        ["Blitzcrank"] = 0.75,
        ["Cho'Gath"] = 0.6,
        ["Fiddlesticks"] = 0.8,
        ["Janna"] = 0.55,
        ["Leona"] = 1.0,
        ["Malphite"] = 0.7,
        ["Morgana"] = 0.85,
        ["Nautilus"] = 1.0,
        ["Rammus"] = 0.85,
        ["Sion"] = 0.75,
        ["Taric"] = 0.65,
    };

    private readonly ChampionProfileRepository _profiles;
    private readonly ClassicItemRepository _repository;

    public ClassicThreatAnalyzer(ChampionProfileRepository profiles, ClassicItemRepository repository)
    {
        _profiles = profiles;
        _repository = repository;
    }

    public ClassicThreatAnalysis Analyze(IReadOnlyList<LivePlayerSummary> enemies)
    {
        double physical = 0;
        double magic = 0;
        double weightSum = 0;
        double healing = 0;
        double crit = 0;
        double attackSpeed = 0;
        double tank = 0;
        double burst = 0;
        double cc = 0;
        string? primary = null;
        double primaryWeight = 0;

        foreach (LivePlayerSummary enemy in enemies)
        {
            double weight = PlayerThreatWeight(enemy);
            weightSum += weight;
            // The strict comparison keeps the earlier enemy on ties. With no enemies, primary
            // stays null and its weight stays 0.
            if (weight > primaryWeight)
            {
                primaryWeight = weight;
                primary = enemy.ChampionName;
            }

            ChampionProfile? profile = _profiles.GetByName(enemy.ChampionName);
            // Without a profile, an enemy counts as 5 physical and 5 magic, which gives an even
            // split.
            double champPhysical = profile?.PhysicalDamage ?? 5.0;
            double champMagic = profile?.MagicDamage ?? 5.0;
            tank += (profile?.Frontline ?? 0) / 10.0 * weight;
            // Profile crowd control is scaled by 0.55 here, and the table value below is then
            // added on top.
            cc += (profile?.CrowdControl ?? 0) / 10.0 * 0.55 * weight;

            healing += HealingWeights.GetValueOrDefault(enemy.ChampionName, 0) * weight;
            crit += CritWeights.GetValueOrDefault(enemy.ChampionName, 0) * weight;
            attackSpeed += AttackSpeedWeights.GetValueOrDefault(enemy.ChampionName, 0) * weight;
            burst += BurstWeights.GetValueOrDefault(enemy.ChampionName, 0) * weight;
            cc += CcWeights.GetValueOrDefault(enemy.ChampionName, 0) * weight;

            foreach (LiveItemSummary liveItem in enemy.Items)
            {
                ClassicItemDefinition? item = _repository.GetItem(liveItem.Name);
                if (item is null)
                {
                    continue;
                }
                if (item.Roles.Contains(ClassicItemRole.PhysicalOffense))
                {
                    // Offense items raise the champion's own damage value by 0.5, and that value
                    // is weighted only at the end of the loop. The other roles add amounts that
                    // are already weighted.
                    champPhysical += 0.5;
                }
                if (item.Roles.Contains(ClassicItemRole.MagicOffense))
                {
                    champMagic += 0.5;
                }
                if (item.Roles.Contains(ClassicItemRole.Sustain))
                {
                    healing += 0.5 * weight;
                }
                if (item.Roles.Contains(ClassicItemRole.CriticalStrike))
                {
                    crit += 0.55 * weight;
                }
                if (item.Roles.Contains(ClassicItemRole.AttackSpeed))
                {
                    attackSpeed += 0.5 * weight;
                }
                if (item.Roles.Contains(ClassicItemRole.Health))
                {
                    tank += 0.14 * weight;
                }
                if (item.Roles.Contains(ClassicItemRole.Armor) || item.Roles.Contains(ClassicItemRole.MagicResist))
                {
                    tank += 0.08 * weight;
                }
                if (item.Roles.Contains(ClassicItemRole.ArmorPenetration) || item.Roles.Contains(ClassicItemRole.MagicPenetration))
                {
                    burst += 0.15 * weight;
                }
            }

            physical += champPhysical * weight;
            magic += champMagic * weight;
        }

        double total = physical + magic;
        // With no enemies the total is 0, and both shares fall back to 0.5.
        double physicalShare = total <= 0 ? 0.5 : physical / total;
        double magicShare = total <= 0 ? 0.5 : magic / total;
        // The floor of 1 avoids dividing by zero for an empty team. It also means a team whose
        // weights sum to less than 1 is divided as if the sum were 1.
        weightSum = Math.Max(1.0, weightSum);

        // Each metric divides its sum by the total weight times its own constant, then clamps the
        // result to 0..1. For example, a lone Soraka of weight 1 with no items gives healing 1.2 /
        // 0.36 ≈ 3.33, which is clamped to 1.
        return new ClassicThreatAnalysis(
            Clamp(physicalShare),
            Clamp(magicShare),
            Clamp(healing / (weightSum * 0.36)),
            Clamp(crit / (weightSum * 0.36)),
            Clamp(attackSpeed / (weightSum * 0.40)),
            Clamp(tank / (weightSum * 0.68)),
            Clamp(burst / (weightSum * 0.72)),
            Clamp(cc / (weightSum * 0.68)),
            primary,
            primaryWeight);
    }

    /// <summary>
    /// Starts at 1, adds for each kill, assist and level above 1 and for creep score (capped at
    /// 220), and subtracts for each death. The result never drops below 0.5. For example, 5 kills,
    /// 1 death, 2 assists at level 11 with 110 CS gives 1 + 1.9 + 0.14 − 0.09 + 0.35 + 0.15 = 3.45.
    /// </summary>
    public static double PlayerThreatWeight(LivePlayerSummary player)
    {
        double result = 1.0;
        result += player.Score.Kills * 0.38;
        result += player.Score.Assists * 0.07;
        result -= player.Score.Deaths * 0.09;
        result += Math.Max(0, player.Level - 1) * 0.035;
        result += Math.Min(1.0, player.Score.CreepScore / 220.0) * 0.30;
        return Math.Max(0.5, result);
    }

    private static double Clamp(double value) => Math.Max(0, Math.Min(1.0, value));
}
