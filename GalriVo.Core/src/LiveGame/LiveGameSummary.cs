/*
 * Live game snapshot: game time, optional local gold, players and the raw JSON.
 */
using System.Text.Json;

namespace GalriVo.Core.LiveGame;

public sealed record LiveGameSummary(
    double GameTime,
    double? LocalGold,
    IReadOnlyList<LivePlayerSummary> Players,
    JsonElement RawData);
