/*
 * Turns a champion name and a free-text position into three rune page presets: Standard,
 * Aggressive and Defensive. NormalizePosition folds position aliases into one canonical string.
 * ClassifyArchetype uses that string and ordered lookups in the static name sets to pick a
 * RuneArchetype. TemplatesFor combines both results and calls the private page factories, passing
 * each a localized title and a confidence number. Several names sit in more than one set, and
 * matching is exact and case-sensitive, so the order of the checks decides each result.
 */
namespace GalriVo.Core.Runes;

using GalriVo.Core.Localization;

/// <summary>Season-agnostic preset rune rules selected by champion and position.</summary>
public static class RunePresets
{
    /// <summary>Champions whose best builds are utility-oriented enchanters.</summary>
    public static readonly HashSet<string> Enchanters = new()
    { "Janna", "Lulu", "Milio", "Nami", "Renata Glasc", "Seraphine", "Sona", "Soraka", "Yuumi" };

    /// <summary>Support champions who start fights.</summary>
    public static readonly HashSet<string> EngageSupports = new()
    { "Alistar", "Amumu", "Blitzcrank", "Braum", "Leona", "Maokai", "Nautilus", "Rakan", "Rell", "Tahm Kench", "Taric", "Thresh" };

    /// <summary>Support champions who deal ability-power damage.</summary>
    public static readonly HashSet<string> ApSupports = new()
    { "Brand", "Karma", "Lux", "Morgana", "Neeko", "Swain", "Vel'Koz", "Xerath", "Zyra" };

    /// <summary>Damage-over-time mages.</summary>
    public static readonly HashSet<string> DotMages = new()
    { "Anivia", "Aurelion Sol", "Brand", "Cassiopeia", "Karthus", "Malzahar", "Rumble", "Singed", "Swain", "Teemo", "Zyra" };

    /// <summary>Champions who take the Stormraider's Surge page outside the support role.</summary>
    public static readonly HashSet<string> StormraiderUsers = new()
    { "Gragas", "Hecarim", "Jayce", "Ryze", "Vladimir" };

    /// <summary>Ranged physical damage carries.</summary>
    public static readonly HashSet<string> Marksmen = new()
    { "Aphelios", "Ashe", "Caitlyn", "Draven", "Ezreal", "Jhin", "Jinx", "Kai'Sa", "Kalista", "Kindred", "Kog'Maw", "Lucian", "Miss Fortune", "Nilah", "Samira", "Senna", "Sivir", "Smolder", "Tristana", "Twitch", "Varus", "Vayne", "Xayah", "Zeri" };

    /// <summary>Burst skirmishers.</summary>
    public static readonly HashSet<string> Assassins = new()
    { "Akali", "Evelynn", "Fizz", "Kassadin", "Katarina", "Kha'Zix", "LeBlanc", "Naafiri", "Nocturne", "Qiyana", "Rengar", "Shaco", "Talon", "Zed" };

    /// <summary>Frontline champions who should prioritize durability and engage tools.</summary>
    public static readonly HashSet<string> Tanks = new()
    { "Cho'Gath", "Dr. Mundo", "K'Sante", "Malphite", "Maokai", "Ornn", "Poppy", "Rammus", "Sejuani", "Shen", "Sion", "Skarner", "Tahm Kench", "Zac" };

    /// <summary>Skirmishing champions with durability and damage.</summary>
    public static readonly HashSet<string> Bruisers = new()
    { "Aatrox", "Camille", "Darius", "Fiora", "Garen", "Gwen", "Illaoi", "Irelia", "Jax", "Jarvan IV", "Kled", "Mordekaiser", "Nasus", "Olaf", "Pantheon", "Rek'Sai", "Renekton", "Riven", "Sett", "Trundle", "Udyr", "Vi", "Volibear", "Warwick", "Wukong", "Xin Zhao", "Yorick" };

