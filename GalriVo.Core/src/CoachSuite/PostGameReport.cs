/*
 * Holds one finished game's coaching report as an immutable record: match stats, per-minute rates,
 * optional player and ranked profile fields, and optional coaching lists, goal and comparison.
 */
using System;
using System.Collections.Generic;

namespace GalriVo.Core.CoachSuite;

/// <summary>
/// Fields after DeathsPerTenMinutes are optional. Strings default to empty, except DataSource and
/// Result ("UNKNOWN"), and numbers default to zero. The three lists and both nested objects default
/// to null rather than empty, so readers must null-check them. Record equality compares those lists
/// by reference, not by contents.
/// </summary>
public sealed record PostGameReport(
    string ReportId,
    DateTimeOffset CompletedAt,
    string ChampionName,
    string Role,
    double DurationSeconds,
    int Kills,
    int Deaths,
    int Assists,
    int CreepScore,
    double VisionScore,
    double CsPerMinute,
    double VisionPerMinute,
    double KillParticipation,
    double DeathsPerTenMinutes,
    string DataSource = "live-client-final-snapshot",
    string GameName = "",
    string TagLine = "",
    string DisplayName = "",
    int SummonerLevel = 0,
    int ProfileIconId = 0,
    string Tier = "",
    string Division = "",
    int LeaguePoints = 0,
    int Wins = 0,
    int Losses = 0,
    string MatchId = "",
    string Result = "UNKNOWN",
    int QueueId = 0,
    string QueueName = "",
    string PatchVersion = "",
    bool OfficialData = false,
    int CsAt10 = 0,
    int DeathsBefore15 = 0,
    IReadOnlyList<string> Strengths = null,
    IReadOnlyList<string> Improvements = null,
    IReadOnlyList<string> KeyMoments = null,
    NextMatchGoal NextGoal = null,
    HistoricalComparison Comparison = null);
