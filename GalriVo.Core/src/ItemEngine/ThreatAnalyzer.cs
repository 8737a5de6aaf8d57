/*
 * Condenses the enemy team into normalized threat scores for damage type, healing, crit, attack
 * speed, frontline, burst and crowd control. These scores feed item decisions. Each enemy's
 * contributions are scaled by a performance weight from kills, deaths, assists, level and farm,
 * and the heaviest-weighted enemy is reported as the key threat. Contributions come from the
 * champion's profile, from fixed per-champion tables and from the roles of items each enemy owns.
 * Each sum is then divided by the total weight times a role-specific constant and clamped to 0 to
 * 1.
 */
namespace GalriVo.Core.ItemEngine;

public sealed class ThreatAnalyzer
{
    /// <summary>
    /// Per-champion base contributions are looked up by exact name, and a champion missing from a
    /// table contributes 0. Some champions appear in several tables and feed each of those threats.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, double> HealingWeights = new Dictionary<string, double>
    {
        ["Aatrox"] = 1.0,
        ["Briar"] = 0.85,
        ["Dr. Mundo"] = 1.0,
        ["Fiora"] = 0.55,
        ["Illaoi"] = 0.65,
        ["Mordekaiser"] = 0.35,
        ["Olaf"] = 0.50,
        ["Renekton"] = 0.35,
        ["Soraka"] = 1.20,
        ["Swain"] = 0.75,
        ["Sylas"] = 0.60,
        ["Vladimir"] = 0.95,
        ["Warwick"] = 0.90,
        ["Zac"] = 0.45
    };

    private static readonly IReadOnlyDictionary<string, double> CritWeights = new Dictionary<string, double>
    {
        ["Aphelios"] = 0.45,
        ["Caitlyn"] = 0.40,
        ["Draven"] = 0.35,
        ["Gangplank"] = 0.55,
        ["Jhin"] = 0.55,
        ["Jinx"] = 0.40,
        ["Miss Fortune"] = 0.30,
        ["Nilah"] = 0.40,
        ["Samira"] = 0.35,
        ["Tristana"] = 0.40,
        ["Tryndamere"] = 0.75,
        ["Twitch"] = 0.35,
        ["Xayah"] = 0.40,
        ["Yasuo"] = 0.75,
        ["Yone"] = 0.75
    };

    private static readonly IReadOnlyDictionary<string, double> AttackSpeedWeights = new Dictionary<string, double>
    {
        ["Bel'Veth"] = 0.90,
        ["Jax"] = 0.50,
        ["Jinx"] = 0.50,
        ["Kai'Sa"] = 0.45,
        ["Kalista"] = 0.75,
        ["Kayle"] = 0.65,
        ["Kog'Maw"] = 0.85,
        ["Master Yi"] = 0.85,
        ["Trundle"] = 0.55,
        ["Tryndamere"] = 0.55,
        ["Twitch"] = 0.55,
        ["Vayne"] = 0.75,
        ["Warwick"] = 0.55,
        ["Yasuo"] = 0.45,
        ["Yone"] = 0.45
    };

    private static readonly IReadOnlyDictionary<string, double> BurstWeights = new Dictionary<string, double>
    {
        ["Akali"] = 0.70,
        ["Annie"] = 0.90,
        ["Diana"] = 0.70,
        ["Ekko"] = 0.75,
        ["Evelynn"] = 0.90,
        ["Fizz"] = 0.90,
        ["Katarina"] = 0.65,
        ["Kha'Zix"] = 0.85,
        ["LeBlanc"] = 0.90,
        ["Naafiri"] = 0.75,
        ["Qiyana"] = 0.85,
        ["Rengar"] = 0.90,
        ["Syndra"] = 0.80,
        ["Talon"] = 0.80,
        ["Veigar"] = 0.80,
        ["Zed"] = 0.85
    };

    private readonly ChampionProfileRepository _profiles;
    private readonly ItemCatalog _catalog;

    public ThreatAnalyzer(ChampionProfileRepository profiles, ItemCatalog catalog)
    {
        _profiles = profiles;
        _catalog = catalog;
    }

