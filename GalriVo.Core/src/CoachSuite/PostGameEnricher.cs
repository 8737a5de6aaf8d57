/*
 * Fills in a post-game report from league client JSON payloads: profile and rank fields always,
 * and official match statistics when the latest history game can be tied to the player. Enrich
 * reads the account object, picks a rank entry through FindRank and asks FindOfficialMatch for
 * that player's stats. FindOfficialMatch rejects a game whose duration differs from the report's
 * by more than 600 seconds. With no match, only identity, rank and patch fields change; with one,
 * the counts are replaced and the per-minute rates are recomputed. The String, Int, Double and
 * Bool helpers return empty text, a fallback or null instead of throwing when a property is
 * missing or has the wrong type.
 */
using System.Text.Json;

namespace GalriVo.Core.CoachSuite;

public sealed class PostGameEnricher
{
    /// <summary>
    /// Maps a queue id to its display name; Enrich shows an id not listed here as "Queue N" when it
    /// is positive, and as empty text otherwise.
    /// </summary>
    private static readonly IReadOnlyDictionary<int, string> QueueNames = new Dictionary<int, string>
    {
        [400] = "Normal Draft",
        [420] = "Ranked Solo/Duo",
        [430] = "Normal Blind",
        [440] = "Ranked Flex",
        [450] = "ARAM",
        [480] = "Swiftplay",
        [490] = "Quickplay"
    };

    public PostGameReport Enrich(
        PostGameReport report,
        JsonElement? account,
        JsonElement? ranked,
        JsonElement? history,
        string patchVersion)
    {
        // A default JsonElement has ValueKind Undefined, so every helper read from profile then
        // yields empty text or zero.
        var profile = account is { ValueKind: JsonValueKind.Object } value ? value : default;
        var rank = FindRank(ranked);
        var official = FindOfficialMatch(history, profile, report.DurationSeconds);
        var gameName = String(profile, "gameName");
        var tagLine = String(profile, "tagLine");
        // The account payload may lack a display name; the report's own (live client Riot ID) stays then.
        var displayName = String(profile, "displayName") is { Length: > 0 } accountName ? accountName : report.DisplayName;
        // With no account gameName, the Riot ID is split at the first '#' only: "Name#EUW" gives
        // "Name" and "EUW", while "A#B#C" gives "A" and "B#C".
        if (gameName.Length == 0 && report.DisplayName.Contains('#'))
        {
            var parts = report.DisplayName.Split('#', 2);
            gameName = parts[0];
            tagLine = parts.ElementAtOrDefault(1) ?? "";
        }
        // Without an official match, the report's live kills, deaths, creep, vision and rates stay
        // unchanged.
        if (official is null)
        {
            return report with
            {
                GameName = gameName,
                TagLine = tagLine,
                DisplayName = displayName,
                SummonerLevel = Int(profile, "summonerLevel"),
                ProfileIconId = Int(profile, "profileIconId"),
                Tier = String(rank, "tier").ToUpperInvariant(),
                Division = (String(rank, "division").Length > 0 ? String(rank, "division") : String(rank, "rank")).ToUpperInvariant(),
                LeaguePoints = Int(rank, "leaguePoints"),
                Wins = Int(rank, "wins"),
                Losses = Int(rank, "losses"),
                PatchVersion = patchVersion
            };
        }

        var stats = official.Stats;
        // A missing or zero game duration falls back to the report's own duration.
        var duration = official.Duration > 0 ? official.Duration : report.DurationSeconds;
        // Minutes has a floor of one second (1/60) so the rates below never divide by zero; 1800
        // seconds gives 30 minutes.
        var minutes = Math.Max(1.0 / 60.0, duration / 60.0);
        var kills = Int(stats, "kills", report.Kills);
        var deaths = Int(stats, "deaths", report.Deaths);
        var assists = Int(stats, "assists", report.Assists);
        // Creep score counts lane minions plus neutral monsters, and the report's value is only
        // the fallback for the minion part. For example, 180 + 20 = 200 over 30 minutes gives 6.67
        // per minute.
        var creep = Int(stats, "totalMinionsKilled", report.CreepScore) + Int(stats, "neutralMinionsKilled");
        var vision = Double(stats, "visionScore", report.VisionScore);
        // The floor of 1 avoids division by zero. With 5 kills and 10 assists on a team with 25
        // kills, participation is 60, and the clamp holds the result between 0 and 100.
        var teamKills = Math.Max(1, official.TeamKills);
        return report with
        {
            GameName = gameName,
            TagLine = tagLine,
            DisplayName = displayName,
            SummonerLevel = Int(profile, "summonerLevel"),
            ProfileIconId = Int(profile, "profileIconId"),
            Tier = String(rank, "tier").ToUpperInvariant(),
            Division = (String(rank, "division").Length > 0 ? String(rank, "division") : String(rank, "rank")).ToUpperInvariant(),
            LeaguePoints = Int(rank, "leaguePoints"),
            Wins = Int(rank, "wins"),
            Losses = Int(rank, "losses"),
            MatchId = official.MatchId,
            Result = official.Win == true ? "WIN" : official.Win == false ? "LOSS" : "UNKNOWN",
            QueueId = official.QueueId,
            QueueName = QueueNames.GetValueOrDefault(official.QueueId, official.QueueId > 0 ? $"Queue {official.QueueId}" : ""),
            PatchVersion = official.Patch.Length > 0 ? official.Patch : patchVersion,
            OfficialData = true,
            DataSource = "league-client-match-history",
            DurationSeconds = duration,
            Kills = kills,
            Deaths = deaths,
            Assists = assists,
            CreepScore = creep,
            VisionScore = vision,
            CsPerMinute = creep / minutes,
            VisionPerMinute = vision / minutes,
            KillParticipation = Math.Clamp((kills + assists) * 100.0 / teamKills, 0, 100),
            DeathsPerTenMinutes = deaths * 10.0 / minutes
        };
    }

