using System.Text.Json.Serialization;

namespace GalriVo.Licensing;

/// <summary>The activated licence as the provider returned it, persisted by LicenseStore.</summary>
public sealed class LicenseRecord
{
    [JsonPropertyName("license_key")]
    public string LicenseKey { get; set; } = "";

    [JsonPropertyName("instance_id")]
    public string InstanceId { get; set; } = "";

    /// <summary>"test" or "lemonsqueezy".</summary>
    [JsonPropertyName("provider")]
    public string Provider { get; set; } = "";

    /// <summary>"active" or "valid" counts as Pro; anything else is Invalid.</summary>
    [JsonPropertyName("status")]
    public string Status { get; set; } = "";

    [JsonPropertyName("customer_email")]
    public string CustomerEmail { get; set; } = "";

    /// <summary>Null never expires.</summary>
    [JsonPropertyName("expires_at")]
    public DateTimeOffset? ExpiresAt { get; set; }

    [JsonPropertyName("last_checked_at")]
    public DateTimeOffset? LastCheckedAt { get; set; }

    [JsonPropertyName("grace_until")]
    public DateTimeOffset? GraceUntil { get; set; }

    [JsonPropertyName("test_license")]
    public bool TestLicense { get; set; }
}
