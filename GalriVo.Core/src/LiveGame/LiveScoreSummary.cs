namespace GalriVo.Core.LiveGame;

/// <summary>KDA and farm snapshot of a player.</summary>
public sealed record LiveScoreSummary(
    int Kills,
    int Deaths,
    int Assists,
    int CreepScore,
    double WardScore);