    /// <summary>Physical damage dealers that are not true marksmen.</summary>
    public static readonly HashSet<string> AdCasters = new()
    { "Corki", "Ezreal", "Gangplank", "Jayce", "Pantheon", "Smolder" };

    /// <summary>Magic damage champions and ability-power dealers.</summary>
    public static readonly HashSet<string> Mages = new()
    { "Ahri", "Annie", "Azir", "Diana", "Hwei", "Kennen", "Lissandra", "Lux", "Neeko", "Orianna", "Syndra", "Taliyah", "Twisted Fate", "Veigar", "Vel'Koz", "Vex", "Viktor", "Xerath", "Ziggs", "Zoe" };

    /// <summary>Champions that commonly poke and siege.</summary>
    public static readonly HashSet<string> PokeOpponents = new()
    { "Caitlyn", "Jayce", "Karma", "Lux", "Miss Fortune", "Morgana", "Seraphine", "Teemo", "Vel'Koz", "Xerath", "Ziggs", "Zyra" };

    /// <summary>Champions that threaten an instant burst window.</summary>
    public static readonly HashSet<string> BurstOpponents = new()
    { "Akali", "Annie", "Diana", "Evelynn", "Fizz", "Katarina", "LeBlanc", "Lissandra", "Naafiri", "Qiyana", "Syndra", "Talon", "Veigar", "Vex", "Zed" };

    /// <summary>Champions that can force a fight.</summary>
    public static readonly HashSet<string> EngageOpponents = new(EngageSupports.Concat(new[]
    { "Jarvan IV", "Malphite", "Nocturne", "Vi", "Wukong", "Zac" }));

    /// <summary>
    /// Canonicalizes a position string so that both ClassifyArchetype and TemplatesFor compare
    /// against the same small vocabulary, such as "support".
    /// </summary>
    public static string NormalizePosition(string position)
    {
        // A null input becomes empty instead of throwing, and case and surrounding whitespace are
        // removed before matching.
        var normalized = (position ?? "").Trim().ToLowerInvariant();
        // Unrecognized values pass through lowercased, so " Top " yields "top". " Bottom " becomes
        // "bottom", which maps to "adc". An empty or whitespace-only input yields "unknown".
        return normalized switch { "utility" or "sup" => "support", "bot" or "bottom" => "adc", "middle" => "mid", "jg" => "jungle", _ => normalized.Length == 0 ? "unknown" : normalized };
    }

    /// <summary>
    /// Checks the sets in a fixed order and returns the first match. A name in no set, or with
    /// different casing, ends up as Hybrid.
    /// </summary>
    public static RuneArchetype ClassifyArchetype(string championName, string position)
    {
        // Support-only checks run first, so a name found in both a support set and a general set
        // takes its support meaning in this role.
        if (NormalizePosition(position) == "support")
        {
            // Pantheon is also in AdCasters and Bruisers. This explicit check keeps him AdCaster
            // here, ahead of any support set.
            if (championName == "Pantheon") return RuneArchetype.AdCaster;
            if (Enchanters.Contains(championName)) return RuneArchetype.Enchanter;
            if (EngageSupports.Contains(championName)) return RuneArchetype.EngageSupport;
            // DotMages comes before ApSupports because Brand, Swain and Zyra are in both. As
            // supports they therefore classify as DotMage, not ApSupport.
            if (DotMages.Contains(championName)) return RuneArchetype.DotMage;
            if (ApSupports.Contains(championName)) return RuneArchetype.ApSupport;
            // Covers marksmen played as support, such as Senna. A support champion in none of
            // these sets falls through to the general checks below.
            if (Marksmen.Contains(championName)) return RuneArchetype.Marksman;
        }
        // Runs before the StormraiderUsers check, so Brand in mid still classifies as DotMage.
        if (DotMages.Contains(championName)) return RuneArchetype.DotMage;
        // StormraiderUsers map to Mage. Jayce is also in AdCasters, so this earlier check makes
        // him Mage.
        if (StormraiderUsers.Contains(championName)) return RuneArchetype.Mage;
        // Ezreal and Smolder are also in AdCasters, so this check placed first makes them
        // Marksman.
        if (Marksmen.Contains(championName)) return RuneArchetype.Marksman;
        if (AdCasters.Contains(championName)) return RuneArchetype.AdCaster;
        if (Assassins.Contains(championName)) return RuneArchetype.Assassin;
        // Maokai and Tahm Kench are in both Tanks and EngageSupports. They become Tank in every
        // role except support.
        if (Tanks.Contains(championName)) return RuneArchetype.Tank;
        if (Bruisers.Contains(championName)) return RuneArchetype.Bruiser;
        // Lux, Neeko, Vel'Koz and Xerath are also ApSupports. Off support they reach this check
        // and become Mage.
        if (Mages.Contains(championName)) return RuneArchetype.Mage;
        return RuneArchetype.Hybrid;
    }

