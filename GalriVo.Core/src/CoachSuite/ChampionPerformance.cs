/*
 * Immutable value record carrying a champion's name, role, game count and averaged statistics.
 */
namespace GalriVo.Core.CoachSuite;

public sealed record ChampionPerformance(
    string ChampionName,
    string PrimaryRole,
    int Games,
    double WinRate,
    double AverageKda,
    double AverageCsPerMinute,
    double AverageKillParticipation);
