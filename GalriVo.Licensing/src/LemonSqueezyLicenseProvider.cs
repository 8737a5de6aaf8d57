using System.Text.Json;
using GalriVo.Core.Localization;

namespace GalriVo.Licensing;

/// <summary>
/// Activates, validates and deactivates keys through the Lemon Squeezy License API: form-encoded
/// POSTs to {api_base_url}v1/licenses/..., JSON answers, no API key. The answer must name the
/// configured store, product and one of the variants.
/// </summary>
public sealed class LemonSqueezyLicenseProvider : ILicenseProvider
{
    /// <summary>Shared so a provider built per call does not open a new connection pool each time.</summary>
    private static readonly SocketsHttpHandler SharedHandler = new();

    private readonly LicensingConfig _config;
    private readonly HttpClient _http;

    public LemonSqueezyLicenseProvider(LicensingConfig config, HttpClient? httpClient = null)
    {
        _config = config;
        // A supplied HttpClient keeps its own timeout, and only the client built here uses
        // RequestTimeoutSeconds. With disposeHandler false, dropping this client leaves the shared
        // handler open for other providers.
        _http = httpClient ?? new HttpClient(SharedHandler, disposeHandler: false)
        {
            Timeout = TimeSpan.FromSeconds(config.RequestTimeoutSeconds)
        };
    }

    /// <summary>
    /// Only checks configuration and that the key is not blank; no request is made.
    /// </summary>
    public bool Accepts(string licenseKey) => _config.LemonSqueezyReady && licenseKey.Trim().Length > 0;

    public async Task<ProviderResult> ActivateAsync(string licenseKey, CancellationToken ct = default)
    {
        var key = licenseKey.Trim();
        var root = await PostAsync("activate", "activated", new()
        {
            ["license_key"] = key,
            ["instance_name"] = DeviceIdentity.InstanceName()
        }, ct);

        var now = DateTimeHelpers.UtcNow();
        // Child and Text give a default element or empty text for missing parts, so an answer
        // without instance or meta yields empty fields instead of throwing.
        var license = Child(root, "license_key");
        var record = new LicenseRecord
        {
            LicenseKey = key,
            InstanceId = Text(Child(root, "instance"), "id"),
            Provider = "lemonsqueezy",
            Status = Text(license, "status"),
            CustomerEmail = Text(Child(root, "meta"), "customer_email"),
            ExpiresAt = DateTimeHelpers.ParseDateTime(Text(license, "expires_at")),
            LastCheckedAt = now,
            GraceUntil = now.AddDays(_config.OfflineGraceDays),
            TestLicense = false
        };
        return new ProviderResult(record, Strings.T("licenseManager.proActive"));
    }

    public async Task<ProviderResult> ValidateAsync(LicenseRecord record, CancellationToken ct = default)
    {
        var root = await PostAsync("validate", "valid", new()
        {
            ["license_key"] = record.LicenseKey,
            ["instance_id"] = record.InstanceId
        }, ct);

        var now = DateTimeHelpers.UtcNow();
        var license = Child(root, "license_key");
        // The record passed in is updated in place and is also the record returned.
        record.Status = Text(license, "status");
        record.ExpiresAt = DateTimeHelpers.ParseDateTime(Text(license, "expires_at"));
        record.LastCheckedAt = now;
        record.GraceUntil = now.AddDays(_config.OfflineGraceDays);
        return new ProviderResult(record, Strings.T("licenseManager.proActive"));
    }

    public async Task<string> DeactivateAsync(LicenseRecord record, CancellationToken ct = default)
    {
        await PostAsync("deactivate", "deactivated", new()
        {
            ["license_key"] = record.LicenseKey,
            ["instance_id"] = record.InstanceId
        }, ct);
        return Strings.T("licenseManager.localLicenseRemoved");
    }

    /// <summary>
    /// Returns the answer when its success flag is true. A refusal (4xx, a false flag, another
    /// product) is definitive; a network failure, timeout, 429, 5xx or unreadable answer is not.
    /// </summary>
    private async Task<JsonElement> PostAsync(string operation, string successFlag, Dictionary<string, string> form, CancellationToken ct)
    {
        if (!_config.LemonSqueezyReady
            || !Uri.TryCreate(_config.ApiBaseUrl.TrimEnd('/') + "/v1/licenses/" + operation, UriKind.Absolute, out var uri))
        {
            throw new LicenseProviderException(Strings.T("licenseProvider.notConfigured"), isDefinitive: true);
        }

        int status;
        string body;
        try
        {
            using var request = new HttpRequestMessage(HttpMethod.Post, uri) { Content = new FormUrlEncodedContent(form) };
            request.Headers.Accept.ParseAdd("application/json");
            using var response = await _http.SendAsync(request, ct);
            status = (int)response.StatusCode;
            body = await response.Content.ReadAsStringAsync(ct);
        }
        catch (Exception ex) when (ex is HttpRequestException or IOException
                                   || (ex is OperationCanceledException && !ct.IsCancellationRequested))
        {
            throw new LicenseProviderException(Strings.T("licenseProvider.unreachable"), ex);
        }

        // Checked before the body is parsed, so 429 and 5xx are never definitive, whatever the
        // body says.
        if (status == 429 || status >= 500)
        {
            throw new LicenseProviderException(Strings.T("licenseProvider.unreachable"));
        }

        JsonElement root;
        try
        {
            using var doc = JsonDocument.Parse(body);
            root = doc.RootElement.Clone();
        }
        catch (JsonException ex)
        {
            // An unreadable body is definitive only with a 4xx status. Below 400 it is treated
            // like an unreachable server.
            throw new LicenseProviderException(Strings.T("licenseProvider.unreachable"), ex, isDefinitive: status >= 400);
        }

        // Any 4xx, or a lower status whose success flag is missing or not true, is a definitive
        // refusal. The API's "error" text is shown when present, else "HTTP {status}".
        if (status >= 400 || root.ValueKind != JsonValueKind.Object
            || !root.TryGetProperty(successFlag, out var flag) || flag.ValueKind != JsonValueKind.True)
        {
            var error = Text(root, "error");
            throw new LicenseProviderException(Strings.T("licenseProvider.rejected", error.Length > 0 ? error : $"HTTP {status}"), isDefinitive: true);
        }

        var meta = Child(root, "meta");
        // Deactivation skips the store, product and variant check. For the other operations, a
        // missing or non-integer id in meta never matches and counts as another product.
        if (operation != "deactivate"
            && (Number(meta, "store_id") != _config.StoreId
                || Number(meta, "product_id") != _config.ProductId
                || Number(meta, "variant_id") is not { } variant
                || !_config.VariantIds.Contains(variant)))
        {
            throw new LicenseProviderException(Strings.T("licenseProvider.wrongProduct"), isDefinitive: true);
        }

        return root;
    }

    private static JsonElement Child(JsonElement element, string property) =>
        element.ValueKind == JsonValueKind.Object && element.TryGetProperty(property, out var value) ? value : default;

    /// <summary>
    /// Numbers come back as their raw JSON text, so an id reads the same whether the API sends it
    /// as a string or a number.
    /// </summary>
    private static string Text(JsonElement element, string property) =>
        Child(element, property) switch
        {
            { ValueKind: JsonValueKind.String } value => value.GetString()!,
            { ValueKind: JsonValueKind.Number } value => value.GetRawText(),
            _ => ""
        };

    private static int? Number(JsonElement element, string property) =>
        Child(element, property) is { ValueKind: JsonValueKind.Number } value && value.TryGetInt32(out var number) ? number : null;
}