    /// <summary>
    /// Each factory captures a fixed page and only fills in variant, title and confidence.
    /// Arguments are, in order: primary tree, keystone names, three primary rows, secondary tree,
    /// two secondary rows, and a triple of stat shards.
    /// </summary>
    private static readonly Func<RuneVariant, string, double, RunePageTemplate> PrecisionPta = (variant, title, confidence) =>
        new RunePageTemplate(variant, title, "Precision", new[] { "Press the Attack" }, (new[] { "Triumph", "Presence of Mind" }, new[] { "Legend: Haste", "Legend: Alacrity" }, new[] { "Coup de Grace", "Cut Down", "Last Stand" }), "Resolve", (new[] { "Bone Plating", "Second Wind" }, new[] { "Unflinching", "Overgrowth" }), ("Adaptive Force", "Adaptive Force", "Health Scaling"), confidence);
    private static readonly Func<RuneVariant, string, double, RunePageTemplate> PrecisionConqueror = (variant, title, confidence) =>
        new RunePageTemplate(variant, title, "Precision", new[] { "Conqueror" }, (new[] { "Triumph", "Presence of Mind" }, new[] { "Legend: Haste", "Legend: Alacrity" }, new[] { "Last Stand", "Coup de Grace", "Cut Down" }), "Resolve", (new[] { "Bone Plating", "Second Wind" }, new[] { "Unflinching", "Overgrowth" }), ("Attack Speed", "Adaptive Force", "Health Scaling"), confidence);
    private static readonly Func<RuneVariant, string, double, RunePageTemplate> PrecisionFleet = (variant, title, confidence) =>
        new RunePageTemplate(variant, title, "Precision", new[] { "Fleet Footwork" }, (new[] { "Presence of Mind", "Triumph" }, new[] { "Legend: Alacrity", "Legend: Bloodline" }, new[] { "Coup de Grace", "Cut Down" }), "Resolve", (new[] { "Second Wind", "Bone Plating" }, new[] { "Overgrowth", "Unflinching" }), ("Attack Speed", "Adaptive Force", "Health Scaling"), confidence);
    private static readonly Func<RuneVariant, string, double, RunePageTemplate> DominationElectrocute = (variant, title, confidence) =>
        new RunePageTemplate(variant, title, "Domination", new[] { "Electrocute" }, (new[] { "Sudden Impact", "Cheap Shot", "Taste of Blood" }, new[] { "Grisly Mementos", "Eyeball Collection" }, new[] { "Ultimate Hunter", "Relentless Hunter", "Treasure Hunter" }), "Precision", (new[] { "Triumph", "Presence of Mind" }, new[] { "Coup de Grace", "Legend: Haste" }), ("Adaptive Force", "Adaptive Force", "Health Scaling"), confidence);
    private static readonly Func<RuneVariant, string, double, RunePageTemplate> DominationHob = (variant, title, confidence) =>
        new RunePageTemplate(variant, title, "Domination", new[] { "Hail of Blades" }, (new[] { "Sudden Impact", "Taste of Blood" }, new[] { "Grisly Mementos", "Eyeball Collection" }, new[] { "Treasure Hunter", "Ultimate Hunter" }), "Precision", (new[] { "Triumph", "Presence of Mind" }, new[] { "Coup de Grace", "Legend: Alacrity" }), ("Attack Speed", "Adaptive Force", "Health Scaling"), confidence);
    private static readonly Func<RuneVariant, string, double, RunePageTemplate> SorceryComet = (variant, title, confidence) =>
        new RunePageTemplate(variant, title, "Sorcery", new[] { "Arcane Comet" }, (new[] { "Manaflow Band", "Nimbus Cloak", "Nullifying Orb" }, new[] { "Transcendence", "Absolute Focus", "Celerity" }, new[] { "Scorch", "Gathering Storm", "Waterwalking" }), "Resolve", (new[] { "Bone Plating", "Second Wind" }, new[] { "Overgrowth", "Unflinching" }), ("Ability Haste", "Adaptive Force", "Health Scaling"), confidence);
    /// <summary>
    /// This page and SorceryStormraider pass two keystone names where the others pass one.
    /// </summary>
    private static readonly Func<RuneVariant, string, double, RunePageTemplate> SorceryDft = (variant, title, confidence) =>
        new RunePageTemplate(variant, title, "Sorcery", new[] { "Deathfire Touch", "Arcane Comet" }, (new[] { "Manaflow Band", "Nimbus Cloak" }, new[] { "Transcendence", "Absolute Focus" }, new[] { "Scorch", "Gathering Storm" }), "Domination", (new[] { "Taste of Blood", "Cheap Shot" }, new[] { "Ultimate Hunter", "Treasure Hunter" }), ("Ability Haste", "Adaptive Force", "Health Scaling"), confidence);
    private static readonly Func<RuneVariant, string, double, RunePageTemplate> SorceryAery = (variant, title, confidence) =>
        new RunePageTemplate(variant, title, "Sorcery", new[] { "Summon Aery" }, (new[] { "Manaflow Band", "Nimbus Cloak" }, new[] { "Transcendence", "Celerity" }, new[] { "Scorch", "Gathering Storm" }), "Resolve", (new[] { "Font of Life", "Bone Plating" }, new[] { "Revitalize", "Overgrowth" }), ("Ability Haste", "Adaptive Force", "Health Scaling"), confidence);
    private static readonly Func<RuneVariant, string, double, RunePageTemplate> SorceryStormraider = (variant, title, confidence) =>
        new RunePageTemplate(variant, title, "Sorcery", new[] { "Stormraider's Surge", "Summon Aery" }, (new[] { "Nimbus Cloak", "Manaflow Band" }, new[] { "Celerity", "Transcendence" }, new[] { "Gathering Storm", "Scorch", "Waterwalking" }), "Resolve", (new[] { "Bone Plating", "Second Wind" }, new[] { "Overgrowth", "Unflinching" }), ("Ability Haste", "Adaptive Force", "Health Scaling"), confidence);
    /// <summary>
    /// The shard triple repeats "Health Scaling" in two slots.
    /// </summary>
    private static readonly Func<RuneVariant, string, double, RunePageTemplate> ResolveGrasp = (variant, title, confidence) =>
        new RunePageTemplate(variant, title, "Resolve", new[] { "Grasp of the Undying" }, (new[] { "Demolish", "Shield Bash", "Font of Life" }, new[] { "Second Wind", "Bone Plating", "Conditioning" }, new[] { "Overgrowth", "Revitalize", "Unflinching" }), "Precision", (new[] { "Triumph", "Presence of Mind" }, new[] { "Legend: Haste", "Last Stand" }), ("Attack Speed", "Health Scaling", "Health Scaling"), confidence);
    private static readonly Func<RuneVariant, string, double, RunePageTemplate> ResolveAftershock = (variant, title, confidence) =>
        new RunePageTemplate(variant, title, "Resolve", new[] { "Aftershock" }, (new[] { "Font of Life", "Shield Bash", "Demolish" }, new[] { "Bone Plating", "Conditioning", "Second Wind" }, new[] { "Unflinching", "Overgrowth", "Revitalize" }), "Inspiration", (new[] { "Hextech Flashtraption", "Magical Footwear" }, new[] { "Cosmic Insight", "Approach Velocity" }), ("Ability Haste", "Health Scaling", "Health Scaling"), confidence);
    private static readonly Func<RuneVariant, string, double, RunePageTemplate> ResolveGuardian = (variant, title, confidence) =>
        new RunePageTemplate(variant, title, "Resolve", new[] { "Guardian" }, (new[] { "Font of Life", "Shield Bash" }, new[] { "Bone Plating", "Second Wind", "Conditioning" }, new[] { "Revitalize", "Overgrowth", "Unflinching" }), "Sorcery", (new[] { "Manaflow Band", "Nimbus Cloak" }, new[] { "Transcendence", "Celerity" }), ("Ability Haste", "Adaptive Force", "Health Scaling"), confidence);

