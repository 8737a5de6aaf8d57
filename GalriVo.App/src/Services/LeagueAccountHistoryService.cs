/*
 * Reads the running League client's summoner, ranked stats and 50 recent matches in parallel. Each
 * match in which the local player can be found becomes a PostGameReport, and those reports are
 * appended to the history store. Matches completed at or before the time written by ResetAsync are
 * dropped, so cleared games do not come back on the next refresh. The returned snapshot joins the
 * player id, level, icon and solo-queue rank. Every JSON read goes through lenient helpers that
 * return empty text, zero or null instead of throwing on missing or mistyped fields.
 */
using System.Text.Json;
using GalriVo.Core;
using GalriVo.Core.CoachSuite;
using GalriVo.Data;
using GalriVo.LeagueClient;
namespace GalriVo.App.Services;
/// <summary>
/// ImportedMatches is the number of reports appended by this one refresh, not the store's total.
/// </summary>
public sealed record LeagueAccountSnapshot(string RiotId, int Level, int ProfileIconId, string Rank,
    int LeaguePoints, int Wins, int Losses, int ImportedMatches);
public sealed class LeagueAccountHistoryService
{
    /// <summary>
    /// Holds the last reset time as Unix seconds; a missing or unreadable file means no cutoff.
    /// </summary>
    readonly string _resetMarkerPath;
    IChampionRepository champions;
    PostGameHistoryStore historyStore;

    public LeagueAccountHistoryService(IChampionRepository champions, PostGameHistoryStore historyStore)
    {
        this.champions = champions;
        this.historyStore = historyStore;
        _resetMarkerPath = AppPaths.In("history", "reset_before.txt");
    }

    public async Task<LeagueAccountSnapshot?> RefreshAsync(CancellationToken ct = default)
    {
        var connection = LeagueClientDiscovery.Find();
        if (connection is null) return null;
        using var client = new LeagueClient.LeagueClient(connection);
        var accountTask = client.GetCurrentSummonerAsync(ct);
        var rankedTask = client.GetCurrentRankedStatsAsync(ct);
        var historyTask = client.GetRecentMatchHistoryAsync(50, ct);
        // WhenAll rethrows when any request fails, so one failed request fails the whole refresh.
        await Task.WhenAll(accountTask, rankedTask, historyTask);

        var account = await accountTask;
        if (account is null) return null;
        DateTimeOffset resetBefore = await LoadResetBeforeAsync(ct);
        var reports = ParseMatches(account.Value, await historyTask)
            .Where(value => value.CompletedAt > resetBefore)
            .ToList();
        // Every refresh appends all surviving matches again; any deduplication depends on the
        // store, keyed by the "lcu-" report id and by the match id.
        await historyStore.AppendRangeAsync(reports, ct);

        var solo = FindSoloRank(await rankedTask);
        string gameName = Text(account.Value, "gameName");
        string tag = Text(account.Value, "tagLine");
        // gameName "Foo" with tagLine "EUW" gives "Foo#EUW", with no tag just "Foo", and with no
        // gameName the displayName is used.
        string riotId = gameName.Length > 0 ? gameName + (tag.Length > 0 ? "#" + tag : "") : Text(account.Value, "displayName");
        string tier = Text(solo, "tier").ToUpperInvariant();
        string division = Text(solo, "division");
        if (division.Length == 0) division = Text(solo, "rank");
        // Empty rank parts are dropped: "gold" and "ii" give "GOLD II", and an account with no
        // solo entry gives an empty string.
        return new LeagueAccountSnapshot(
            riotId,
            Int(account.Value, "summonerLevel"),
            Int(account.Value, "profileIconId"),
            string.Join(' ', new[] { tier, division.ToUpperInvariant() }.Where(value => value.Length > 0)),
            Int(solo, "leaguePoints"),
            Int(solo, "wins"),
            Int(solo, "losses"),
            reports.Count);
    }

    /// <summary>
    /// Records the current UTC time, so the next refresh skips every match completed up to now.
    /// </summary>
    public async Task ResetAsync(CancellationToken ct = default)
    {
        await historyStore.ClearAsync(ct);
        Directory.CreateDirectory(Path.GetDirectoryName(_resetMarkerPath)!);
        await File.WriteAllTextAsync(_resetMarkerPath, DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString(), ct);
    }

