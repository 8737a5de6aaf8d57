namespace GalriVo.Core.LiveGame;

/// <summary>
/// One champion in a live game: the participant identity (summoner name / Riot ID),
/// lane position, respawn state, score and current inventory.
/// </summary>
public sealed record LivePlayerSummary(
    string SummonerName,
    string RiotId,
    string ChampionName,
    string Team,
    int Level,
    string Position,
    bool IsBot,
    bool IsDead,
    double RespawnTimer,
    LiveScoreSummary Score,
    IReadOnlyList<LiveItemSummary> Items);
