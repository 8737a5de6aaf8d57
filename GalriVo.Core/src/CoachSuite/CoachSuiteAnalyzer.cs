/*
 * Immutable records carrying post-game statistics: averages with per-metric deltas, ranked
 * standing with a point series, and four per-metric time series; no computation happens here.
 */
using System;
using System.Collections.Generic;

namespace GalriVo.Core.CoachSuite;

public sealed record HistoricalComparison(
    string Scope,
    int SampleSize,
    double WinRate,
    double AverageCsPerMinute,
    double AverageVisionPerMinute,
    double AverageKillParticipation,
    double AverageDeathsPerTenMinutes,
    double CsPerMinuteDelta,
    double VisionPerMinuteDelta,
    double KillParticipationDelta,
    double DeathsPerTenMinutesDelta);

/// <summary>
/// CurrentTier and CurrentDivision are nullable; CurrentLeaguePoints is a plain int.
/// </summary>
public sealed record RankedProgression(
    IReadOnlyList<PostGameTrendPoint> Points,
    string? CurrentTier,
    string? CurrentDivision,
    int CurrentLeaguePoints,
    double NetLadderPoints);

/// <summary>
/// One timestamped value, the element type of every series in RankedProgression and PostGameTrends.
/// </summary>
public sealed record PostGameTrendPoint(DateTimeOffset CompletedAt, double Value);

public sealed record PostGameTrends(
    IReadOnlyList<PostGameTrendPoint> CsPerMinute,
    IReadOnlyList<PostGameTrendPoint> VisionPerMinute,
    IReadOnlyList<PostGameTrendPoint> KillParticipation,
    IReadOnlyList<PostGameTrendPoint> DeathsPerTenMinutes);
