/*
 * Classifies game items by exact name lists and by their tags, stat values and description text.
 * ItemClasses maps a name to one or more classes from the name sets, and falls back to a single
 * tag-based guess when no set matches. Roles starts from a per-name role override and adds roles
 * found in stats, tags and lowercased description text. PrimaryRole then picks one role from such
 * a set, using a per-name override or a fixed priority order. CleanDescription turns
 * markup-bearing description strings into plain single-spaced text. All state is static and set at
 * type initialization, and no method changes it, so the methods need no call order.
 */
using System.Text.RegularExpressions;

namespace GalriVo.Core.ItemEngine;

public static class ItemRoles
{
    /// <summary>
    /// Matches any run from '&lt;' to the next '&gt;' with at least one character between them, so
    /// '&lt;br&gt;' and '&lt;span class=x&gt;' match, but an empty '&lt;&gt;' or a lone '&lt;'
    /// stays as text.
    /// </summary>
    private static readonly Regex TagRegex = new("<[^>]+>", RegexOptions.Compiled);
    /// <summary>
    /// Whole-word match for sustain wording. The \b boundaries keep 'heal' from matching inside
    /// 'health', because the following 't' is a word character and no allowed suffix starts with
    /// it. Both 'life steal' and 'lifesteal' match because the gap is \s*.
    /// </summary>
    private static readonly Regex SustainPattern = new(@"\b(?:heal(?:s|ed|ing)?|omnivamp|life\s*steal|regenerat(?:e|es|ed|ion)|restore(?:s|d)?)\b", RegexOptions.IgnoreCase | RegexOptions.Compiled);

