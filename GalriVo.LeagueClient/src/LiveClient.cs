/*
 * Fetches one snapshot of match data as JSON from an HTTPS endpoint on the local machine and maps
 * it into immutable records. GetAllGameDataAsync sends the request and sorts failures into two
 * exception types: connection errors, timeouts, bad status codes, malformed JSON and a non-object
 * root. It then passes a copy of the root object to ParseGameData, which hands each section to
 * ParseAbilities, ParsePlayer and ParseItem. Those parsers read fields only through the Get*
 * helpers, which turn a missing or mistyped field into null, zero or a chosen fallback. The
 * HttpClient is the only instance state, and Dispose releases it.
 */
using System.Net.Http;
using System.Text.Json;

namespace GalriVo.LeagueClient;

public sealed class LiveClient : IDisposable
{
    private const string BaseUrl = "https://127.0.0.1:2999";
    private const string AllGameDataEndpoint = "/liveclientdata/allgamedata";
    /// <summary>
    /// Held for the life of the instance and disposed in Dispose, including a client passed to the
    /// constructor.
    /// </summary>
    private readonly HttpClient _httpClient;

    /// <summary>
    /// A supplied client is used as it is: the handler, timeout and default headers set up below
    /// are applied only to a client built here.
    /// </summary>
    public LiveClient(HttpClient? httpClient = null)
    {
        if (httpClient is not null)
        {
            _httpClient = httpClient;
            return;
        }

        // The callback accepts the server certificate whenever the request URI is a loopback host,
        // whatever chain errors are reported, so the local HTTPS endpoint can be reached; requests
        // to any other host are rejected.
        var handler = new HttpClientHandler
        {
            ServerCertificateCustomValidationCallback = static (message, _, _, _) => message.RequestUri is { IsLoopback: true }
        };

        // When the 3-second timeout expires, GetAsync throws TaskCanceledException, which the
        // second catch below turns into LiveClientException.
        _httpClient = new HttpClient(handler)
        {
            Timeout = TimeSpan.FromSeconds(3)
        };

        _httpClient.DefaultRequestHeaders.Accept.ParseAdd("application/json");
        _httpClient.DefaultRequestHeaders.UserAgent.ParseAdd("GalriVo/0.3");
    }

    public async Task<LiveGameData> GetAllGameDataAsync(CancellationToken ct = default)
    {
        HttpResponseMessage response;
        try
        {
            response = await _httpClient.GetAsync(BaseUrl + AllGameDataEndpoint, ct);
        }
        catch (HttpRequestException)
        {
            // A refused or failed connection, such as when nothing is listening on the port, is
            // reported as the unavailable case rather than as a general error.
            throw new LiveClientUnavailableException("Live Client API nu este disponibil.");
        }
        catch (TaskCanceledException ex) when (!ct.IsCancellationRequested)
        {
            // The filter separates a timeout from cancellation by the caller: if ct was cancelled,
            // the TaskCanceledException propagates unchanged; otherwise it is wrapped here.
            throw new LiveClientException($"Nu s-au putut citi datele meciului: {ex.Message}", ex);
        }

        using (response)
        {
            // Any non-2xx answer, for example 404, counts as unavailable, and the numeric code
            // goes into the message.
            if (!response.IsSuccessStatusCode)
            {
                throw new LiveClientUnavailableException(
                    $"Nu există un meci activ sau API-ul a răspuns cu status {(int)response.StatusCode}.");
            }

            string json = await response.Content.ReadAsStringAsync(ct);

            JsonDocument document;
            try
            {
                document = JsonDocument.Parse(json);
            }
            catch (JsonException ex)
            {
                throw new LiveClientException("Live Client API nu a returnat JSON valid.", ex);
            }

            using (document)
            {
                // A valid JSON value that is not an object, such as "[]" or "42", is rejected
                // before any field is read.
                if (document.RootElement.ValueKind != JsonValueKind.Object)
                {
                    throw new LiveClientException("Structura datelor live este invalidă.");
                }

                // Clone copies the root out of the pooled document so the element stays valid
                // after the using block disposes it; the clone is kept in the result as RawData.
                return ParseGameData(document.RootElement.Clone());
            }
        }
    }

