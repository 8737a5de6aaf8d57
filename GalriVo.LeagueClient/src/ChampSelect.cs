/*
 * Turns a champion-select session JSON object into an immutable ChampSelectData snapshot. Missing
 * or mistyped fields get defaults instead of causing an exception. Parse reads both team arrays,
 * the timer, the local cell, the bans and the pick actions through small Get and To helpers, which
 * accept JSON numbers or numeric strings. The local cell id is parsed first and passed to the
 * action scan. FindLocalPlayer and LocalChampionLocked later use the same id to match an ally by
 * CellId.
 */
using System.Text.Json;

namespace GalriVo.LeagueClient;

public sealed record ChampSelectPlayer(
    int CellId,
    int ChampionId,
    int ChampionPickIntent,
    string AssignedPosition,
    long? SummonerId,
    bool IsAlly
);

public sealed record ChampSelectData(
    int? LocalPlayerCellId,
    IReadOnlyList<ChampSelectPlayer> Allies,
    IReadOnlyList<ChampSelectPlayer> Enemies,
    IReadOnlyList<int> BannedChampionIds,
    string TimerPhase,
    int TimeLeftMs,
    int LocalActionChampionId = 0
)
{
    /// <summary>
    /// True only when a local cell is known and the ally in that cell has a positive ChampionId. A
    /// champion found only through the pick actions, in LocalActionChampionId, does not make this
    /// true.
    /// </summary>
    public bool LocalChampionLocked => LocalPlayerCellId is not null && Allies.Any(player =>
        player.CellId == LocalPlayerCellId && player.ChampionId > 0);
}

public static class ChampSelect
{
    public static ChampSelectData Parse(JsonElement session)
    {
        var allies = ParseTeam(session, "myTeam", isAlly: true);
        var enemies = ParseTeam(session, "theirTeam", isAlly: false);
        var phase = "Unknown";
        var timeLeft = 0;
        if (session.TryGetProperty("timer", out var timer) && timer.ValueKind == JsonValueKind.Object)
        {
            phase = GetString(timer, "phase") ?? "Unknown";
            // An absent or non-numeric time left stays 0, and a missing phase stays "Unknown".
            timeLeft = GetInt(timer, "adjustedTimeLeftInPhase");
        }
        int? localCell = null;
        if (session.TryGetProperty("localPlayerCellId", out var localProp) && localProp.ValueKind != JsonValueKind.Null)
        {
            // A negative or unparseable cell id ends up as null, so a value of -1 means no local
            // player.
            var value = ToInt(localProp, -1);
            localCell = value >= 0 ? value : null;
        }
        return new ChampSelectData(
            localCell,
            allies,
            enemies,
            ExtractBans(session),
            phase,
            timeLeft,
            ExtractLocalActionChampionId(session, localCell)
        );
    }

    /// <summary>
    /// Returns null when no local cell is known or no ally holds that cell; enemies are never
    /// searched.
    /// </summary>
    public static ChampSelectPlayer? FindLocalPlayer(ChampSelectData data)
        => data.LocalPlayerCellId is null
            ? null
            : data.Allies.FirstOrDefault(p => p.CellId == data.LocalPlayerCellId);

    static List<ChampSelectPlayer> ParseTeam(JsonElement session, string property, bool isAlly)
    {
        var players = new List<ChampSelectPlayer>();
        // A missing or non-array team property gives an empty list rather than an error, and
        // entries that are not objects are skipped.
        if (!session.TryGetProperty(property, out var team) || team.ValueKind != JsonValueKind.Array) return players;
        foreach (var player in team.EnumerateArray())
        {
            if (player.ValueKind != JsonValueKind.Object) continue;
            long? summonerId = null;
            if (player.TryGetProperty("summonerId", out var sid) && sid.ValueKind != JsonValueKind.Null)
            {
                var value = ToLong(sid, 0);
                // A summoner id of 0, an unparseable string or a number outside Int64 range all
                // become null.
                summonerId = value == 0 ? null : value;
            }
            var position = GetString(player, "assignedPosition");
            // cellId falls back to -1, which can never equal a parsed local cell because negative
            // ids become null. An empty or absent position becomes "unknown".
            players.Add(new ChampSelectPlayer(
                GetInt(player, "cellId", -1),
                GetInt(player, "championId"),
                GetInt(player, "championPickIntent"),
                string.IsNullOrEmpty(position) ? "unknown" : position!,
                summonerId,
                isAlly
            ));
        }
        return players;
    }