    /// <summary>
    /// The name sets are HashSets with the default comparer, so lookups need the exact,
    /// case-sensitive item name. One name may sit in several sets (The Collector is in the
    /// marksman, AD caster and assassin sets), and ItemClasses then returns every matching class.
    /// </summary>
    public static readonly IReadOnlySet<string> MarksmanItems = new HashSet<string> { "Kraken Slayer", "Guinsoo's Rageblade", "Infinity Edge", "The Collector", "Navori Flickerblade", "Phantom Dancer", "Runaan's Hurricane", "Rapid Firecannon", "Statikk Shiv", "Terminus", "Lord Dominik's Regards", "Mortal Reminder", "Blade of The Ruined King", "Bloodthirster", "Yun Tal Wildarrows", "Wit's End", "Guardian Angel" };
    public static readonly IReadOnlySet<string> AdCasterItems = new HashSet<string> { "Trinity Force", "Manamune", "Muramana", "Spear of Shojin", "Eclipse", "Black Cleaver", "Essence Reaver", "Serylda's Grudge", "The Collector", "Lord Dominik's Regards", "Mortal Reminder" };
    public static readonly IReadOnlySet<string> AssassinItems = new HashSet<string> { "Umbral Glaive", "Youmuu's Ghostblade", "Opportunity", "Edge of Night", "The Collector", "Serylda's Grudge", "Hubris", "Eclipse", "Axiom Arc", "Profane Hydra", "Serpent's Fang" };
    public static readonly IReadOnlySet<string> BruiserItems = new HashSet<string> { "Stridebreaker", "Sterak's Gage", "Black Cleaver", "Death's Dance", "Sundered Sky", "Spear of Shojin", "Titanic Hydra", "Ravenous Hydra", "Trinity Force", "Blade of The Ruined King", "Maw of Malmortius", "Hullbreaker", "Chempunk Chainsword", "Eclipse" };
    public static readonly IReadOnlySet<string> MageItems = new HashSet<string> { "Luden's Companion", "Blackfire Torch", "Liandry's Torment", "Rabadon's Deathcap", "Void Staff", "Shadowflame", "Horizon Focus", "Stormsurge", "Malignance", "Archangel's Staff", "Seraph's Embrace", "Nashor's Tooth", "Zhonya's Hourglass", "Banshee's Veil", "Morellonomicon", "Lich Bane" };
    public static readonly IReadOnlySet<string> ApBruiserItems = new HashSet<string> { "Riftmaker", "Rylai's Crystal Scepter", "Liandry's Torment", "Nashor's Tooth", "Cosmic Drive", "Spirit Visage", "Zhonya's Hourglass", "Jak'Sho, The Protean" };
    public static readonly IReadOnlySet<string> TankItems = new HashSet<string> { "Protoplasm Harness", "Locket of the Iron Solari", "Knight's Vow", "Zeke's Convergence", "Sunfire Aegis", "Hollow Radiance", "Thornmail", "Randuin's Omen", "Frozen Heart", "Force of Nature", "Kaenic Rookern", "Spirit Visage", "Jak'Sho, The Protean", "Unending Despair", "Warmog's Armor", "Heartsteel", "Dead Man's Plate", "Abyssal Mask", "Iceborn Gauntlet" };
    public static readonly IReadOnlySet<string> EnchanterItems = new HashSet<string> { "Moonstone Renewer", "Echoes of Helia", "Staff of Flowing Water", "Ardent Censer", "Redemption", "Mikael's Blessing", "Shurelya's Battlesong", "Dawncore", "Imperial Mandate" };
    public static readonly IReadOnlySet<string> DefensiveItems = new HashSet<string> { "Protoplasm Harness", "Locket of the Iron Solari", "Knight's Vow", "Zeke's Convergence", "Maw of Malmortius", "Guardian Angel", "Randuin's Omen", "Frozen Heart", "Force of Nature", "Kaenic Rookern", "Spirit Visage", "Jak'Sho, The Protean", "Zhonya's Hourglass", "Banshee's Veil", "Sterak's Gage", "Death's Dance", "Edge of Night" };
    public static readonly IReadOnlySet<string> BootsItems = new HashSet<string> { "Plated Steelcaps", "Mercury's Treads", "Berserker's Greaves", "Sorcerer's Shoes", "Ionian Boots of Lucidity", "Boots of Swiftness", "Mobility Boots", "Symbiotic Soles", "Gluttonous Greaves" };
    public static readonly IReadOnlySet<string> MeleeStyleBlocklist = new HashSet<string> { "Stridebreaker", "Sterak's Gage", "Sundered Sky", "Titanic Hydra", "Hullbreaker", "Death's Dance" };
    /// <summary>
    /// The order in which PrimaryRole looks for a role when no name override applies. The first
    /// entry present in the set wins, so counter roles outrank raw offense, and offense outranks
    /// defensive stats. For roles {Health, Armor, AntiTank} the result is AntiTank.
    /// </summary>
    private static readonly ItemRole[] PrimaryRolePriority = { ItemRole.AntiHeal, ItemRole.AntiCrit, ItemRole.AntiAttackSpeed, ItemRole.AntiTank, ItemRole.AntiBurst, ItemRole.PhysicalOffense, ItemRole.MagicOffense, ItemRole.Armor, ItemRole.MagicResist, ItemRole.Health };
    /// <summary>
    /// Hand-set roles per exact item name. Roles copies the entry as its starting set and can only
    /// add to it, so an override guarantees those roles but cannot stop stat, tag or text detection
    /// from adding more.
    /// </summary>
    public static readonly IReadOnlyDictionary<string, IReadOnlySet<ItemRole>> ItemRoleOverrides = new Dictionary<string, IReadOnlySet<ItemRole>>
    {
        ["Protoplasm Harness"] = R(ItemRole.Health, ItemRole.Sustain, ItemRole.Tenacity, ItemRole.AntiBurst, ItemRole.Movement),
        ["Umbral Glaive"] = R(ItemRole.PhysicalOffense, ItemRole.Lethality, ItemRole.SupportPower),
        ["Locket of the Iron Solari"] = R(ItemRole.Armor, ItemRole.MagicResist, ItemRole.Health, ItemRole.Shield, ItemRole.Peel, ItemRole.Teamfight, ItemRole.SupportPower),
        ["Knight's Vow"] = R(ItemRole.Armor, ItemRole.Health, ItemRole.Peel, ItemRole.Teamfight, ItemRole.SupportPower),
        ["Zeke's Convergence"] = R(ItemRole.Armor, ItemRole.MagicResist, ItemRole.Health, ItemRole.Engage, ItemRole.Teamfight, ItemRole.SupportPower),
        ["Hubris"] = R(ItemRole.PhysicalOffense, ItemRole.Lethality),
        ["Boots of Swiftness"] = R(ItemRole.Movement),
        ["Gluttonous Greaves"] = R(ItemRole.Movement, ItemRole.Sustain),
        ["Kraken Slayer"] = R(ItemRole.PhysicalOffense, ItemRole.AttackSpeed, ItemRole.OnHit, ItemRole.AntiTank),
        ["Guinsoo's Rageblade"] = R(ItemRole.PhysicalOffense, ItemRole.MagicOffense, ItemRole.AttackSpeed, ItemRole.OnHit, ItemRole.AntiTank),
        ["Infinity Edge"] = R(ItemRole.PhysicalOffense, ItemRole.CriticalStrike),
        ["The Collector"] = R(ItemRole.PhysicalOffense, ItemRole.CriticalStrike, ItemRole.Lethality),
        ["Phantom Dancer"] = R(ItemRole.PhysicalOffense, ItemRole.AttackSpeed, ItemRole.CriticalStrike, ItemRole.Movement),
        ["Runaan's Hurricane"] = R(ItemRole.PhysicalOffense, ItemRole.AttackSpeed, ItemRole.CriticalStrike, ItemRole.Teamfight),
        ["Rapid Firecannon"] = R(ItemRole.PhysicalOffense, ItemRole.AttackSpeed, ItemRole.CriticalStrike, ItemRole.Poke),
        ["Terminus"] = R(ItemRole.PhysicalOffense, ItemRole.MagicOffense, ItemRole.AttackSpeed, ItemRole.OnHit, ItemRole.AntiTank),
        ["Lord Dominik's Regards"] = R(ItemRole.PhysicalOffense, ItemRole.CriticalStrike, ItemRole.ArmorPenetration, ItemRole.AntiTank),
        ["Mortal Reminder"] = R(ItemRole.PhysicalOffense, ItemRole.CriticalStrike, ItemRole.ArmorPenetration, ItemRole.AntiTank, ItemRole.AntiHeal),
        ["Blade of The Ruined King"] = R(ItemRole.PhysicalOffense, ItemRole.AttackSpeed, ItemRole.OnHit, ItemRole.AntiTank, ItemRole.Sustain),
        ["Bloodthirster"] = R(ItemRole.PhysicalOffense, ItemRole.Sustain, ItemRole.Shield, ItemRole.AntiBurst),
        ["Wit's End"] = R(ItemRole.PhysicalOffense, ItemRole.MagicResist, ItemRole.AttackSpeed, ItemRole.OnHit, ItemRole.Tenacity),
        ["Guardian Angel"] = R(ItemRole.PhysicalOffense, ItemRole.Armor, ItemRole.AntiBurst),
        ["Trinity Force"] = R(ItemRole.PhysicalOffense, ItemRole.Health, ItemRole.AttackSpeed, ItemRole.Spellblade, ItemRole.Movement),
        ["Manamune"] = R(ItemRole.PhysicalOffense, ItemRole.Mana),
        ["Muramana"] = R(ItemRole.PhysicalOffense, ItemRole.Mana, ItemRole.OnHit),
        ["Spear of Shojin"] = R(ItemRole.PhysicalOffense, ItemRole.Health),
        ["Essence Reaver"] = R(ItemRole.PhysicalOffense, ItemRole.CriticalStrike, ItemRole.Mana),
        ["Youmuu's Ghostblade"] = R(ItemRole.PhysicalOffense, ItemRole.Lethality, ItemRole.Movement),
        ["Opportunity"] = R(ItemRole.PhysicalOffense, ItemRole.Lethality, ItemRole.Movement),
        ["Edge of Night"] = R(ItemRole.PhysicalOffense, ItemRole.Lethality, ItemRole.Health, ItemRole.Shield, ItemRole.AntiBurst),
        ["Stridebreaker"] = R(ItemRole.PhysicalOffense, ItemRole.Health, ItemRole.AttackSpeed, ItemRole.Waveclear, ItemRole.Teamfight),
        ["Sterak's Gage"] = R(ItemRole.PhysicalOffense, ItemRole.Health, ItemRole.Shield, ItemRole.AntiBurst, ItemRole.Teamfight),
        ["Black Cleaver"] = R(ItemRole.PhysicalOffense, ItemRole.Health, ItemRole.ArmorPenetration, ItemRole.AntiTank, ItemRole.Teamfight),
        ["Death's Dance"] = R(ItemRole.PhysicalOffense, ItemRole.Armor, ItemRole.AntiBurst, ItemRole.Sustain),
        ["Sundered Sky"] = R(ItemRole.PhysicalOffense, ItemRole.Health, ItemRole.Sustain),
        ["Maw of Malmortius"] = R(ItemRole.PhysicalOffense, ItemRole.MagicResist, ItemRole.Shield, ItemRole.AntiBurst),
        ["Chempunk Chainsword"] = R(ItemRole.PhysicalOffense, ItemRole.Health, ItemRole.AntiHeal),
        ["Luden's Companion"] = R(ItemRole.MagicOffense, ItemRole.MagicPenetration, ItemRole.Poke),
        ["Blackfire Torch"] = R(ItemRole.MagicOffense, ItemRole.Mana, ItemRole.Teamfight),
        ["Liandry's Torment"] = R(ItemRole.MagicOffense, ItemRole.Health, ItemRole.AntiTank, ItemRole.Teamfight),
        ["Rabadon's Deathcap"] = R(ItemRole.MagicOffense),
        ["Void Staff"] = R(ItemRole.MagicOffense, ItemRole.MagicPenetration, ItemRole.AntiTank),
        ["Shadowflame"] = R(ItemRole.MagicOffense, ItemRole.MagicPenetration),
        ["Nashor's Tooth"] = R(ItemRole.MagicOffense, ItemRole.AttackSpeed, ItemRole.OnHit),
        ["Riftmaker"] = R(ItemRole.MagicOffense, ItemRole.Health, ItemRole.Sustain, ItemRole.AntiTank),
        ["Rylai's Crystal Scepter"] = R(ItemRole.MagicOffense, ItemRole.Health, ItemRole.Peel, ItemRole.Teamfight),
        ["Zhonya's Hourglass"] = R(ItemRole.MagicOffense, ItemRole.Armor, ItemRole.AntiBurst),
        ["Banshee's Veil"] = R(ItemRole.MagicOffense, ItemRole.MagicResist, ItemRole.Shield, ItemRole.AntiBurst),
        ["Morellonomicon"] = R(ItemRole.MagicOffense, ItemRole.Health, ItemRole.AntiHeal),
        ["Sunfire Aegis"] = R(ItemRole.Armor, ItemRole.Health, ItemRole.Waveclear, ItemRole.Teamfight),
        ["Hollow Radiance"] = R(ItemRole.MagicResist, ItemRole.Health, ItemRole.Waveclear, ItemRole.Teamfight),
        ["Thornmail"] = R(ItemRole.Armor, ItemRole.Health, ItemRole.AntiHeal),
        ["Randuin's Omen"] = R(ItemRole.Armor, ItemRole.Health, ItemRole.AntiCrit, ItemRole.AntiBurst, ItemRole.Teamfight),
        ["Frozen Heart"] = R(ItemRole.Armor, ItemRole.Mana, ItemRole.AntiAttackSpeed, ItemRole.Teamfight),
        ["Force of Nature"] = R(ItemRole.MagicResist, ItemRole.Health, ItemRole.Movement),
        ["Kaenic Rookern"] = R(ItemRole.MagicResist, ItemRole.Health, ItemRole.Shield, ItemRole.AntiBurst),
        ["Spirit Visage"] = R(ItemRole.MagicResist, ItemRole.Health, ItemRole.Sustain, ItemRole.Shield),
        ["Jak'Sho, The Protean"] = R(ItemRole.Armor, ItemRole.MagicResist, ItemRole.Health, ItemRole.Teamfight),
        ["Warmog's Armor"] = R(ItemRole.Health, ItemRole.Sustain),
        ["Heartsteel"] = R(ItemRole.Health, ItemRole.Teamfight),
        ["Dead Man's Plate"] = R(ItemRole.Armor, ItemRole.Health, ItemRole.Movement, ItemRole.Engage),
        ["Unending Despair"] = R(ItemRole.Armor, ItemRole.Health, ItemRole.Sustain, ItemRole.Teamfight),
        ["Abyssal Mask"] = R(ItemRole.MagicResist, ItemRole.Health, ItemRole.MagicPenetration, ItemRole.Teamfight),
        ["Iceborn Gauntlet"] = R(ItemRole.Armor, ItemRole.Health, ItemRole.Spellblade, ItemRole.Peel),
        ["Moonstone Renewer"] = R(ItemRole.MagicOffense, ItemRole.Sustain, ItemRole.SupportPower, ItemRole.Teamfight),
        ["Echoes of Helia"] = R(ItemRole.MagicOffense, ItemRole.Sustain, ItemRole.Shield, ItemRole.SupportPower, ItemRole.Teamfight),
        ["Staff of Flowing Water"] = R(ItemRole.MagicOffense, ItemRole.Sustain, ItemRole.Shield, ItemRole.SupportPower, ItemRole.Teamfight),
        ["Shurelya's Battlesong"] = R(ItemRole.MagicOffense, ItemRole.Movement, ItemRole.Engage, ItemRole.SupportPower, ItemRole.Teamfight),
        ["Imperial Mandate"] = R(ItemRole.MagicOffense, ItemRole.Poke, ItemRole.SupportPower, ItemRole.Teamfight),
        ["Dawncore"] = R(ItemRole.MagicOffense, ItemRole.Sustain, ItemRole.Shield, ItemRole.SupportPower),
        ["Ardent Censer"] = R(ItemRole.MagicOffense, ItemRole.AttackSpeed, ItemRole.SupportPower, ItemRole.Teamfight),
        ["Redemption"] = R(ItemRole.Health, ItemRole.Sustain, ItemRole.SupportPower, ItemRole.Teamfight),
        ["Mikael's Blessing"] = R(ItemRole.MagicResist, ItemRole.Sustain, ItemRole.Tenacity, ItemRole.SupportPower),
        ["Plated Steelcaps"] = R(ItemRole.Armor, ItemRole.AntiBurst, ItemRole.Movement),
        ["Mercury's Treads"] = R(ItemRole.MagicResist, ItemRole.Tenacity, ItemRole.Movement),
        ["Berserker's Greaves"] = R(ItemRole.AttackSpeed, ItemRole.Movement),
        ["Sorcerer's Shoes"] = R(ItemRole.MagicPenetration, ItemRole.Movement),
        ["Ionian Boots of Lucidity"] = R(ItemRole.Movement)
    };
    /// <summary>
    /// PrimaryRole consults this before the priority list and returns the entry as is, even when
    /// the role is not in that list (Waveclear) or would lose to another role. Kaenic Rookern has
    /// AntiBurst in its override roles, which the priority list would pick, but this entry yields
    /// MagicResist.
    /// </summary>
    public static readonly IReadOnlyDictionary<string, ItemRole> PrimaryRoleOverrides = new Dictionary<string, ItemRole>
    {
        ["Thornmail"] = ItemRole.AntiHeal,
        ["Mortal Reminder"] = ItemRole.AntiHeal,
        ["Morellonomicon"] = ItemRole.AntiHeal,
        ["Chempunk Chainsword"] = ItemRole.AntiHeal,
        ["Randuin's Omen"] = ItemRole.AntiCrit,
        ["Frozen Heart"] = ItemRole.AntiAttackSpeed,
        ["Sunfire Aegis"] = ItemRole.Waveclear,
        ["Hollow Radiance"] = ItemRole.Waveclear,
        ["Kaenic Rookern"] = ItemRole.MagicResist,
        ["Force of Nature"] = ItemRole.MagicResist,
        ["Maw of Malmortius"] = ItemRole.AntiBurst,
        ["Banshee's Veil"] = ItemRole.AntiBurst,
        ["Zhonya's Hourglass"] = ItemRole.AntiBurst,
        ["Guardian Angel"] = ItemRole.AntiBurst,
        ["Lord Dominik's Regards"] = ItemRole.AntiTank,
        ["Void Staff"] = ItemRole.AntiTank,
        ["Blade of The Ruined King"] = ItemRole.AntiTank
    };

