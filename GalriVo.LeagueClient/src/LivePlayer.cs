/*
 * Immutable snapshot of one player in a live game, with a derived KDA.
 */
namespace GalriVo.LeagueClient;

public sealed record LivePlayer(
    string SummonerName,
    string RiotId,
    string ChampionName,
    string Team,
    int Level,
    string Position,
    bool IsBot,
    bool IsDead,
    double RespawnTimer,
    LiveScore Score,
    IReadOnlyList<LiveItem> Items)
{
    /// <summary>
    /// Zero deaths count as one, so 4 kills, 2 assists and 0 deaths give 6.
    /// </summary>
    public double Kda => (Score.Kills + Score.Assists) / (double)Math.Max(1, Score.Deaths);
}
