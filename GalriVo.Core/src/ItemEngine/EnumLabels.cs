/*
 * Turns four enums into fixed upper-case, underscore-separated codes through extension methods,
 * with one switch expression per enum. Any value that is not listed falls back to its ToString()
 * name, so a new enum member still yields text, but in the enum's own spelling rather than in this
 * code style.
 */
namespace GalriVo.Core.ItemEngine;

/// <summary>Stable English codes used as report identifiers; UI strings live elsewhere.</summary>
public static class EnumLabels
{
    /// <summary>
    /// BuildFamily and ChampionArchetype share codes such as AD_CASTER, TANK and HYBRID, so a code
    /// alone does not tell which enum it came from.
    /// </summary>
    public static string Label(this BuildFamily value) => value switch
    {
        BuildFamily.Crit => "CRIT",
        BuildFamily.OnHit => "ON_HIT",
        BuildFamily.Lethality => "LETHALITY",
        BuildFamily.LethalityCrit => "LETHALITY_CRIT",
        BuildFamily.AdCaster => "AD_CASTER",
        BuildFamily.ApBurst => "AP_BURST",
        BuildFamily.ApDps => "AP_DPS",
        BuildFamily.Bruiser => "BRUISER",
        BuildFamily.Tank => "TANK",
        BuildFamily.Enchanter => "ENCHANTER",
        BuildFamily.TankSupport => "TANK_SUPPORT",
        BuildFamily.Hybrid => "HYBRID",
        BuildFamily.Defensive => "DEFENSIVE",
        BuildFamily.Boots => "BOOTS",
        BuildFamily.Generic => "GENERIC",
        _ => value.ToString()
    };

    public static string Label(this ChampionArchetype value) => value switch
    {
        ChampionArchetype.Marksman => "MARKSMAN",
        ChampionArchetype.AdCaster => "AD_CASTER",
        ChampionArchetype.AdAssassin => "AD_ASSASSIN",
        ChampionArchetype.AdBruiser => "AD_BRUISER",
        ChampionArchetype.ApMage => "AP_MAGE",
        ChampionArchetype.ApAssassin => "AP_ASSASSIN",
        ChampionArchetype.ApBruiser => "AP_BRUISER",
        ChampionArchetype.Tank => "TANK",
        ChampionArchetype.Enchanter => "ENCHANTER",
        ChampionArchetype.TankSupport => "TANK_SUPPORT",
        ChampionArchetype.Hybrid => "HYBRID",
        _ => value.ToString()
    };

    /// <summary>
    /// An integer cast to BuildStage outside the three stages prints as its number, because
    /// ToString() on an undefined enum value yields digits.
    /// </summary>
    public static string Label(this BuildStage value) => value switch
    {
        BuildStage.Early => "EARLY",
        BuildStage.Mid => "MID",
        BuildStage.Late => "LATE",
        _ => value.ToString()
    };

    public static string Label(this ProblemType value) => value switch
    {
        ProblemType.PhysicalDamage => "PHYSICAL_DAMAGE",
        ProblemType.MagicDamage => "MAGIC_DAMAGE",
        ProblemType.Healing => "HEALING",
        ProblemType.CriticalStrike => "CRITICAL_STRIKE",
        ProblemType.AttackSpeed => "ATTACK_SPEED",
        ProblemType.Frontline => "FRONTLINE",
        ProblemType.Burst => "BURST",
        ProblemType.CrowdControl => "CROWD_CONTROL",
        _ => value.ToString()
    };
}