    private static LiveGameData ParseGameData(JsonElement rawData)
    {
        // GetObject returns a default JsonElement (ValueKind Undefined) when the section is
        // missing or not an object, and the Get* helpers then return their fallbacks for every
        // field read from it.
        var activePlayer = GetObject(rawData, "activePlayer");
        var gameData = GetObject(rawData, "gameData");

        // A missing or non-array allPlayers becomes default, which the ValueKind check below
        // treats as an empty player list.
        var playersArray = rawData.TryGetProperty("allPlayers", out var allPlayers) &&
                           allPlayers.ValueKind == JsonValueKind.Array
            ? allPlayers
            : default;

        var activeName = GetString(activePlayer, "summonerName") ?? "";
        var championName = GetString(activePlayer, "championName") ?? "";
        var level = GetInt(activePlayer, "level");
        var currentGold = GetOptionalDouble(activePlayer, "currentGold");

        var players = new List<LivePlayer>();
        if (playersArray.ValueKind == JsonValueKind.Array)
        {
            foreach (var item in playersArray.EnumerateArray())
            {
                // Entries that are not objects are skipped, so the list can be shorter than the
                // JSON array.
                if (item.ValueKind == JsonValueKind.Object)
                {
                    players.Add(ParsePlayer(item));
                }
            }
        }

        var abilities = ParseAbilities(activePlayer.TryGetProperty("abilities", out var rawAbilities) ? rawAbilities : default);

        return new LiveGameData(
            GameTime: GetDouble(gameData, "gameTime"),
            GameMode: GetString(gameData, "gameMode") ?? "",
            MapName: GetString(gameData, "mapName") ?? "",
            LocalChampionName: championName,
            LocalSummonerName: activeName,
            LocalLevel: level,
            LocalGold: currentGold,
            Players: players,
            Abilities: abilities,
            RawData: rawData);
    }

    private static IReadOnlyList<LiveAbilityState> ParseAbilities(JsonElement rawAbilities)
    {
        if (rawAbilities.ValueKind != JsonValueKind.Object)
        {
            return Array.Empty<LiveAbilityState>();
        }

        var result = new List<LiveAbilityState>();
        // Keys are read in the fixed order Q, W, E, R, and a missing or non-object entry is
        // skipped, so an abilities object holding only Q and R yields two entries in that order.
        foreach (var key in new[] { "Q", "W", "E", "R" })
        {
            if (!rawAbilities.TryGetProperty(key, out var rawAbility) || rawAbility.ValueKind != JsonValueKind.Object)
            {
                continue;
            }

            // The name falls back through two fields and finally to the key itself, so a nameless
            // W ability is named "W".
            var name = GetString(rawAbility, "displayName")
                       ?? GetString(rawAbility, "rawDisplayName")
                       ?? key;
            result.Add(new LiveAbilityState(
                Key: key,
                Name: name,
                Level: GetInt(rawAbility, "abilityLevel"),
                AbilityId: GetString(rawAbility, "id") ?? ""));
        }

        return result;
    }

    private static LivePlayer ParsePlayer(JsonElement raw)
    {
        var summonerName = GetString(raw, "summonerName") ?? "";
        // The chain ends at summonerName, which is never null, so RiotId always has a value,
        // possibly "".
        var riotId = GetString(raw, "riotId")
                     ?? GetString(raw, "riotIdGameName")
                     ?? summonerName;
        var championName = GetString(raw, "championName") ?? "";
        var team = GetString(raw, "team") ?? "";
        var level = GetInt(raw, "level");
        // Both a missing position and an empty string become "UNKNOWN".
        var position = GetString(raw, "position") is { Length: > 0 } rawPosition ? rawPosition : "UNKNOWN";
        var isBot = GetBool(raw, "isBot");
        var isDead = GetBool(raw, "isDead");
        var respawnTimer = GetDouble(raw, "respawnTimer");

        // The scores object is looked up again for each field; if it is absent, every counter is 0
        // and WardScore is 0.
        var scores = new LiveScore(
            Kills: GetInt(GetObject(raw, "scores"), "kills"),
            Deaths: GetInt(GetObject(raw, "scores"), "deaths"),
            Assists: GetInt(GetObject(raw, "scores"), "assists"),
            CreepScore: GetInt(GetObject(raw, "scores"), "creepScore"),
            WardScore: GetDouble(GetObject(raw, "scores"), "wardScore"));

        var items = new List<LiveItem>();
        if (raw.TryGetProperty("items", out var rawItems) && rawItems.ValueKind == JsonValueKind.Array)
        {
            foreach (var item in rawItems.EnumerateArray())
            {
                if (item.ValueKind == JsonValueKind.Object)
                {
                    items.Add(ParseItem(item));
                }
            }
        }

        return new LivePlayer(
            SummonerName: summonerName,
            RiotId: riotId,
            ChampionName: championName,
            Team: team,
            Level: level,
            Position: position,
            IsBot: isBot,
            IsDead: isDead,
            RespawnTimer: respawnTimer,
            Score: scores,
            Items: items);
    }

