/*
 * Maps live-game client data into summary records and item-engine inputs. ToSummary sends each
 * player through ToPlayerSummary, whose items keep their price, while ToEnemyContext turns items
 * into OwnedItem values that keep the item id instead.
 */
using GalriVo.Core.ItemEngine;
using GalriVo.Core.LiveGame;
using GalriVo.LeagueClient;

namespace GalriVo.App.Services;

public static class LiveGameAdapter
{
    public static LiveGameSummary ToSummary(LiveGameData game)
    {
        // ToList copies the players into a new list rather than keeping a lazy query over the
        // game's collection.
        return new LiveGameSummary(
            game.GameTime,
            game.LocalGold,
            game.Players.Select(ToPlayerSummary).ToList(),
            game.RawData);
    }

    public static LivePlayerSummary ToPlayerSummary(LivePlayer player)
    {
        return new LivePlayerSummary(
            player.SummonerName,
            player.RiotId,
            player.ChampionName,
            player.Team,
            player.Level,
            player.Position,
            player.IsBot,
            player.IsDead,
            player.RespawnTimer,
            new LiveScoreSummary(
                player.Score.Kills,
                player.Score.Deaths,
                player.Score.Assists,
                player.Score.CreepScore,
                player.Score.WardScore),
            player.Items.Select(ToItemSummary).ToList());
    }

    private static LiveItemSummary ToItemSummary(LiveItem item)
    {
        return new LiveItemSummary(item.Name, item.Consumable, item.Price);
    }

    public static OwnedItem ToOwnedItem(LiveItem item)
    {
        return new OwnedItem(item.Name, item.Consumable, item.ItemId);
    }

    public static EnemyContext ToEnemyContext(LivePlayer player)
    {
        // Ward score, position and team are dropped; only kills, deaths, assists and creep score
        // reach the enemy context.
        return new EnemyContext(
            player.ChampionName,
            player.Level,
            player.Score.Kills,
            player.Score.Deaths,
            player.Score.Assists,
            player.Score.CreepScore,
            player.Items.Select(ToOwnedItem).ToList());
    }
}
