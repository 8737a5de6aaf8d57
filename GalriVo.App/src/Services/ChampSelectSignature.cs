/*
 * Flattens champion-select state into one delimited text key: the local cell (or "-"), the local
 * action champion, the timer phase, each team's players as colon-joined fields ending in ';', then
 * the bans.
 */
using System.Text;
using GalriVo.LeagueClient;
namespace GalriVo.App.Services;
public static class ChampSelectSignature
{
    public static string Compute(ChampSelectData data)
    {
        var builder = new StringBuilder(256);
        builder.Append(data.LocalPlayerCellId?.ToString() ?? "-").Append('|');
        builder.Append(data.LocalActionChampionId).Append('|');
        builder.Append(data.TimerPhase).Append('|');
        AppendTeam(builder, data.Allies);
        builder.Append('|');
        AppendTeam(builder, data.Enemies);
        builder.Append('|');
        // Each ban id is followed by a comma, so the key ends with ',' when there are bans and
        // with '|' when there are none.
        foreach (var id in data.BannedChampionIds) builder.Append(id).Append(',');
        return builder.ToString();
    }

    private static void AppendTeam(StringBuilder builder, IReadOnlyList<ChampSelectPlayer> players)
    {
        foreach (var player in players)
            builder.Append(player.CellId).Append(':')
                .Append(player.ChampionId).Append(':')
                .Append(player.ChampionPickIntent).Append(':')
                .Append(player.AssignedPosition).Append(':')
                .Append(player.SummonerId?.ToString() ?? "-").Append(';');
    }
}
