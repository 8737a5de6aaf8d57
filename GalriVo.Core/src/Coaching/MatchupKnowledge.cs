/*
 * Holds a fixed, in-memory table of lane matchup coaching text for a game's champions. Each
 * champion name maps to a ChampionMatchupRule, which holds an archetype key, a short ability code,
 * a localized power-spike string and an optional extra string. Each archetype key maps to a
 * MatchupTemplate of six localized texts, so a champion's rule can be used to index the template
 * table. Three role sets are built from the rule table by archetype suffix. All fields are static
 * readonly and are set during type initialization in declaration order, so the spike constants
 * must stay above ChampionRules and the role sets must stay below it.
 */
using GalriVo.Core.Localization;

namespace GalriVo.Core.Coaching;

/// <summary>
/// Every member is static and is filled once, when the type is first touched. Strings.T is called
/// at that moment, so the stored text is whatever it returns then. Later changes to the
/// localization state are not reflected in these tables.
/// </summary>
public static class MatchupKnowledge
{
    /// <summary>
    /// Keyed by archetype id with the default case-sensitive ordinal comparer, so lookups must use
    /// the exact snake_case spelling found in ChampionRules. The six arguments come from keys
    /// ending in .danger, .opportunity, .playstyle, .compact, .defaultSpike and .itemHint, in that
    /// order. Six archetypes (scaling_top, scaling_mage, all_in_adc, scaling_adc, early_jungler and
    /// farming_jungler) pass null as the sixth, so code reading that member must handle null. The
    /// [key] = value initializer uses the indexer setter, so a repeated key would silently replace
    /// the earlier entry instead of throwing.
    /// </summary>
    public static readonly IReadOnlyDictionary<string, MatchupTemplate> ArchetypeTemplates = new Dictionary<string, MatchupTemplate>
    {
        ["engage_support"] = new MatchupTemplate(
            Strings.T("matchupKnowledge.engageSupport.danger"),
            Strings.T("matchupKnowledge.engageSupport.opportunity"),
            Strings.T("matchupKnowledge.engageSupport.playstyle"),
            Strings.T("matchupKnowledge.engageSupport.compact"),
            Strings.T("matchupKnowledge.engageSupport.defaultSpike"),
            Strings.T("matchupKnowledge.engageSupport.itemHint")),
        ["hook_support"] = new MatchupTemplate(
            Strings.T("matchupKnowledge.hookSupport.danger"),
            Strings.T("matchupKnowledge.hookSupport.opportunity"),
            Strings.T("matchupKnowledge.hookSupport.playstyle"),
            Strings.T("matchupKnowledge.hookSupport.compact"),
            Strings.T("matchupKnowledge.hookSupport.defaultSpike"),
            Strings.T("matchupKnowledge.hookSupport.itemHint")),
        ["poke_support"] = new MatchupTemplate(
            Strings.T("matchupKnowledge.pokeSupport.danger"),
            Strings.T("matchupKnowledge.pokeSupport.opportunity"),
            Strings.T("matchupKnowledge.pokeSupport.playstyle"),
            Strings.T("matchupKnowledge.pokeSupport.compact"),
            Strings.T("matchupKnowledge.pokeSupport.defaultSpike"),
            Strings.T("matchupKnowledge.pokeSupport.itemHint")),
        ["enchanter_support"] = new MatchupTemplate(
            Strings.T("matchupKnowledge.enchanterSupport.danger"),
            Strings.T("matchupKnowledge.enchanterSupport.opportunity"),
            Strings.T("matchupKnowledge.enchanterSupport.playstyle"),
            Strings.T("matchupKnowledge.enchanterSupport.compact"),
            Strings.T("matchupKnowledge.enchanterSupport.defaultSpike"),
            Strings.T("matchupKnowledge.enchanterSupport.itemHint")),
        ["lane_bully_top"] = new MatchupTemplate(
            Strings.T("matchupKnowledge.laneBullyTop.danger"),
            Strings.T("matchupKnowledge.laneBullyTop.opportunity"),
            Strings.T("matchupKnowledge.laneBullyTop.playstyle"),
            Strings.T("matchupKnowledge.laneBullyTop.compact"),
            Strings.T("matchupKnowledge.laneBullyTop.defaultSpike"),
            Strings.T("matchupKnowledge.laneBullyTop.itemHint")),
        ["duelist_top"] = new MatchupTemplate(
            Strings.T("matchupKnowledge.duelistTop.danger"),
            Strings.T("matchupKnowledge.duelistTop.opportunity"),
            Strings.T("matchupKnowledge.duelistTop.playstyle"),
            Strings.T("matchupKnowledge.duelistTop.compact"),
            Strings.T("matchupKnowledge.duelistTop.defaultSpike"),
            Strings.T("matchupKnowledge.duelistTop.itemHint")),
        ["scaling_top"] = new MatchupTemplate(
            Strings.T("matchupKnowledge.scalingTop.danger"),
            Strings.T("matchupKnowledge.scalingTop.opportunity"),
            Strings.T("matchupKnowledge.scalingTop.playstyle"),
            Strings.T("matchupKnowledge.scalingTop.compact"),
            Strings.T("matchupKnowledge.scalingTop.defaultSpike"),
            null),
        ["ranged_top"] = new MatchupTemplate(
            Strings.T("matchupKnowledge.rangedTop.danger"),
            Strings.T("matchupKnowledge.rangedTop.opportunity"),
            Strings.T("matchupKnowledge.rangedTop.playstyle"),
            Strings.T("matchupKnowledge.rangedTop.compact"),
            Strings.T("matchupKnowledge.rangedTop.defaultSpike"),
            Strings.T("matchupKnowledge.rangedTop.itemHint")),
        ["assassin_mid"] = new MatchupTemplate(
            Strings.T("matchupKnowledge.assassinMid.danger"),
            Strings.T("matchupKnowledge.assassinMid.opportunity"),
            Strings.T("matchupKnowledge.assassinMid.playstyle"),
            Strings.T("matchupKnowledge.assassinMid.compact"),
            Strings.T("matchupKnowledge.assassinMid.defaultSpike"),
            Strings.T("matchupKnowledge.assassinMid.itemHint")),
        ["control_mage"] = new MatchupTemplate(
            Strings.T("matchupKnowledge.controlMage.danger"),
            Strings.T("matchupKnowledge.controlMage.opportunity"),
            Strings.T("matchupKnowledge.controlMage.playstyle"),
            Strings.T("matchupKnowledge.controlMage.compact"),
            Strings.T("matchupKnowledge.controlMage.defaultSpike"),
            Strings.T("matchupKnowledge.controlMage.itemHint")),
        ["scaling_mage"] = new MatchupTemplate(
            Strings.T("matchupKnowledge.scalingMage.danger"),
            Strings.T("matchupKnowledge.scalingMage.opportunity"),
            Strings.T("matchupKnowledge.scalingMage.playstyle"),
            Strings.T("matchupKnowledge.scalingMage.compact"),
            Strings.T("matchupKnowledge.scalingMage.defaultSpike"),
            null),
        ["lane_bully_adc"] = new MatchupTemplate(
            Strings.T("matchupKnowledge.laneBullyAdc.danger"),
            Strings.T("matchupKnowledge.laneBullyAdc.opportunity"),
            Strings.T("matchupKnowledge.laneBullyAdc.playstyle"),
            Strings.T("matchupKnowledge.laneBullyAdc.compact"),
            Strings.T("matchupKnowledge.laneBullyAdc.defaultSpike"),
            Strings.T("matchupKnowledge.laneBullyAdc.itemHint")),
        ["all_in_adc"] = new MatchupTemplate(
            Strings.T("matchupKnowledge.allInAdc.danger"),
            Strings.T("matchupKnowledge.allInAdc.opportunity"),
            Strings.T("matchupKnowledge.allInAdc.playstyle"),
            Strings.T("matchupKnowledge.allInAdc.compact"),
            Strings.T("matchupKnowledge.allInAdc.defaultSpike"),
            null),
        ["scaling_adc"] = new MatchupTemplate(
            Strings.T("matchupKnowledge.scalingAdc.danger"),
            Strings.T("matchupKnowledge.scalingAdc.opportunity"),
            Strings.T("matchupKnowledge.scalingAdc.playstyle"),
            Strings.T("matchupKnowledge.scalingAdc.compact"),
            Strings.T("matchupKnowledge.scalingAdc.defaultSpike"),
            null),
        ["early_jungler"] = new MatchupTemplate(
            Strings.T("matchupKnowledge.earlyJungler.danger"),
            Strings.T("matchupKnowledge.earlyJungler.opportunity"),
            Strings.T("matchupKnowledge.earlyJungler.playstyle"),
            Strings.T("matchupKnowledge.earlyJungler.compact"),
            Strings.T("matchupKnowledge.earlyJungler.defaultSpike"),
            null),
        ["assassin_jungler"] = new MatchupTemplate(
            Strings.T("matchupKnowledge.assassinJungler.danger"),
            Strings.T("matchupKnowledge.assassinJungler.opportunity"),
            Strings.T("matchupKnowledge.assassinJungler.playstyle"),
            Strings.T("matchupKnowledge.assassinJungler.compact"),
            Strings.T("matchupKnowledge.assassinJungler.defaultSpike"),
            Strings.T("matchupKnowledge.assassinJungler.itemHint")),
        ["farming_jungler"] = new MatchupTemplate(
            Strings.T("matchupKnowledge.farmingJungler.danger"),
            Strings.T("matchupKnowledge.farmingJungler.opportunity"),
            Strings.T("matchupKnowledge.farmingJungler.playstyle"),
            Strings.T("matchupKnowledge.farmingJungler.compact"),
            Strings.T("matchupKnowledge.farmingJungler.defaultSpike"),
            null),
        ["tank_jungler"] = new MatchupTemplate(
            Strings.T("matchupKnowledge.tankJungler.danger"),
            Strings.T("matchupKnowledge.tankJungler.opportunity"),
            Strings.T("matchupKnowledge.tankJungler.playstyle"),
            Strings.T("matchupKnowledge.tankJungler.compact"),
            Strings.T("matchupKnowledge.tankJungler.defaultSpike"),
            Strings.T("matchupKnowledge.tankJungler.itemHint")),
    };
    /// <summary>
    /// These power-spike texts are shared by many rules and resolved here once per field, not once
    /// per entry. They must be declared before ChampionRules because static initializers run top to
    /// bottom. If they were moved below it, they would still be null when the rule table is built.
    /// </summary>
    private static readonly string Level2 = Strings.T("matchupKnowledge.spike.level2");
    private static readonly string Level2To3 = Strings.T("matchupKnowledge.spike.level2to3");
    private static readonly string Level3 = Strings.T("matchupKnowledge.spike.level3");
    private static readonly string Level1To3 = Strings.T("matchupKnowledge.spike.level1to3");
    /// <summary>
    /// Level3And6 is shared by Aatrox, Illaoi, Camille, Fizz and Samira, across the top, mid and
    /// adc archetypes.
    /// </summary>
    private static readonly string Level3And6 = Strings.T("matchupKnowledge.spike.level3And6");
    /// <summary>
    /// Level6 backs more rules than any other constant here, across top, mid and jungle archetypes,
    /// so a change to its translation reaches the widest set of champions.
    /// </summary>
    private static readonly string Level6 = Strings.T("matchupKnowledge.spike.level6");
    private static readonly string Level6AndFirstItem = Strings.T("matchupKnowledge.spike.level6AndFirstItem");
    /// <summary>
    /// Used by both Kayle and Kassadin in ChampionRules.
    /// </summary>
    private static readonly string Level6_11_16 = Strings.T("matchupKnowledge.spike.level6_11_16");
    /// <summary>
    /// Level2And6 is shared by Talon, Yasuo and Yone in mid and by Miss Fortune among the adcs.
    /// </summary>
    private static readonly string Level2And6 = Strings.T("matchupKnowledge.spike.level2And6");
    /// <summary>
    /// From here through Level6AndEvolutions, each constant backs exactly one rule: Viktor, Veigar,
    /// Aurelion Sol, Ashe and Kai'Sa in turn. Because the fields are private, ChampionRules is
    /// their only reader, so editing one of them affects only that champion.
    /// </summary>
    private static readonly string FirstUpgradeAndLevel6 = Strings.T("matchupKnowledge.spike.firstUpgradeAndLevel6");
    private static readonly string Level6AndStacks = Strings.T("matchupKnowledge.spike.level6AndStacks");
    private static readonly string Level9Plus = Strings.T("matchupKnowledge.spike.level9Plus");
    private static readonly string Level1And6 = Strings.T("matchupKnowledge.spike.level1And6");
    private static readonly string Level6AndEvolutions = Strings.T("matchupKnowledge.spike.level6AndEvolutions");
    /// <summary>
    /// TwoToThreeItems is shared by Jinx, Kog'Maw and Aphelios. Level6AndTwoItems on the next line
    /// is shared by Twitch, Xayah and Master Yi. Editing either key's translation changes the spike
    /// text of all three champions that use it.
    /// </summary>
    private static readonly string TwoToThreeItems = Strings.T("matchupKnowledge.spike.twoToThreeItems");
    private static readonly string Level6AndTwoItems = Strings.T("matchupKnowledge.spike.level6AndTwoItems");
    /// <summary>
    /// Level6AndObjectives, FirstItem and Level4To6 each feed a single jungler rule: Bel'Veth, Udyr
    /// and Zac respectively.
    /// </summary>
    private static readonly string Level6AndObjectives = Strings.T("matchupKnowledge.spike.level6AndObjectives");
    private static readonly string FirstItem = Strings.T("matchupKnowledge.spike.firstItem");
    private static readonly string Level4To6 = Strings.T("matchupKnowledge.spike.level4to6");

