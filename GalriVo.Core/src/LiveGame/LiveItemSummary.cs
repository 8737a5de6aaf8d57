namespace GalriVo.Core.LiveGame;

/// <summary>
/// One item of a player's inventory. <see cref="Consumable"/> marks consumable items.
/// </summary>
public sealed record LiveItemSummary(string Name, bool Consumable, int Price);