    /// <summary>
    /// Builds the role sets for the override table; a repeated role collapses to one entry.
    /// </summary>
    private static IReadOnlySet<ItemRole> R(params ItemRole[] roles) => roles.ToHashSet();

    /// <summary>
    /// Produces plain text for matching and display: null gives an empty string, markup tags become
    /// spaces, HTML entities are decoded, and whitespace is normalized.
    /// </summary>
    public static string CleanDescription(string? value)
    {
        var cleaned = value ?? string.Empty;
        // Tags are stripped before entities are decoded. That way an encoded "&lt;" that turns
        // into "<" is not then removed as if it were a tag. For example, "Heal<br>&amp;Shield"
        // becomes "Heal &Shield".
        cleaned = TagRegex.Replace(cleaned, " ");
        cleaned = System.Net.WebUtility.HtmlDecode(cleaned);
        // Splitting on space, tab, LF and CR with empty entries removed collapses every run of
        // those characters to one space and trims both ends. Other whitespace, such as the
        // non-breaking space that '&nbsp;' decodes to, is kept as is.
        return string.Join(" ", cleaned.Split(new[] { ' ', '\t', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries));
    }

    /// <summary>
    /// Always returns at least one class. Name-set matches and a 'boots' tag can add several
    /// classes; the tag fallback runs only when neither adds anything, and it adds exactly one.
    /// </summary>
    public static IReadOnlySet<ItemClass> ItemClasses(string name, IEnumerable<string> tags)
    {
        // Tags are compared lowercased, so 'Boots' and 'boots' both count. The name is not
        // lowercased and must match the sets exactly.
        var set = tags.Select(t => t.ToLowerInvariant()).ToHashSet();
        var classes = new HashSet<ItemClass>();
        // Each tuple pairs a name set with the class it grants. Every set that contains the name
        // contributes, so the order here does not change the result.
        foreach (var pair in new[] { (MarksmanItems, ItemClass.Marksman), (AdCasterItems, ItemClass.AdCaster), (AssassinItems, ItemClass.Assassin), (BruiserItems, ItemClass.Bruiser), (MageItems, ItemClass.Mage), (ApBruiserItems, ItemClass.ApBruiser), (TankItems, ItemClass.Tank), (EnchanterItems, ItemClass.Enchanter), (DefensiveItems, ItemClass.Defensive), (BootsItems, ItemClass.Boots) })
            if (pair.Item1.Contains(name)) classes.Add(pair.Item2);
        // This is checked before the emptiness test, so an item tagged as boots but absent from
        // every name set gets Boots and skips the fallback.
        if (set.Contains("boots")) classes.Add(ItemClass.Boots);
        if (classes.Count == 0)
        {
            var hasDamage = set.Contains("damage");
            var hasCrit = set.Contains("criticalstrike");
            var hasAttackSpeed = set.Contains("attackspeed");
            var hasSpellDamage = set.Contains("spelldamage");
            var hasHealth = set.Contains("health");
            var hasArmor = set.Contains("armor");
            var hasSpellBlock = set.Contains("spellblock");

            // Branches are tried in order and the first true one wins. Tags damage, health and
            // spelldamage together give Bruiser, not ApBruiser, because the
            // physical-damage-with-health branch comes first. Damage with attackspeed gives
            // Marksman even when health is also present.
            if (hasDamage && (hasCrit || hasAttackSpeed))
                classes.Add(ItemClass.Marksman);
            else if (hasDamage && hasHealth)
                classes.Add(ItemClass.Bruiser);
            else if (hasSpellDamage && hasHealth)
                classes.Add(ItemClass.ApBruiser);
            else if (hasSpellDamage)
                classes.Add(ItemClass.Mage);
            else if (hasHealth && (hasArmor || hasSpellBlock))
                classes.Add(ItemClass.Tank);
            else
                classes.Add(ItemClass.Generic);
        }
        return classes;
    }

    /// <summary>
    /// Builds the role set as a union: the name override first, then a role for each positive stat
    /// or matching tag, then roles from phrases in the lowercased description. Nothing is ever
    /// removed, so detection can only widen an override.
    /// </summary>
    public static IReadOnlySet<ItemRole> Roles(string name, IEnumerable<string> tags, string description, IReadOnlyDictionary<string, double> stats)
    {
        // Copying into a new HashSet keeps the later Add calls from changing the shared override
        // set. A name without an override starts from an empty set.
        var roles = new HashSet<ItemRole>(ItemRoleOverrides.TryGetValue(name, out var overridden) ? overridden : Array.Empty<ItemRole>());
        var set = tags.Select(t => t.ToLowerInvariant()).ToHashSet();
        // A missing stat key reads as 0, which fails the > 0 tests; negative values also add no
        // role.
        double Stat(string key) => stats.GetValueOrDefault(key);
        // Text tests are plain substring checks on the lowercased description, except Sustain,
        // which uses the whole-word regex. 'shields' or 'shielded' still hit 'shield', and a
        // phrase such as 'deals 8% maximum health damage' sets AntiTank.
        var text = description.ToLowerInvariant();
        if (Stat("FlatPhysicalDamageMod") > 0 || set.Contains("damage")) roles.Add(ItemRole.PhysicalOffense);
        if (Stat("FlatMagicDamageMod") > 0 || set.Contains("spelldamage")) roles.Add(ItemRole.MagicOffense);
        if (Stat("PercentAttackSpeedMod") > 0 || set.Contains("attackspeed")) roles.Add(ItemRole.AttackSpeed);
        if (Stat("FlatCritChanceMod") > 0 || set.Contains("criticalstrike")) roles.Add(ItemRole.CriticalStrike);
        if (Stat("FlatHPPoolMod") > 0 || set.Contains("health")) roles.Add(ItemRole.Health);
        if (Stat("FlatArmorMod") > 0 || set.Contains("armor")) roles.Add(ItemRole.Armor);
        if (Stat("FlatSpellBlockMod") > 0 || set.Contains("spellblock")) roles.Add(ItemRole.MagicResist);
        // Mana comes only from the tag; no stat key is checked for it.
        if (set.Contains("mana")) roles.Add(ItemRole.Mana);
        // Sustain comes from the 'lifesteal' tag or the regex, so 'restores health' counts but a
        // description mentioning only 'health' does not.
        if (set.Contains("lifesteal") || SustainPattern.IsMatch(text)) roles.Add(ItemRole.Sustain);
        if (text.Contains("grievous wounds")) roles.Add(ItemRole.AntiHeal);
        if (text.Contains("tenacity")) roles.Add(ItemRole.Tenacity);
        if (text.Contains("shield")) roles.Add(ItemRole.Shield);
        if (text.Contains("spellblade")) roles.Add(ItemRole.Spellblade);
        // Both the hyphenated and the spaced spelling count as on-hit.
        if (text.Contains("on-hit") || text.Contains("on hit")) roles.Add(ItemRole.OnHit);
        if (text.Contains("armor penetration")) roles.Add(ItemRole.ArmorPenetration);
        if (text.Contains("magic penetration")) roles.Add(ItemRole.MagicPenetration);
        if (text.Contains("maximum health") || text.Contains("current health")) roles.Add(ItemRole.AntiTank);
        return roles;
    }

    /// <summary>
    /// Picks one role: the name override if there is one, else the first PrimaryRolePriority role
    /// present, else any role from the set, else null when the set is empty.
    /// </summary>
    public static ItemRole? PrimaryRole(string name, IReadOnlySet<ItemRole> roles)
    {
        if (PrimaryRoleOverrides.TryGetValue(name, out var overridden)) return overridden;
        foreach (var role in PrimaryRolePriority) if (roles.Contains(role)) return role;
        // With no priority role present, the choice falls to whatever the set enumerates first.
        // For a HashSet that order is not defined, so a set such as {Sustain, Movement} can yield
        // either role.
        return roles.Count > 0 ? roles.First() : null;
    }
}
