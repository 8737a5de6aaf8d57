/*
 * Holds a live game snapshot and answers lookups on it. Abilities are found by case-insensitive
 * key. The local player is found by matching the local summoner name against players' summoner
 * names first, then their Riot IDs.
 */
using System.Text.Json;

namespace GalriVo.LeagueClient;

public sealed record LiveGameData(
    double GameTime,
    string GameMode,
    string MapName,
    string LocalChampionName,
    string LocalSummonerName,
    int LocalLevel,
    double? LocalGold,
    IReadOnlyList<LivePlayer> Players,
    IReadOnlyList<LiveAbilityState> Abilities,
    JsonElement RawData)
{
    public LiveAbilityState? Ability(string key)
    {
        // The input is trimmed but each stored key is only upper-cased, so " q " finds key "Q" but
        // not " Q".
        var normalized = key.Trim().ToUpperInvariant();
        return Abilities.FirstOrDefault(a => a.Key.ToUpperInvariant() == normalized);
    }

    /// <summary>
    /// A summoner-name match on any player wins over a Riot ID match on an earlier player.
    /// </summary>
    public LivePlayer? LocalPlayer() =>
        Players.FirstOrDefault(p => PlayerIdentity.IsSamePlayer(p.SummonerName, LocalSummonerName)) ??
        Players.FirstOrDefault(p => PlayerIdentity.IsSamePlayer(p.RiotId, LocalSummonerName));
}

public static class PlayerIdentity
{
    public static bool IsSamePlayer(string? a, string? b)
    {
        if (string.IsNullOrEmpty(a) || string.IsNullOrEmpty(b))
        {
            return false;
        }

        if (string.Equals(a, b, StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        return string.Equals(GameNamePart(a), GameNamePart(b), StringComparison.OrdinalIgnoreCase);
    }

    private static string GameNamePart(string value)
    {
        var index = value.IndexOf('#');
        // "Name#EUW" yields "Name"; a value without '#' is compared whole.
        return index < 0 ? value : value[..index];
    }
}
