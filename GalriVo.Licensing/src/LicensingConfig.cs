/*
 * Builds an immutable licensing configuration from an optional JSON file, falling back to defaults
 * one field at a time. Load reads the file at the given path or at DefaultConfigPath and parses it
 * once. It reads top-level settings, and reads store, product, variant and API values from a
 * nested lemon_squeezy object, using small typed getters. An unreadable file, invalid JSON or a
 * non-object root yields the all-defaults record, while a missing or wrong-typed property replaces
 * only that field.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace GalriVo.Licensing;

public sealed record LicensingConfig(
    string Provider = "test",
    double ValidationIntervalHours = 24,
    double OfflineGraceDays = 7,
    double RequestTimeoutSeconds = 10,
    bool AllowTestKeys = true,
    IReadOnlyList<string>? TestKeys = null,
    string CheckoutUrl = "",
    string CustomerPortalUrl = "",
    string CheckoutRedirectUrl = "",
    int? StoreId = null,
    int? ProductId = null,
    IReadOnlyList<int>? VariantIds = null,
    int TrialFreeGames = 3,
    double TrialWindowHours = 24,
    string ApiBaseUrl = "https://api.lemonsqueezy.com/")
{
    /// <summary>
    /// A null argument becomes a one-entry default list, so TestKeys is never null; entries passed
    /// in directly are not normalized.
    /// </summary>
    public IReadOnlyList<string> TestKeys { get; init; } = TestKeys ?? new[] { "LOLC-PRO-TEST-2026" };
    /// <summary>
    /// An absent list becomes empty rather than null, which LemonSqueezyReady relies on when it
    /// reads Count.
    /// </summary>
    public IReadOnlyList<int> VariantIds { get; init; } = VariantIds ?? Array.Empty<int>();

    // Lemon Squeezy parameters are ready when store + product + variants are filled.
    public bool LemonSqueezyReady =>
        Provider.Equals("lemonsqueezy", StringComparison.OrdinalIgnoreCase)
        && StoreId.HasValue
        && ProductId.HasValue
        && VariantIds.Count > 0;

    public static LicensingConfig Load(string? path = null)
    {
        var configPath = path ?? DefaultConfigPath();
        string json;
        try
        {
            // A missing file or folder surfaces as an IOException subclass, so an install without
            // a config file runs on defaults.
            json = File.ReadAllText(configPath);
        }
        catch (IOException)
        {
            return new LicensingConfig();
        }
        catch (UnauthorizedAccessException)
        {
            return new LicensingConfig();
        }

        JsonElement root;
        try
        {
            using var doc = JsonDocument.Parse(json);
            // The root is cloned because the JsonDocument is disposed at the end of this using
            // block, and root is still read afterwards.
            root = doc.RootElement.Clone();
        }
        catch (JsonException)
        {
            return new LicensingConfig();
        }

        if (root.ValueKind != JsonValueKind.Object)
        {
            return new LicensingConfig();
        }

        // When the section is missing or not an object, ls is the default JsonElement with
        // ValueKind Undefined, so every getter given it returns its fallback.
        var ls = root.TryGetProperty("lemon_squeezy", out var lsElement) && lsElement.ValueKind == JsonValueKind.Object
            ? lsElement
            : default;

        // Keys are trimmed and upper-cased to match how the test provider's Accepts normalizes
        // input; GetStringArray turns non-string entries into empty strings, which are dropped
        // here, so ["  abc ", 5] yields ["ABC"], and an empty array yields no keys at all.
        var testKeys = GetStringArray(root, "test_keys", new[] { "LOLC-PRO-TEST-2026" })
            .Select(v => v.Trim().ToUpperInvariant())
            .Where(v => v.Length > 0)
            .ToList();

        var variantIds = new List<int>();
        if (ls.ValueKind == JsonValueKind.Object && ls.TryGetProperty("variant_ids", out var arr) && arr.ValueKind == JsonValueKind.Array)
        {
            foreach (var v in arr.EnumerateArray())
            {
                // Fractional or out-of-range numbers fail TryGetInt32 and are skipped instead of
                // rejecting the whole list.
                if (v.ValueKind == JsonValueKind.Number && v.TryGetInt32(out var variantId))
                {
                    variantIds.Add(variantId);
                }
            }
        }

        // Clamps keep values usable: an interval of 0.5 becomes 1 hour, a timeout of 1 becomes 3
        // seconds, and negative grace, trial games or trial window become 0.
        return new LicensingConfig(
            Provider: GetString(root, "provider", "test").Trim(),
            ValidationIntervalHours: Math.Max(1, GetDouble(root, "validation_interval_hours", 24)),
            OfflineGraceDays: Math.Max(0, GetDouble(root, "offline_grace_days", 7)),
            RequestTimeoutSeconds: Math.Max(3, GetDouble(root, "request_timeout_seconds", 10)),
            AllowTestKeys: GetBool(root, "allow_test_keys", true),
            TestKeys: testKeys,
            CheckoutUrl: GetString(root, "checkout_url", "").Trim(),
            CustomerPortalUrl: GetString(root, "customer_portal_url", "").Trim(),
            CheckoutRedirectUrl: GetString(root, "checkout_redirect_url", "").Trim(),
            StoreId: OptionalInt(ls, "store_id"),
            ProductId: OptionalInt(ls, "product_id"),
            VariantIds: variantIds,
            TrialFreeGames: Math.Max(0, GetInt(root, "trial_free_games", 3)),
            TrialWindowHours: Math.Max(0, GetDouble(root, "trial_window_hours", 24)),
            ApiBaseUrl: GetString(ls, "api_base_url", "https://api.lemonsqueezy.com/").Trim());
    }

    /// <summary>
    /// A non-empty GALRIVO_BUNDLE_ROOT takes precedence over the application base directory.
    /// </summary>
    public static string DefaultConfigPath()
    {
        var bundleRoot = Environment.GetEnvironmentVariable("GALRIVO_BUNDLE_ROOT");
        if (!string.IsNullOrEmpty(bundleRoot))
        {
            return Path.Combine(bundleRoot, "data", "licensing", "config.json");
        }

        return Path.Combine(AppContext.BaseDirectory, "data", "licensing", "config.json");
    }

    private static string GetString(JsonElement element, string property, string fallback) =>
        element.ValueKind == JsonValueKind.Object
        && element.TryGetProperty(property, out var value)
        && value.ValueKind == JsonValueKind.String
            ? value.GetString() ?? fallback
            : fallback;

    private static double GetDouble(JsonElement element, string property, double fallback) =>
        element.ValueKind == JsonValueKind.Object
        && element.TryGetProperty(property, out var value)
        && value.ValueKind == JsonValueKind.Number
            ? value.GetDouble()
            : fallback;

    private static int GetInt(JsonElement element, string property, int fallback) =>
        element.ValueKind == JsonValueKind.Object
        && element.TryGetProperty(property, out var value)
        && value.ValueKind == JsonValueKind.Number
        && value.TryGetInt32(out var number)
            ? number
            : fallback;

    private static bool GetBool(JsonElement element, string property, bool fallback) =>
        element.ValueKind == JsonValueKind.Object
        && element.TryGetProperty(property, out var value)
        && value.ValueKind is JsonValueKind.True or JsonValueKind.False
            ? value.GetBoolean()
            : fallback;

    private static IReadOnlyList<string> GetStringArray(JsonElement element, string property, IReadOnlyList<string> fallback) =>
        element.ValueKind == JsonValueKind.Object
        && element.TryGetProperty(property, out var value)
        && value.ValueKind == JsonValueKind.Array
            ? value.EnumerateArray().Select(v => v.ValueKind == JsonValueKind.String ? v.GetString()! : "").ToList()
            : fallback;

    private static int? OptionalInt(JsonElement element, string property)
    {
        if (element.ValueKind != JsonValueKind.Object
            || !element.TryGetProperty(property, out var value)
            || value.ValueKind != JsonValueKind.Number
            || !value.TryGetInt32(out var number))
        {
            return null;
        }

        // An id of 0 counts as absent, so it leaves LemonSqueezyReady false.
        return number == 0 ? null : number;
    }
}