    private static LiveItem ParseItem(JsonElement raw)
    {
        // Count falls back to 1 and Slot to -1 when absent or unreadable, so a missing slot is not
        // mistaken for slot 0.
        return new LiveItem(
            ItemId: GetInt(raw, "itemID"),
            Name: GetString(raw, "displayName") ?? GetString(raw, "rawDisplayName") ?? "Item necunoscut",
            Count: GetInt(raw, "count", 1),
            Price: GetInt(raw, "price"),
            Slot: GetInt(raw, "slot", -1),
            Consumable: GetBool(raw, "consumable"));
    }

    private static JsonElement GetObject(JsonElement element, string property)
    {
        if (element.ValueKind != JsonValueKind.Object ||
            !element.TryGetProperty(property, out var value) ||
            value.ValueKind != JsonValueKind.Object)
        {
            return default;
        }

        return value;
    }

    private static string? GetString(JsonElement element, string property)
    {
        if (element.ValueKind != JsonValueKind.Object ||
            !element.TryGetProperty(property, out var value) ||
            value.ValueKind != JsonValueKind.String)
        {
            return null;
        }

        return value.GetString();
    }

    private static int GetInt(JsonElement element, string property, int fallback = 0)
    {
        if (element.ValueKind != JsonValueKind.Object ||
            !element.TryGetProperty(property, out var value))
        {
            return fallback;
        }

        // A string holding an integer, such as "7", is parsed with int.TryParse. Booleans, nulls,
        // objects and unparsable strings give the fallback, so "abc" with fallback -1 returns -1.
        return value.ValueKind switch
        {
            JsonValueKind.Number => value.GetInt32(),
            JsonValueKind.String when int.TryParse(value.GetString(), out var parsed) => parsed,
            _ => fallback
        };
    }

    private static double GetDouble(JsonElement element, string property, double fallback = 0)
    {
        if (element.ValueKind != JsonValueKind.Object ||
            !element.TryGetProperty(property, out var value))
        {
            return fallback;
        }

        // Strings are parsed with the invariant culture, so "12.5" yields 12.5 whatever the
        // machine's locale.
        return value.ValueKind switch
        {
            JsonValueKind.Number => value.GetDouble(),
            JsonValueKind.String when double.TryParse(value.GetString(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var parsed) => parsed,
            _ => fallback
        };
    }

    /// <summary>
    /// Unlike GetDouble, this returns null for a missing, null or non-numeric value, so LocalGold
    /// can tell "absent" apart from zero.
    /// </summary>
    private static double? GetOptionalDouble(JsonElement element, string property)
    {
        if (element.ValueKind != JsonValueKind.Object ||
            !element.TryGetProperty(property, out var value) ||
            value.ValueKind == JsonValueKind.Null)
        {
            return null;
        }

        // An unparsable string or any other kind, such as true, also gives null, where GetDouble
        // would return 0.
        return value.ValueKind switch
        {
            JsonValueKind.Number => value.GetDouble(),
            JsonValueKind.String when double.TryParse(value.GetString(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var parsed) => parsed,
            _ => null
        };
    }

    private static bool GetBool(JsonElement element, string property)
    {
        // Only the JSON literals true and false count; the string "true" or the number 1 yields
        // false, the same result as a missing field.
        return element.ValueKind == JsonValueKind.Object &&
               element.TryGetProperty(property, out var value) &&
               (value.ValueKind == JsonValueKind.True || value.ValueKind == JsonValueKind.False) &&
               value.GetBoolean();
    }

    public void Dispose()
    {
        // Disposes the client whether it was built here or passed in.
        _httpClient.Dispose();
    }
}

/// <summary>
/// ParseAbilities always passes AbilityId, using "" when the id field is missing.
/// </summary>
public sealed record LiveAbilityState(
    string Key,
    string Name,
    int Level,
    string AbilityId = "");

/// <summary>
/// Built only by ParseItem; Slot is -1 when the JSON has no usable slot.
/// </summary>
public sealed record LiveItem(
    int ItemId,
    string Name,
    int Count,
    int Price,
    int Slot,
    bool Consumable);

/// <summary>
/// Built by ParsePlayer from the player's scores object, with zeros for any missing counter.
/// </summary>
public sealed record LiveScore(
    int Kills,
    int Deaths,
    int Assists,
    int CreepScore,
    double WardScore);
