/*
 * Declares the value sets used to tag classic items and champions: champion archetypes, item
 * classes, build stages and the roles an item fills; this file holds no logic.
 */
namespace GalriVo.Core.ClassicItems;

public enum ClassicArchetype
{
    Marksman, AdCaster, AdAssassin, AdBruiser, Tank, ApMage, ApAssassin,
    ApBruiser, Enchanter, TankSupport, Hybrid
}

public enum ClassicItemClass
{
    Marksman, AdCaster, Assassin, Bruiser, Tank, Mage, ApBruiser,
    Enchanter, SupportTank, Jungle, Boots, Defensive, Generic
}

public enum ClassicItemStage { Early, Core, Mid, Late, Situational }

public enum ClassicItemRole
{
    PhysicalOffense, MagicOffense, AttackSpeed, CriticalStrike,
    ArmorPenetration, MagicPenetration, Health, Armor, MagicResist,
    Sustain, AntiHeal, AntiCrit, AntiAttackSpeed, AntiBurst, Teamfight,
    Mana, CooldownReduction, Movement, Tenacity, Support, GoldIncome,
    Jungle, Waveclear
}