    static List<int> ExtractBans(JsonElement session)
    {
        var bans = new List<int>();
        if (!session.TryGetProperty("bans", out var bansElement) || bansElement.ValueKind != JsonValueKind.Object)
            return bans;
        // Both teams' bans are merged into one list, own team first. Non-positive or unparseable
        // entries are dropped, and duplicates are kept.
        foreach (var property in new[] { "myTeamBans", "theirTeamBans" })
        {
            if (bansElement.TryGetProperty(property, out var array) && array.ValueKind == JsonValueKind.Array)
            {
                foreach (var item in array.EnumerateArray())
                {
                    var id = ToInt(item, 0);
                    if (id > 0) bans.Add(id);
                }
            }
        }
        return bans;
    }

    static int ExtractLocalActionChampionId(JsonElement session, int? localPlayerCellId)
    {
        if (localPlayerCellId is null ||
            !session.TryGetProperty("actions", out var actions) ||
            actions.ValueKind != JsonValueKind.Array)
        {
            return 0;
        }
        // actions is an array of rounds, each an array of action objects. They are walked in
        // order, and the first qualifying pick wins.
        foreach (var round in actions.EnumerateArray())
        {
            if (round.ValueKind != JsonValueKind.Array) continue;
            foreach (var action in round.EnumerateArray())
            {
                if (action.ValueKind != JsonValueKind.Object) continue;
                if (!string.Equals(GetString(action, "type"), "pick", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                var actorCellId = GetInt(action, "actorCellId", -1);
                var championId = GetInt(action, "championId");
                // Other players' and zero-champion actions are ignored, so a hover with no champion
                // chosen gives 0 rather than a stale id.
                if (actorCellId != localPlayerCellId || championId <= 0)
                {
                    continue;
                }
                // A completed, no-longer-active pick is skipped. Example: if the local player's
                // only pick is champion 7 with completed true and isInProgress false, the result
                // is 0.
                if (GetBool(action, "isInProgress") || !GetBool(action, "completed"))
                {
                    return championId;
                }
            }
        }
        return 0;
    }

    /// <summary>
    /// A value that is not a JSON string counts as absent, so a numeric "type" gives null.
    /// </summary>
    static string? GetString(JsonElement element, string property)
        => element.TryGetProperty(property, out var value) && value.ValueKind == JsonValueKind.String
            ? value.GetString()
            : null;

    static int GetInt(JsonElement element, string property, int fallback = 0)
        => element.TryGetProperty(property, out var value) ? ToInt(value, fallback) : fallback;

    /// <summary>
    /// Only a JSON true counts; a string "true" or a missing property gives false.
    /// </summary>
    static bool GetBool(JsonElement element, string property)
        => element.TryGetProperty(property, out var value) && value.ValueKind == JsonValueKind.True;

    /// <summary>
    /// Fractional numbers, numbers outside Int32 range and strings that do not parse give the
    /// fallback. For example, "42" becomes 42 and 4.5 gives the fallback.
    /// </summary>
    static int ToInt(JsonElement value, int fallback)
        => value.ValueKind switch
        {
            JsonValueKind.Number => value.TryGetInt32(out var number) ? number : fallback,
            JsonValueKind.String => int.TryParse(value.GetString(), out var number) ? number : fallback,
            _ => fallback,
        };

    /// <summary>
    /// Same rules as ToInt but over Int64, used for summoner ids.
    /// </summary>
    static long ToLong(JsonElement value, long fallback)
        => value.ValueKind switch
        {
            JsonValueKind.Number => value.TryGetInt64(out var number) ? number : fallback,
            JsonValueKind.String => long.TryParse(value.GetString(), out var number) ? number : fallback,
            _ => fallback,
        };
}
