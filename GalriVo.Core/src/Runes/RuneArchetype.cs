/*
 * Rune archetypes for champions, plus a rune page's variant: standard, aggressive or defensive.
 */
namespace GalriVo.Core.Runes;

public enum RuneArchetype
{
    Marksman, AdCaster, Bruiser, Tank, Mage, DotMage,
    Assassin, Enchanter, EngageSupport, ApSupport, Hybrid
}

public enum RuneVariant { Standard, Aggressive, Defensive }