    /// <summary>
    /// Gathers rank entries from the "queues" array and the values of the "queueMap" object. It
    /// returns the first entry whose queueType plus queue text contains "SOLO" in any case,
    /// otherwise the first entry, otherwise an Undefined element that leaves rank fields empty or
    /// zero.
    /// </summary>
    private static JsonElement FindRank(JsonElement? payload)
    {
        if (payload is not { ValueKind: JsonValueKind.Object } value) return default;
        var entries = new List<JsonElement>();
        if (value.TryGetProperty("queues", out var queues) && queues.ValueKind == JsonValueKind.Array)
        {
            entries.AddRange(queues.EnumerateArray().Where(value => value.ValueKind == JsonValueKind.Object));
        }
        if (value.TryGetProperty("queueMap", out var map) && map.ValueKind == JsonValueKind.Object)
        {
            entries.AddRange(map.EnumerateObject().Select(value => value.Value).Where(value => value.ValueKind == JsonValueKind.Object));
        }
        var solo = entries.FirstOrDefault(value => (String(value, "queueType") + String(value, "queue")).Contains("SOLO", StringComparison.OrdinalIgnoreCase));
        return solo.ValueKind == JsonValueKind.Object ? solo : entries.FirstOrDefault();
    }

    private static OfficialMatch? FindOfficialMatch(JsonElement? payload, JsonElement profile, double expectedDuration)
    {
        if (payload is not { ValueKind: JsonValueKind.Object }) return null;
        var root = payload.Value;
        if (!root.TryGetProperty("games", out var games)) return null;
        // The game list may sit directly under "games" or one level deeper, inside a "games"
        // object.
        if (games.ValueKind == JsonValueKind.Object && games.TryGetProperty("games", out var nestedGames)) games = nestedGames;
        if (games.ValueKind != JsonValueKind.Array) return null;
        // Only the first object in the list is examined, so older games are never searched.
        var game = games.EnumerateArray().FirstOrDefault(value => value.ValueKind == JsonValueKind.Object);
        if (game.ValueKind != JsonValueKind.Object) return null;
        var duration = Double(game, "gameDuration");
        // The check is skipped when either duration is zero. A 2500-second game against an
        // expected 1800 seconds differs by 700, which is more than 600, so the game is rejected.
        if (duration > 0 && expectedDuration > 0 && Math.Abs(duration - expectedDuration) > 600) return null;
        if (!game.TryGetProperty("participants", out var participants) || participants.ValueKind != JsonValueKind.Array) return null;
        var playersByParticipant = new Dictionary<int, JsonElement>();
        if (game.TryGetProperty("participantIdentities", out var identities) && identities.ValueKind == JsonValueKind.Array)
        {
            foreach (var identity in identities.EnumerateArray())
            {
                // Each participantId is linked to its player object. A missing id reads as 0, and
                // a repeated id keeps the later player.
                if (identity.TryGetProperty("player", out var player)) playersByParticipant[Int(identity, "participantId")] = player;
            }
        }
        // Empty values are filtered out, so a participant without an identity, whose fields all
        // read as "", can never match on them.
        var identifiers = new[] { String(profile, "puuid"), String(profile, "summonerId"), String(profile, "id") }.Where(value => value.Length > 0).ToHashSet(StringComparer.OrdinalIgnoreCase);
        var names = new[] { String(profile, "gameName"), String(profile, "displayName") }.Where(value => value.Length > 0).ToHashSet(StringComparer.OrdinalIgnoreCase);
        JsonElement selected = default;
        foreach (var participant in participants.EnumerateArray())
        {
            playersByParticipant.TryGetValue(Int(participant, "participantId"), out var identity);
            var ids = new[] { String(identity, "puuid"), String(identity, "summonerId") };
            var fields = new[] { String(identity, "gameName"), String(identity, "summonerName"), String(identity, "displayName") };
            // The first participant matching any id or any name, ignoring case, is chosen.
            if (ids.Any(identifiers.Contains) || fields.Any(names.Contains))
            {
                selected = participant;
                break;
            }
        }
        // A lone participant is accepted even when no id or name matched.
        if (selected.ValueKind != JsonValueKind.Object && participants.GetArrayLength() == 1) selected = participants[0];
        if (selected.ValueKind != JsonValueKind.Object || !selected.TryGetProperty("stats", out var stats)) return null;
        var teamId = Int(selected, "teamId");
        // Team kills are summed over participants sharing the selected teamId. If teamId is absent
        // everywhere, all participants read as 0, so the whole game's kills count.
        var teamKills = participants.EnumerateArray().Where(value => Int(value, "teamId") == teamId)
            .Sum(value => value.TryGetProperty("stats", out var entryStats) ? Int(entryStats, "kills") : 0);
        // Clone keeps the stats element usable after the source JsonDocument is disposed. Win
        // becomes null unless "win" is a JSON boolean.
        return new OfficialMatch(String(game, "gameId"), duration, Int(game, "queueId"), String(game, "gameVersion"), Bool(stats, "win"), stats.Clone(), teamKills);
    }