    /// <summary>
    /// Maps champion names, spaces and apostrophes included (such as "Vel'Koz" or "Renata Glasc"),
    /// to a rule, matched exactly and case-sensitively. The arguments are, in order: an archetype
    /// key, and every one used here is a key of ArchetypeTemplates. Next comes a literal ability
    /// code such as "W-Q" or "Q/passive", which is not passed through Strings.T. Then come a spike
    /// string and a fourth argument that is null for every champion except Soraka. The enchanter
    /// supports and Senna pass an empty string as the spike. A duplicate name would overwrite the
    /// earlier entry.
    /// </summary>
    public static readonly IReadOnlyDictionary<string, ChampionMatchupRule> ChampionRules = new Dictionary<string, ChampionMatchupRule>
    {
        ["Leona"] = new("engage_support", "E", Level2, null),
        ["Rell"] = new("engage_support", "W", Level2, null),
        ["Rakan"] = new("engage_support", "W", Level2To3, null),
        ["Alistar"] = new("engage_support", "W-Q", Level2To3, null),
        ["Braum"] = new("engage_support", "Q/passive", Level2, null),
        ["Nautilus"] = new("hook_support", "Q", Level2, null),
        ["Blitzcrank"] = new("hook_support", "Q", Level2, null),
        ["Thresh"] = new("hook_support", "Q/E", Level2, null),
        ["Pyke"] = new("hook_support", "Q/E", Level2To3, null),
        ["Morgana"] = new("poke_support", "Q", Level3, null),
        ["Lux"] = new("poke_support", "Q/E", Level3, null),
        ["Brand"] = new("poke_support", "W/Q", Level3, null),
        ["Zyra"] = new("poke_support", "E", Level3, null),
        ["Karma"] = new("poke_support", "Q", Level1To3, null),
        ["Vel'Koz"] = new("poke_support", "Q/E", Level3, null),
        ["Xerath"] = new("poke_support", "E", Level3, null),
        ["Lulu"] = new("enchanter_support", "E/W", "", null),
        ["Janna"] = new("enchanter_support", "Q/R", "", null),
        ["Nami"] = new("enchanter_support", "Q/E", "", null),
        ["Milio"] = new("enchanter_support", "Q/E", "", null),
        ["Renata Glasc"] = new("enchanter_support", "Q/W", "", null),
        ["Soraka"] = new("enchanter_support", "W/E", "", Strings.T("matchupKnowledge.championOverride.soraka.itemHint")),
        ["Sona"] = new("enchanter_support", "W", "", null),
        ["Yuumi"] = new("enchanter_support", "E", "", null),
        ["Senna"] = new("poke_support", "Q/W", "", null),

        ["Darius"] = new("lane_bully_top", "E/Q", Level1To3, null),
        ["Sett"] = new("lane_bully_top", "E/W", Level2To3, null),
        ["Renekton"] = new("lane_bully_top", "E/W", Level3, null),
        ["Aatrox"] = new("lane_bully_top", "Q", Level3And6, null),
        ["Illaoi"] = new("lane_bully_top", "E", Level3And6, null),
        ["Garen"] = new("lane_bully_top", "Q/E", Level6, null),
        ["Fiora"] = new("duelist_top", "W", Level6, null),
        ["Jax"] = new("duelist_top", "E", Level6, null),
        ["Camille"] = new("duelist_top", "E", Level3And6, null),
        ["Gwen"] = new("duelist_top", "W/E", Level6, null),
        ["Mordekaiser"] = new("duelist_top", "E/R", Level6, null),
        ["Tryndamere"] = new("duelist_top", "E/R", Level6, null),
        ["Nasus"] = new("scaling_top", "W/R", Level6AndFirstItem, null),
        ["Kayle"] = new("scaling_top", "R", Level6_11_16, null),
        ["Cho'Gath"] = new("scaling_top", "Q", Level6, null),
        ["Ornn"] = new("scaling_top", "R", Level6, null),
        ["Teemo"] = new("ranged_top", "Q/W", Level1To3, null),
        ["Quinn"] = new("ranged_top", "E", Level2, null),
        ["Vayne"] = new("ranged_top", "E/Q", Level2To3, null),

        ["Zed"] = new("assassin_mid", "W/R", Level6, null),
        ["Fizz"] = new("assassin_mid", "E/R", Level3And6, null),
        ["Akali"] = new("assassin_mid", "E/R", Level6, null),
        ["Katarina"] = new("assassin_mid", "E/R", Level6, null),
        ["LeBlanc"] = new("assassin_mid", "W/E", Level2To3, null),
        ["Talon"] = new("assassin_mid", "W/Q", Level2And6, null),
        ["Yasuo"] = new("assassin_mid", "W/E", Level2And6, null),
        ["Yone"] = new("assassin_mid", "E/Q3", Level2And6, null),
        ["Annie"] = new("control_mage", "passive/R", Level6, null),
        ["Ahri"] = new("control_mage", "E", Level6, null),
        ["Syndra"] = new("control_mage", "E", Level6, null),
        ["Orianna"] = new("control_mage", "Q/R", Level6, null),
        ["Viktor"] = new("control_mage", "W/E", FirstUpgradeAndLevel6, null),
        ["Veigar"] = new("scaling_mage", "E", Level6AndStacks, null),
        ["Kassadin"] = new("scaling_mage", "R", Level6_11_16, null),
        ["Aurelion Sol"] = new("scaling_mage", "W/E", Level9Plus, null),

        ["Caitlyn"] = new("lane_bully_adc", "Q/E", Level1To3, null),
        ["Draven"] = new("lane_bully_adc", "Q/E", Level2, null),
        ["Miss Fortune"] = new("lane_bully_adc", "Q/E", Level2And6, null),
        ["Ashe"] = new("lane_bully_adc", "W/R", Level1And6, null),
        ["Varus"] = new("lane_bully_adc", "Q/E", Level3, null),
        ["Samira"] = new("all_in_adc", "W/E", Level3And6, null),
        ["Tristana"] = new("all_in_adc", "W/E", Level2To3, null),
        ["Nilah"] = new("all_in_adc", "W/E", Level2To3, null),
        ["Kai'Sa"] = new("all_in_adc", "E/R", Level6AndEvolutions, null),
        ["Jinx"] = new("scaling_adc", "E/passive", TwoToThreeItems, null),
        ["Kog'Maw"] = new("scaling_adc", "W", TwoToThreeItems, null),
        ["Twitch"] = new("scaling_adc", "Q/R", Level6AndTwoItems, null),
        ["Xayah"] = new("scaling_adc", "E/R", Level6AndTwoItems, null),
        ["Aphelios"] = new("scaling_adc", "arme/R", TwoToThreeItems, null),

        ["Lee Sin"] = new("early_jungler", "Q", Level3, null),
        ["Elise"] = new("early_jungler", "E", Level3, null),
        ["Jarvan IV"] = new("early_jungler", "E-Q", Level2To3, null),
        ["Xin Zhao"] = new("early_jungler", "E/W", Level3, null),
        ["Warwick"] = new("early_jungler", "W/E", Level3, null),
        ["Volibear"] = new("early_jungler", "Q/E", Level3, null),
        ["Kha'Zix"] = new("assassin_jungler", "E/Q", Level6, null),
        ["Rengar"] = new("assassin_jungler", "passive/R", Level6, null),
        ["Evelynn"] = new("assassin_jungler", "W/R", Level6, null),
        ["Nocturne"] = new("assassin_jungler", "R", Level6, null),
        ["Shaco"] = new("assassin_jungler", "Q", Level2To3, null),
        ["Master Yi"] = new("farming_jungler", "Q/R", Level6AndTwoItems, null),
        ["Bel'Veth"] = new("farming_jungler", "E", Level6AndObjectives, null),
        ["Karthus"] = new("farming_jungler", "R", Level6, null),
        ["Udyr"] = new("farming_jungler", "stances", FirstItem, null),
        ["Amumu"] = new("tank_jungler", "Q/R", Level6, null),
        ["Sejuani"] = new("tank_jungler", "Q/R", Level6, null),
        ["Zac"] = new("tank_jungler", "E", Level4To6, null),
        ["Vi"] = new("tank_jungler", "Q/R", Level6, null),
    };

