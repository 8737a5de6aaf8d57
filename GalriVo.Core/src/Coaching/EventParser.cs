/*
 * Reads the events array nested at events.Events in live game JSON and keeps named events no older
 * than maxAge seconds before gameTime. Each kept event is tagged with the team of the first actor
 * whose name matches a player, with AcingTeam used as the fallback. Anything with an unexpected
 * shape yields an empty list, and results are sorted newest first.
 */
using System.Text.Json;
using GalriVo.Core.LiveGame;

namespace GalriVo.Core.Coaching;

public sealed record RecentEvent(
    string Name,
    double EventTime,
    string? Side,
    JsonElement Raw);

/// <summary>Pure event parsing helpers for coaching scenarios.</summary>
public static class EventParser
{
    public static IReadOnlyList<RecentEvent> RecentEvents(
        JsonElement rawData,
        double gameTime,
        IReadOnlyList<LivePlayerSummary> players,
        double maxAge = 24.0)
    {
        // Any step of the path missing or of the wrong JSON kind means there are no events, not an
        // error.
        if (rawData.ValueKind != JsonValueKind.Object ||
            !rawData.TryGetProperty("events", out var eventsWrapper) ||
            eventsWrapper.ValueKind != JsonValueKind.Object ||
            !eventsWrapper.TryGetProperty("Events", out var eventsArray) ||
            eventsArray.ValueKind != JsonValueKind.Array)
        {
            return Array.Empty<RecentEvent>();
        }

        var teamByName = TeamByName(players);
        var events = new List<RecentEvent>();
        foreach (var raw in eventsArray.EnumerateArray())
        {
            if (raw.ValueKind != JsonValueKind.Object)
            {
                continue;
            }

            var time = GetDouble(raw, "EventTime");
            // With gameTime 100, an event at 80 (age 20) is kept and one at 70 (age 30) is
            // dropped. A missing EventTime reads as 0, so such an event drops once the game passes
            // maxAge. Events timed after gameTime are kept.
            if (gameTime - time > maxAge)
            {
                continue;
            }

            var name = GetString(raw, "EventName") ?? "";
            if (name.Length == 0)
            {
                continue;
            }

            events.Add(new RecentEvent(name, time, EventSide(raw, teamByName), raw));
        }

        // Newest first, by descending EventTime.
        events.Sort((a, b) => b.EventTime.CompareTo(a.EventTime));
        return events;
    }

    /// <summary>
    /// Maps each player's summoner name, Riot ID and champion name, trimmed and lowercased, to the
    /// player's team. A later player sharing a key overwrites an earlier one, and blank names are
    /// skipped.
    /// </summary>
    private static Dictionary<string, string> TeamByName(IReadOnlyList<LivePlayerSummary> players)
    {
        var mapping = new Dictionary<string, string>();
        foreach (var player in players)
        {
            foreach (var value in new[] { player.SummonerName, player.RiotId, player.ChampionName })
            {
                var key = value.Trim().ToLowerInvariant();
                if (key.Length > 0)
                {
                    mapping[key] = player.Team;
                }
            }
        }

        return mapping;
    }

    /// <summary>
    /// Checks the killer, acer, recipient and victim in that order, so the killer's team wins when
    /// several names match. Unmatched events fall back to the raw AcingTeam text, or null.
    /// </summary>
    private static string? EventSide(JsonElement raw, Dictionary<string, string> teamByName)
    {
        foreach (var property in new[] { "KillerName", "Acer", "Recipient", "VictimName" })
        {
            var key = (GetString(raw, property) ?? "").Trim().ToLowerInvariant();
            if (key.Length > 0 && teamByName.TryGetValue(key, out var team))
            {
                return team;
            }
        }

        var acingTeam = (GetString(raw, "AcingTeam") ?? "").Trim();
        return acingTeam.Length > 0 ? acingTeam : null;
    }

    private static string? GetString(JsonElement element, string property)
    {
        if (!element.TryGetProperty(property, out var value) || value.ValueKind != JsonValueKind.String)
        {
            return null;
        }

        return value.GetString();
    }

    /// <summary>
    /// Accepts a JSON number or a numeric string parsed with the invariant culture; a missing or
    /// unparsable value gives 0.
    /// </summary>
    private static double GetDouble(JsonElement element, string property)
    {
        if (!element.TryGetProperty(property, out var value))
        {
            return 0;
        }
        return value.ValueKind switch
        {
            JsonValueKind.Number => value.GetDouble(),
            JsonValueKind.String when double.TryParse(value.GetString(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var parsed) => parsed,
            _ => 0
        };
    }
}
