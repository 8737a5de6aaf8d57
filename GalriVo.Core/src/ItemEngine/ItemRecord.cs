namespace GalriVo.Core.ItemEngine;

/// <summary>An item from Data Dragon's item.json, already filtered down to shop-eligible items.</summary>
public sealed record ItemRecord(
    int ItemId,
    string Name,
    int TotalCost,
    string Description,
    IReadOnlySet<ItemClass> Classes,
    IReadOnlySet<ItemRole> Roles,
    ItemRole? PrimaryRole,
    double Armor = 0,
    double MagicResist = 0,
    double Health = 0,
    double AttackDamage = 0,
    double AbilityPower = 0,
    double AttackSpeed = 0,
    double CriticalStrike = 0,
    double LifeSteal = 0,
    double MoveSpeed = 0,
    bool Boots = false);
