using System.Collections.Generic;

namespace GalriVo.Core.ItemEngine
{
    /// <summary>
    /// Represents the context of an enemy player, including champion name, stats, and items.
    /// </summary>
    /// <param name="ChampionName">Champion the enemy is playing</param>
    /// <param name="Level">Current level</param>
    /// <param name="Kills">Total kills</param>
    /// <param name="Deaths">Total deaths</param>
    /// <param name="Assists">Total assists</param>
    /// <param name="CreepScore">Minions/monsters killed</param>
    /// <param name="Items">Currently owned items</param>
    public sealed record EnemyContext(
        string ChampionName,
        int Level,
        int Kills,
        int Deaths,
        int Assists,
        int CreepScore,
        IReadOnlyList<OwnedItem> Items
    );

    /// <summary>
    /// Represents the context of the local player, including champion name and items.
    /// </summary>
    /// <param name="ChampionName">Local player's champion</param>
    /// <param name="Position">Lane position or role</param>
    /// <param name="Items">Currently owned items</param>
    public sealed record LocalPlayerContext(
        string ChampionName,
        string Position,
        IReadOnlyList<OwnedItem> Items
    );
}