    private static string String(JsonElement value, string key)
    {
        // ToString returns a string's value or a number's raw text, and the result is trimmed.
        return value.ValueKind == JsonValueKind.Object && value.TryGetProperty(key, out var item) ? item.ToString().Trim() : "";
    }

    private static int Int(JsonElement value, string key, int fallback = 0)
    {
        // A JSON number must fit an Int32 with no fraction, so 3.5 or 3000000000 returns the
        // fallback. String values are parsed as integers.
        return value.ValueKind == JsonValueKind.Object && value.TryGetProperty(key, out var item) &&
               (item.ValueKind == JsonValueKind.Number ? item.TryGetInt32(out var number) : int.TryParse(item.ToString(), out number))
            ? number
            : fallback;
    }

    private static double Double(JsonElement value, string key, double fallback = 0)
    {
        // String values are parsed with the invariant culture, so "12.5" reads as 12.5 whatever
        // the machine's locale.
        return value.ValueKind == JsonValueKind.Object && value.TryGetProperty(key, out var item) &&
               (item.ValueKind == JsonValueKind.Number ? item.TryGetDouble(out var number) : double.TryParse(item.ToString(), System.Globalization.CultureInfo.InvariantCulture, out number))
            ? number
            : fallback;
    }

    private static bool? Bool(JsonElement value, string key)
    {
        // Only the JSON literals true and false count; a string such as "true" gives null.
        return value.ValueKind == JsonValueKind.Object && value.TryGetProperty(key, out var item) ? item.ValueKind switch
        {
            JsonValueKind.True => true,
            JsonValueKind.False => false,
            _ => null
        } : null;
    }

    private sealed record OfficialMatch(string MatchId, double Duration, int QueueId, string Patch, bool? Win, JsonElement Stats, int TeamKills);
}

public sealed record PostGameTimelineSnapshot(double GameTime, int CreepScore, int Deaths, int AllyKills, int EnemyKills);

public sealed record NextMatchGoal(string Code, string Title, string Metric, double Target, string Direction, double Baseline);
