using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;

namespace GalriVo.LeagueClient;

/// <summary>
/// Reads the League client's local API (LCU) on 127.0.0.1 with Basic auth "riot:&lt;password&gt;".
/// Every transport, status or JSON failure surfaces as LeagueClientException; a cancellation
/// through the caller's token stays an OperationCanceledException. A 404 means "no data" and
/// gives null (or an empty result).
/// </summary>
public sealed class LeagueClient : IDisposable
{
    private readonly HttpClient _httpClient;

    public LeagueClient(LeagueClientConnection connection)
    {
        // The client's certificate is self-signed, so any certificate is accepted on loopback.
        var handler = new HttpClientHandler
        {
            ServerCertificateCustomValidationCallback = static (message, _, _, _) => message.RequestUri is { IsLoopback: true }
        };

        // The host is always 127.0.0.1. Only the protocol and the port come from connection.
        _httpClient = new HttpClient(handler)
        {
            BaseAddress = new Uri($"{connection.Protocol}://127.0.0.1:{connection.Port}"),
            Timeout = TimeSpan.FromSeconds(10)
        };

        // Set once as a default header, so every request on this client carries it.
        var token = Convert.ToBase64String(Encoding.UTF8.GetBytes("riot:" + connection.Password));
        _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", token);
        _httpClient.DefaultRequestHeaders.Accept.ParseAdd("application/json");
        _httpClient.DefaultRequestHeaders.UserAgent.ParseAdd("GalriVo/0.3");
    }

    /// <summary>The phase text without quotes ("None", "Lobby", "ChampSelect", ...).</summary>
    public Task<string> GetGameflowPhaseAsync(CancellationToken ct = default) =>
        GetTextAsync("/lol-gameflow/v1/gameflow-phase", "None", ct);

    public Task<JsonElement?> GetGameflowSessionAsync(CancellationToken ct = default) =>
        GetJsonAsync("/lol-gameflow/v1/session", ct);

    /// <summary>Null outside champion select, where the client answers 404.</summary>
    public Task<JsonElement?> GetChampSelectSessionAsync(CancellationToken ct = default) =>
        GetJsonAsync("/lol-champ-select/v1/session", ct);

    /// <summary>The game version, e.g. "15.3.612.1234"; empty when the client has none.</summary>
    public Task<string> GetClientVersionAsync(CancellationToken ct = default) =>
        GetTextAsync("/lol-patch/v1/game-version", "", ct);

    /// <summary>Ids of the champions the account owns; never null.</summary>
    public async Task<IReadOnlySet<int>> GetOwnedChampionIdsAsync(CancellationToken ct = default)
    {
        var owned = new HashSet<int>();
        foreach (var champion in await GetArrayAsync("/lol-champions/v1/owned-champions-minimal", ct))
        {
            // Only an entry whose ownership.owned is the JSON literal true and whose id fits in an
            // Int32 counts. Malformed entries are skipped rather than failing the whole list.
            if (champion.ValueKind == JsonValueKind.Object &&
                champion.TryGetProperty("ownership", out var ownership) &&
                ownership.ValueKind == JsonValueKind.Object &&
                ownership.TryGetProperty("owned", out var isOwned) &&
                isOwned.ValueKind == JsonValueKind.True &&
                TryGetInt(champion, "id", out var id))
            {
                owned.Add(id);
            }
        }

        return owned;
    }

    /// <summary>Champion id → mastery points of the local player.</summary>
    public async Task<IReadOnlyDictionary<int, int>> GetChampionMasteryPointsAsync(CancellationToken ct = default)
    {
        var points = new Dictionary<int, int>();
        foreach (var entry in await GetArrayAsync("/lol-champion-mastery/v1/local-player/champion-mastery", ct))
        {
            if (entry.ValueKind == JsonValueKind.Object &&
                TryGetInt(entry, "championId", out var championId) &&
                TryGetInt(entry, "championPoints", out var championPoints))
            {
                // When a championId appears twice, the later entry's points win.
                points[championId] = championPoints;
            }
        }

        return points;
    }

    /// <summary>Null when no one is logged in.</summary>
    public Task<JsonElement?> GetCurrentSummonerAsync(CancellationToken ct = default) =>
        GetJsonAsync("/lol-summoner/v1/current-summoner", ct);

    public Task<JsonElement?> GetCurrentRankedStatsAsync(CancellationToken ct = default) =>
        GetJsonAsync("/lol-ranked/v1/current-ranked-stats", ct);

    /// <summary>
    /// The range always starts at 0, and count goes in unchanged as endIndex.
    /// </summary>
    public Task<JsonElement?> GetRecentMatchHistoryAsync(int count, CancellationToken ct = default) =>
        GetJsonAsync($"/lol-match-history/v1/products/lol/current-summoner/matches?begIndex=0&endIndex={count}", ct);

    /// <summary>GET of any client path; null on 404. The result is a clone that outlives the response.</summary>
    public async Task<JsonElement?> GetJsonAsync(string path, CancellationToken ct = default)
    {
        try
        {
            using var response = await _httpClient.GetAsync(path, ct);
            // Checked before the success test, so a 404 gives null instead of an exception.
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                return null;
            }

            if (!response.IsSuccessStatusCode)
            {
                throw new LeagueClientException(
                    $"League Client a răspuns cu status {(int)response.StatusCode} pentru {path}.");
            }

            // Clone lets the returned element outlive the document, which is disposed at the end
            // of this block.
            var json = await response.Content.ReadAsStringAsync(ct);
            using var document = JsonDocument.Parse(json);
            return document.RootElement.Clone();
        }
        catch (Exception ex) when (ex is HttpRequestException or IOException)
        {
            throw new LeagueClientException($"League Client nu este disponibil: {ex.Message}", ex);
        }
        catch (TaskCanceledException ex) when (!ct.IsCancellationRequested)
        {
            // Reached only while the caller's token is not cancelled, so this is the 10-second
            // HttpClient timeout. The caller's own cancellation propagates as
            // OperationCanceledException.
            throw new LeagueClientException($"League Client nu a răspuns la timp pentru {path}.", ex);
        }
        catch (JsonException ex)
        {
            throw new LeagueClientException($"League Client nu a returnat JSON valid pentru {path}.", ex);
        }
    }

    private async Task<string> GetTextAsync(string path, string fallback, CancellationToken ct)
    {
        // A 404 gives the fallback and a JSON string gives its unquoted text. Any other JSON kind,
        // such as an object, throws rather than passing as text.
        return await GetJsonAsync(path, ct) switch
        {
            null => fallback,
            { ValueKind: JsonValueKind.String } text => text.GetString() ?? fallback,
            _ => throw new LeagueClientException($"League Client a returnat un răspuns neașteptat pentru {path}.")
        };
    }

    private async Task<IEnumerable<JsonElement>> GetArrayAsync(string path, CancellationToken ct)
    {
        // A 404 gives an empty sequence. Any non-array answer throws instead of yielding nothing.
        return await GetJsonAsync(path, ct) switch
        {
            null => [],
            { ValueKind: JsonValueKind.Array } array => array.EnumerateArray(),
            _ => throw new LeagueClientException($"League Client a returnat un răspuns neașteptat pentru {path}.")
        };
    }

    private static bool TryGetInt(JsonElement element, string property, out int value)
    {
        // value stays 0 on failure. A fractional number or one outside the Int32 range returns
        // false.
        value = 0;
        return element.TryGetProperty(property, out var raw) &&
               raw.ValueKind == JsonValueKind.Number &&
               raw.TryGetInt32(out value);
    }

    public void Dispose()
    {
        _httpClient.Dispose();
    }
}