    /// <summary>
    /// Role membership is derived rather than listed: a champion counts as a support when its
    /// archetype ends in "support", so all four support archetypes qualify, including poke_support
    /// for Senna. Top and mid archetypes such as ranged_top or control_mage end in none of the
    /// three suffixes, so those champions appear in no role set. A new archetype joins a set only
    /// if it uses a matching suffix. Placing these fields above ChampionRules would make the
    /// initializer read a null dictionary and fail during type initialization.
    /// </summary>
    public static readonly IReadOnlySet<string> SupportChampions = ChampionRules.Where(kv => kv.Value.Archetype.EndsWith("support")).Select(kv => kv.Key).ToHashSet();
    /// <summary>
    /// The "adc" suffix picks up lane_bully_adc, all_in_adc and scaling_adc; Kai'Sa, for example,
    /// enters through all_in_adc. Each set is a HashSet with the default case-sensitive comparer,
    /// exposed as IReadOnlySet, so membership checks are hash lookups on the exact name.
    /// </summary>
    public static readonly IReadOnlySet<string> AdcChampions = ChampionRules.Where(kv => kv.Value.Archetype.EndsWith("adc")).Select(kv => kv.Key).ToHashSet();
    /// <summary>
    /// The "jungler" suffix covers the early, assassin, farming and tank jungler archetypes. The
    /// three suffixes end in different letters, so no archetype can end in two of them, and a
    /// champion lands in at most one of the three sets.
    /// </summary>
    public static readonly IReadOnlySet<string> JungleChampions = ChampionRules.Where(kv => kv.Value.Archetype.EndsWith("jungler")).Select(kv => kv.Key).ToHashSet();
}