    async Task<DateTimeOffset> LoadResetBeforeAsync(CancellationToken ct)
    {
        try
        {
            if (!File.Exists(_resetMarkerPath)) return DateTimeOffset.MinValue;
            string text = await File.ReadAllTextAsync(_resetMarkerPath, ct);
            // Non-numeric marker text also yields MinValue, which lets every match through the
            // filter.
            return long.TryParse(text, out long seconds) ? DateTimeOffset.FromUnixTimeSeconds(seconds) : DateTimeOffset.MinValue;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { return DateTimeOffset.MinValue; }
    }

    /// <summary>
    /// Accepts "games" as an array or as an object holding its own "games" array; any other shape
    /// gives an empty list. Games without a matching local participant or without a stats object
    /// are skipped.
    /// </summary>
    IReadOnlyList<PostGameReport> ParseMatches(JsonElement account, JsonElement? payload)
    {
        if (payload is not { ValueKind: JsonValueKind.Object } root ||
            !root.TryGetProperty("games", out var wrapper)) return [];
        if (wrapper.ValueKind == JsonValueKind.Object && wrapper.TryGetProperty("games", out var nested)) wrapper = nested;
        if (wrapper.ValueKind != JsonValueKind.Array) return [];
        var results = new List<PostGameReport>();
        foreach (var game in wrapper.EnumerateArray())
        {
            var participant = FindLocalParticipant(game, account);
            if (participant.ValueKind != JsonValueKind.Object || !participant.TryGetProperty("stats", out var stats)) continue;
            int championId = Int(participant, "championId");
            string championName = champions.GetChampion(championId)?.Name ?? $"Champion {championId}";
            double duration = Double(game, "gameDuration");
            // The one-second floor keeps per-minute rates finite: a zero or missing duration gives
            // 1/60 minute, so 10 CS reads as 600 per minute.
            double minutes = Math.Max(1d / 60d, duration / 60d);
            int kills = Int(stats, "kills"), deaths = Int(stats, "deaths"), assists = Int(stats, "assists");
            int cs = Int(stats, "totalMinionsKilled") + Int(stats, "neutralMinionsKilled");
            double vision = Double(stats, "visionScore");
            int team = Int(participant, "teamId");
            // Sums the kills of every participant sharing the local player's teamId; a missing
            // participants array gives 0.
            int teamKills = game.TryGetProperty("participants", out var participants) && participants.ValueKind == JsonValueKind.Array
                ? participants.EnumerateArray().Where(value => Int(value, "teamId") == team).Sum(value => value.TryGetProperty("stats", out var row) ? Int(row, "kills") : 0)
                : 0;
            string matchId = Text(game, "gameId");
            int queueId = Int(game, "queueId");
            // The completion time is creation plus duration, so it marks when the game ended.
            DateTimeOffset completed = UnixDate(game, "gameCreation", duration);
            // Kill participation is (kills + assists) as a percentage of team kills, clamped to
            // 0–100: 4 kills and 6 assists of 20 team kills give 50, and zero team kills give 0.
            // Deaths are scaled per ten minutes, so 3 deaths in 30 minutes give 1. A missing or
            // non-true win flag counts as LOSS.
            results.Add(new PostGameReport(
                "lcu-" + matchId, completed, championName, DetectRole(participant), duration,
                kills, deaths, assists, cs, vision, cs / minutes, vision / minutes,
                teamKills > 0 ? Math.Clamp((kills + assists) * 100d / teamKills, 0, 100) : 0,
                deaths * 10d / minutes, "league-client-match-history",
                Text(account, "gameName"), Text(account, "tagLine"), Text(account, "displayName"),
                Int(account, "summonerLevel"), Int(account, "profileIconId"), "", "", 0, 0, 0,
                matchId, Bool(stats, "win") == true ? "WIN" : "LOSS", queueId,
                QueueName(queueId, Text(game, "gameType")), Text(game, "gameVersion")));
        }
        return results;
    }

    /// <summary>
    /// Queue 0 always maps to CUSTOM; another unknown id maps to CUSTOM only when the name contains
    /// "Custom", otherwise OTHER.
    /// </summary>
    public static string QueueCategory(int queueId, string queueName) => queueId switch
    {
        420 or 440 => "RANKED",
        400 => "DRAFT",
        430 or 480 or 490 => "BLIND",
        450 => "ARAM",
        0 => "CUSTOM",
        _ when queueName.Contains("Custom", StringComparison.OrdinalIgnoreCase) => "CUSTOM",
        _ => "OTHER"
    };

    /// <summary>
    /// Every id of zero or below ends up as "Custom", since the fallback also returns it; an
    /// unknown positive id such as 700 gives "Queue 700".
    /// </summary>
    static string QueueName(int id, string gameType) => id switch
    {
        400 => "Normal Draft",
        420 => "Ranked Solo/Duo",
        430 => "Normal Blind",
        440 => "Ranked Flex",
        450 => "ARAM",
        480 => "Swiftplay",
        490 => "Quickplay",
        0 when gameType.Contains("CUSTOM", StringComparison.OrdinalIgnoreCase) => "Custom",
        _ => id > 0 ? $"Queue {id}" : "Custom"
    };

    /// <summary>
    /// A BOTTOM lane splits into SUPPORT when the role contains "SUPPORT" and ADC otherwise; a
    /// missing timeline or an unrecognized lane gives UNKNOWN.
    /// </summary>
    static string DetectRole(JsonElement participant)
    {
        if (!participant.TryGetProperty("timeline", out var timeline)) return "UNKNOWN";
        string lane = Text(timeline, "lane").ToUpperInvariant();
        string role = Text(timeline, "role").ToUpperInvariant();
        return lane switch
        {
            "MIDDLE" => "MID",
            "JUNGLE" => "JUNGLE",
            "TOP" => "TOP",
            "BOTTOM" => role.Contains("SUPPORT") ? "SUPPORT" : "ADC",
            _ => "UNKNOWN"
        };
    }

    /// <summary>
    /// Returns the first participant whose identity's puuid, summonerId, summonerName or gameName
    /// equals, ignoring case, any non-empty puuid, summonerId, displayName or gameName of the
    /// account; no match returns default, whose kind ParseMatches rejects.
    /// </summary>
    static JsonElement FindLocalParticipant(JsonElement game, JsonElement account)
    {
        if (!game.TryGetProperty("participants", out var participants) || participants.ValueKind != JsonValueKind.Array)
            return default;
        var identities = new Dictionary<int, JsonElement>();
        if (game.TryGetProperty("participantIdentities", out var raw) && raw.ValueKind == JsonValueKind.Array)
            foreach (var identity in raw.EnumerateArray())
                if (identity.TryGetProperty("player", out var player))
                    identities[Int(identity, "participantId")] = player;
        var aliases = new[] { Text(account, "puuid"), Text(account, "summonerId"), Text(account, "displayName"), Text(account, "gameName") }
            .Where(value => value.Length > 0).ToHashSet(StringComparer.OrdinalIgnoreCase);
        foreach (var participant in participants.EnumerateArray())
        {
            // A participant without an identity leaves player as default, whose Text reads are all
            // empty and so never match, since empty aliases were filtered out.
            identities.TryGetValue(Int(participant, "participantId"), out var player);
            if (new[] { Text(player, "puuid"), Text(player, "summonerId"), Text(player, "summonerName"), Text(player, "gameName") }.Any(aliases.Contains))
                return participant;
        }
        return default;
    }

    /// <summary>
    /// Takes the first queue whose queueType or queue text contains "SOLO"; with none, default
    /// makes every rank field read as empty or zero.
    /// </summary>
    static JsonElement FindSoloRank(JsonElement? payload)
    {
        if (payload is not { ValueKind: JsonValueKind.Object } root) return default;
        var queues = root.TryGetProperty("queues", out var queueList) && queueList.ValueKind == JsonValueKind.Array
            ? queueList.EnumerateArray() : Enumerable.Empty<JsonElement>();
        return queues.FirstOrDefault(value => (Text(value, "queueType") + Text(value, "queue"))
            .Contains("SOLO", StringComparison.OrdinalIgnoreCase));
    }

    static DateTimeOffset UnixDate(JsonElement value, string key, double duration)
    {
        double raw = Double(value, key);
        // Values above ten billion are taken as milliseconds, so 1,700,000,000,000 becomes
        // 1,700,000,000 seconds; a missing or non-positive value falls back to now.
        if (raw > 10_000_000_000) raw /= 1000;
        return raw <= 0 ? DateTimeOffset.UtcNow : DateTimeOffset.FromUnixTimeSeconds((long)(raw + Math.Max(0, duration)));
    }

    /// <summary>
    /// Uses the element's text form, so a numeric gameId reads as its digits.
    /// </summary>
    static string Text(JsonElement value, string key) =>
        value.ValueKind == JsonValueKind.Object && value.TryGetProperty(key, out var item)
            ? item.ToString().Trim() : "";
    /// <summary>
    /// Parses the text form, so both 42 and "42" give 42, while 42.5 or a missing key gives 0.
    /// </summary>
    static int Int(JsonElement value, string key) =>
        value.ValueKind == JsonValueKind.Object && value.TryGetProperty(key, out var item) && int.TryParse(item.ToString(), out int result) ? result : 0;
    static double Double(JsonElement value, string key) =>
        value.ValueKind == JsonValueKind.Object && value.TryGetProperty(key, out var item) && double.TryParse(item.ToString(), System.Globalization.CultureInfo.InvariantCulture, out double result) ? result : 0;
    /// <summary>
    /// Null for a missing key, true only for a JSON true, and false for anything else, including
    /// the string "true".
    /// </summary>
    static bool? Bool(JsonElement value, string key) =>
        value.ValueKind == JsonValueKind.Object && value.TryGetProperty(key, out var item) ? item.ValueKind == JsonValueKind.True : null;
}