    public ThreatAnalysis Analyze(IReadOnlyList<EnemyContext> enemies)
    {
        // These accumulators hold weighted sums. Only the two damage shares are ratios; the rest
        // are normalized after the loop.
        double physical = 0, magic = 0, healing = 0, crit = 0, attackSpeed = 0, frontline = 0, burst = 0, totalWeight = 0, cc = 0;
        string? key = null;
        double keyWeight = 0;
        foreach (var player in enemies)
        {
            var playerWeight = PlayerThreatWeight(player);
            totalWeight += playerWeight;
            // A strict comparison keeps the earliest enemy on ties. Because every weight is at
            // least 0.5, any non-empty list sets a key, while an empty list leaves it null with
            // weight 0.
            if (playerWeight > keyWeight)
            {
                keyWeight = playerWeight;
                key = player.ChampionName;
            }
            double p, m;
            var profile = _profiles.GetByName(player.ChampionName);
            if (profile is not null)
            {
                var damage = Draft.DraftDamageIdentity.Damage(profile);
                p = damage.Physical;
                m = damage.Magic;
                frontline += (profile.Frontline / 10.0) * playerWeight;
                // Burst gets a profile-based part from the stronger damage type, on top of the
                // table weight added below.
                burst += (Math.Max(p, m) / 10.0) * 0.45 * playerWeight;
                cc += (profile.CrowdControl / 10.0) * playerWeight;
            }
            else
            {
                // Unknown champions count as evenly split damage and add nothing to frontline,
                // profile burst or crowd control.
                p = 5.0;
                m = 5.0;
            }
            healing += HealingWeights.GetValueOrDefault(player.ChampionName, 0) * playerWeight;
            crit += CritWeights.GetValueOrDefault(player.ChampionName, 0) * playerWeight;
            attackSpeed += AttackSpeedWeights.GetValueOrDefault(player.ChampionName, 0) * playerWeight;
            burst += BurstWeights.GetValueOrDefault(player.ChampionName, 0) * playerWeight;

            foreach (var owned in player.Items)
            {
                var item = _catalog.GetByName(owned.Name);
                if (item is null)
                {
                    continue;
                }
                // Offensive items bump the unweighted per-player damage values, which are weighted
                // once after the item loop. The other roles add weighted amounts directly, and
                // items missing from the catalog are ignored.
                if (item.Roles.Contains(ItemRole.PhysicalOffense)) p += 0.45;
                if (item.Roles.Contains(ItemRole.MagicOffense)) m += 0.45;
                if (item.Roles.Contains(ItemRole.Sustain)) healing += 0.55 * playerWeight;
                if (item.Roles.Contains(ItemRole.CriticalStrike)) crit += 0.55 * playerWeight;
                if (item.Roles.Contains(ItemRole.AttackSpeed)) attackSpeed += 0.50 * playerWeight;
                if (item.Roles.Contains(ItemRole.Health)) frontline += 0.13 * playerWeight;
                if (item.Roles.Contains(ItemRole.Armor) || item.Roles.Contains(ItemRole.MagicResist)) frontline += 0.08 * playerWeight;
                if (item.Roles.Contains(ItemRole.Lethality) || item.Roles.Contains(ItemRole.MagicPenetration)) burst += 0.16 * playerWeight;
            }

            physical += p * playerWeight;
            magic += m * playerWeight;
        }

        var damageTotal = physical + magic;
        // With no damage at all both shares fall back to 0.5.
        var physicalShare = damageTotal <= 0 ? 0.5 : physical / damageTotal;
        var magicShare = damageTotal <= 0 ? 0.5 : magic / damageTotal;
        // Flooring at 1 keeps the divisors positive for an empty list and stops a single
        // low-weight enemy from inflating the ratios.
        totalWeight = Math.Max(1, totalWeight);

        return new ThreatAnalysis(
            Clamp(physicalShare),
            Clamp(magicShare),
            Clamp(healing / (totalWeight * 0.35)),
            Clamp(crit / (totalWeight * 0.35)),
            Clamp(attackSpeed / (totalWeight * 0.38)),
            Clamp(frontline / (totalWeight * 0.68)),
            Clamp(burst / (totalWeight * 0.78)),
            key,
            keyWeight,
            Clamp(cc / (totalWeight * 0.68)));
    }

    /// <summary>
    /// Weight starts at 1 and is floored at 0.5, and farm counts only up to 220 creep score. For
    /// example, 5 kills, 2 deaths, 3 assists, level 11 and 110 CS give 1 + 1.9 + 0.21 − 0.18 + 0.35
    /// + 0.175 = 3.455.
    /// </summary>
    public static double PlayerThreatWeight(EnemyContext player)
    {
        var weight = 1.0;
        weight += player.Kills * 0.38;
        weight += player.Assists * 0.07;
        weight -= player.Deaths * 0.09;
        weight += Math.Max(0, player.Level - 1) * 0.035;
        weight += Math.Min(1, player.CreepScore / 220.0) * 0.35;
        return Math.Max(0.5, weight);
    }

    private static double Clamp(double value) => Math.Max(0, Math.Min(1, value));
}
