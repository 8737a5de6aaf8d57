/*
 * Declares the value sets the item engine works with: champion archetypes, item classes, item
 * roles, build stages, problem types and build families. Nothing here assigns or compares them.
 */
namespace GalriVo.Core.ItemEngine;

/// <summary>
/// Holds the same eleven names as ClassicArchetype but in a different order: Tank is 7 here and 4
/// there, and ApMage is 4 here. A cast by integer value between the two does not keep the names.
/// </summary>
public enum ChampionArchetype
{
    Marksman, AdCaster, AdAssassin, AdBruiser,
    ApMage, ApAssassin, ApBruiser,
    Tank, Enchanter, TankSupport, Hybrid
}

public enum ItemClass
{
    Marksman,
    AdCaster,
    Assassin,
    Bruiser,
    Mage,
    ApBruiser,
    Tank,
    Enchanter,
    Defensive,
    Boots,
    Generic
}

public enum ItemRole
{
    PhysicalOffense,
    MagicOffense,
    AttackSpeed,
    CriticalStrike,
    OnHit,
    Spellblade,
    Lethality,
    ArmorPenetration,
    MagicPenetration,
    Health,
    Armor,
    MagicResist,
    Shield,
    Sustain,
    Tenacity,
    AntiHeal,
    AntiCrit,
    AntiAttackSpeed,
    AntiTank,
    AntiBurst,
    Teamfight,
    Waveclear,
    Movement,
    Engage,
    Peel,
    Poke,
    SupportPower,
    Mana
}

public enum BuildStage
{
    Early,
    Mid,
    Late
}

public enum ProblemType
{
    PhysicalDamage,
    MagicDamage,
    Healing,
    CriticalStrike,
    AttackSpeed,
    Frontline,
    Burst,
    CrowdControl
}

public enum BuildFamily
{
    Crit,
    OnHit,
    Lethality,
    LethalityCrit,
    AdCaster,
    ApBurst,
    ApDps,
    Bruiser,
    Tank,
    Enchanter,
    TankSupport,
    Hybrid,
    Defensive,
    Boots,
    Generic
}