    /// <summary>
    /// The result depends only on the inputs and the static sets. Confidences range from 76 to 94
    /// and are not ordered by variant. For example, the Marksman Defensive page scores 88 while its
    /// Aggressive page scores 84.
    /// </summary>
    public static (RunePageTemplate Standard, RunePageTemplate Aggressive, RunePageTemplate Defensive) TemplatesFor(string championName, string position)
    {
        // Both inputs are normalized again inside ClassifyArchetype. The position is normalized
        // here as well for the two special cases that bypass the archetype.
        var archetype = ClassifyArchetype(championName, position);
        var normalizedPosition = NormalizePosition(position);
        // This check must stay ahead of the archetype branches. Otherwise Pantheon in support
        // would be classified as AdCaster and get the Bruiser/AdCaster pages.
        if (championName == "Pantheon" && normalizedPosition == "support")
        {
            // Strings.T supplies each title from a localization key, so the visible title text
            // lives outside this class.
            return (
                PrecisionPta(RuneVariant.Standard, Strings.T("runePresets.pantheonSupport.standard"), 94),
                DominationElectrocute(RuneVariant.Aggressive, Strings.T("runePresets.pantheonSupport.aggressive"), 87),
                ResolveAftershock(RuneVariant.Defensive, Strings.T("runePresets.pantheonSupport.defensive"), 80));
        }
        // In support, these champions are not caught here. For example, Gragas with "utility"
        // matches no support set, is classified as Mage and falls to the Comet branch.
        if (StormraiderUsers.Contains(championName) && normalizedPosition != "support")
        {
            return (
                SorceryStormraider(RuneVariant.Standard, Strings.T("runePresets.stormraider.standard"), 91),
                SorceryComet(RuneVariant.Aggressive, Strings.T("runePresets.stormraider.aggressive"), 84),
                ResolveGrasp(RuneVariant.Defensive, Strings.T("runePresets.stormraider.defensive"), 78));
        }
        // Example: "Ezreal" with "BOTTOM" normalizes to "adc" and is classified Marksman, giving
        // Press the Attack at 92, Hail of Blades at 84 and Fleet Footwork at 88.
        if (archetype == RuneArchetype.Marksman)
        {
            return (PrecisionPta(RuneVariant.Standard, Strings.T("runePresets.marksman.standard"), 92), DominationHob(RuneVariant.Aggressive, Strings.T("runePresets.marksman.aggressive"), 84),
                PrecisionFleet(RuneVariant.Defensive, Strings.T("runePresets.marksman.defensive"), 88));
        }
        // A single branch serves both archetypes, so a change here affects bruisers and AD casters
        // alike.
        if (archetype is RuneArchetype.Bruiser or RuneArchetype.AdCaster)
        {
            return (PrecisionConqueror(RuneVariant.Standard, Strings.T("runePresets.bruiserAdCaster.standard"), 91), PrecisionPta(RuneVariant.Aggressive, Strings.T("runePresets.bruiserAdCaster.aggressive"), 85),
                ResolveGrasp(RuneVariant.Defensive, Strings.T("runePresets.bruiserAdCaster.defensive"), 83));
        }
        if (archetype == RuneArchetype.Assassin)
        {
            return (DominationElectrocute(RuneVariant.Standard, Strings.T("runePresets.assassin.standard"), 92), DominationHob(RuneVariant.Aggressive, Strings.T("runePresets.assassin.aggressive"), 84),
                SorceryAery(RuneVariant.Defensive, Strings.T("runePresets.assassin.defensive"), 76));
        }
        if (archetype == RuneArchetype.Tank)
        {
            return (ResolveGrasp(RuneVariant.Standard, Strings.T("runePresets.tank.standard"), 92), SorceryComet(RuneVariant.Aggressive, Strings.T("runePresets.tank.aggressive"), 82),
                ResolveAftershock(RuneVariant.Defensive, Strings.T("runePresets.tank.defensive"), 84));
        }
        // Reached only from the support path in ClassifyArchetype, because EngageSupport is
        // returned nowhere else.
        if (archetype == RuneArchetype.EngageSupport)
        {
            return (ResolveAftershock(RuneVariant.Standard, Strings.T("runePresets.engageSupport.standard"), 94), ResolveGrasp(RuneVariant.Aggressive, Strings.T("runePresets.engageSupport.aggressive"), 80),
                ResolveGuardian(RuneVariant.Defensive, Strings.T("runePresets.engageSupport.defensive"), 86));
        }
        if (archetype == RuneArchetype.Enchanter)
        {
            return (SorceryAery(RuneVariant.Standard, Strings.T("runePresets.enchanter.standard"), 94), SorceryComet(RuneVariant.Aggressive, Strings.T("runePresets.enchanter.aggressive"), 82),
                ResolveGuardian(RuneVariant.Defensive, Strings.T("runePresets.enchanter.defensive"), 90));
        }
        // Example: "Brand" in support is classified DotMage and gets Deathfire Touch at 94.
        if (archetype == RuneArchetype.DotMage)
        {
            return (SorceryDft(RuneVariant.Standard, Strings.T("runePresets.dotMage.standard"), 94), DominationElectrocute(RuneVariant.Aggressive, Strings.T("runePresets.dotMage.aggressive"), 82),
                SorceryAery(RuneVariant.Defensive, Strings.T("runePresets.dotMage.defensive"), 80));
        }
        // Example: "Karma" in support is classified ApSupport and gets Arcane Comet at 91. Lux in
        // mid is classified Mage and arrives here as well.
        if (archetype is RuneArchetype.Mage or RuneArchetype.ApSupport)
        {
            return (SorceryComet(RuneVariant.Standard, Strings.T("runePresets.mageApSupport.standard"), 91), DominationElectrocute(RuneVariant.Aggressive, Strings.T("runePresets.mageApSupport.aggressive"), 84),
                SorceryAery(RuneVariant.Defensive, Strings.T("runePresets.mageApSupport.defensive"), 84));
        }
        // Every archetype that ClassifyArchetype returns except Hybrid is handled above, so only
        // Hybrid champions reach this fallback, which has the lowest confidences.
        return (PrecisionPta(RuneVariant.Standard, Strings.T("runePresets.fallback.standard"), 82), DominationElectrocute(RuneVariant.Aggressive, Strings.T("runePresets.fallback.aggressive"), 76),
            ResolveGrasp(RuneVariant.Defensive, Strings.T("runePresets.fallback.defensive"), 76));
    }
}
