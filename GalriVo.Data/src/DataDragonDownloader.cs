using System.Text.Json;

namespace GalriVo.Data;

/// <summary>
/// Reads Data Dragon's JSON (en_US). The base address defaults to the Data Dragon CDN; the
/// environment variable GALRIVO_DDRAGON_URL points runs and tests at another server.
/// </summary>
public sealed class DataDragonDownloader
{
    private const string DefaultBaseUrl = "https://ddragon.leagueoflegends.com/";
    private const string Locale = "en_US";

    private readonly HttpClient _http;
    private readonly Uri _baseAddress;

    public DataDragonDownloader(string? baseUrl = null, HttpClient? http = null)
    {
        // An explicit baseUrl wins. The variable counts only when it holds non-empty text;
        // otherwise the CDN default applies.
        baseUrl ??= Environment.GetEnvironmentVariable("GALRIVO_DDRAGON_URL") is { Length: > 0 } setting
            ? setting
            : DefaultBaseUrl;
        _http = http ?? new HttpClient { Timeout = TimeSpan.FromSeconds(20) };
        _baseAddress = new Uri(baseUrl.EndsWith('/') ? baseUrl : baseUrl + "/");
    }

    public async Task<string> GetLatestVersionAsync(CancellationToken ct = default)
    {
        var versions = await GetJsonAsync("api/versions.json", ct);
        // The first entry is taken as the latest. A non-array, an empty array or an empty or
        // non-string first entry counts as no version.
        if (versions.ValueKind != JsonValueKind.Array || versions.GetArrayLength() == 0
            || versions[0].GetString() is not { Length: > 0 } latest)
        {
            throw new DataUpdateException("Data Dragon versions.json holds no version.");
        }
        return latest;
    }

    /// <summary>The whole champion.json of the version (its "data" maps internal names to champions).</summary>
    public Task<JsonElement> GetChampionDataAsync(string version, CancellationToken ct = default) =>
        GetJsonAsync(DataPath(version, "champion.json"), ct);

    public Task<JsonElement> GetItemDataAsync(string version, CancellationToken ct = default) =>
        GetJsonAsync(DataPath(version, "item.json"), ct);

    /// <summary>The runesReforged.json array: trees with name, icon and slots[].runes[].</summary>
    public async Task<JsonElement> GetRunesDataAsync(string version, CancellationToken ct = default)
    {
        var runes = await GetJsonAsync(DataPath(version, "runesReforged.json"), ct);
        return runes.ValueKind == JsonValueKind.Array
            ? runes
            : throw new DataUpdateException("Data Dragon runesReforged.json is not an array.");
    }

    private static string DataPath(string version, string file) =>
        $"cdn/{Uri.EscapeDataString(version)}/data/{Locale}/{file}";

    private async Task<JsonElement> GetJsonAsync(string relative, CancellationToken ct)
    {
        var url = new Uri(_baseAddress, relative);
        // Transport, HTTP status and JSON failures become DataUpdateException. A
        // TaskCanceledException while the caller's token is not cancelled is the 20-second
        // HttpClient timeout; the caller's own cancellation propagates unchanged.
        try
        {
            using var response = await _http.GetAsync(url, ct);
            response.EnsureSuccessStatusCode();
            await using var body = await response.Content.ReadAsStreamAsync(ct);
            using var document = await JsonDocument.ParseAsync(body, cancellationToken: ct);
            // Clone copies the root out of the document, which is disposed when this method
            // returns.
            return document.RootElement.Clone();
        }
        catch (Exception ex) when (ex is HttpRequestException or JsonException
                                   || (ex is TaskCanceledException && !ct.IsCancellationRequested))
        {
            throw new DataUpdateException($"Data Dragon download failed ({url}): {ex.Message}", ex);
        }
    }
}
