/*
 * Simulates a licensing provider entirely in memory for configured test keys, with no network
 * call. Activation and validation both re-check the key through Accepts first, so turning off
 * AllowTestKeys or removing a key from the config makes later calls throw
 * LicenseProviderException; deactivation always succeeds.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;

namespace GalriVo.Licensing;

/// Offline test provider. Simulates success without any network request.
/// Secrets stay out: the configured keys are public test codes, not production secrets.
public sealed class TestLicenseProvider : ILicenseProvider
{
    private LicensingConfig _config;

    public TestLicenseProvider(LicensingConfig config)
    {
        _config = config;
    }

    public bool Accepts(string licenseKey)
    {
        // Trimming and upper-casing lets a key typed in lower case or with surrounding spaces
        // still match.
        var normalized = licenseKey.Trim().ToUpperInvariant();
        return _config.AllowTestKeys && _config.TestKeys.Contains(normalized);
    }

    public Task<ProviderResult> ActivateAsync(string licenseKey, CancellationToken ct = default)
    {
        if (!Accepts(licenseKey))
        {
            throw new LicenseProviderException("Cheia de test nu este validă.");
        }

        var now = DateTimeHelpers.UtcNow();
        // The record expires 365 days from now, and its grace ends 372 days out, seven days after
        // expiry.
        var record = new LicenseRecord
        {
            LicenseKey = licenseKey.Trim().ToUpperInvariant(),
            InstanceId = "test-instance",
            Provider = "test",
            Status = "active",
            CustomerEmail = "beta@test.example",
            ExpiresAt = now.AddDays(365),
            LastCheckedAt = now,
            GraceUntil = now.AddDays(372),
            TestLicense = true
        };

        return Task.FromResult(new ProviderResult(record, "Licența Pro de test a fost activată."));
    }

    public Task<ProviderResult> ValidateAsync(LicenseRecord record, CancellationToken ct = default)
    {
        if (!Accepts(record.LicenseKey))
        {
            throw new LicenseProviderException("Cheia de test nu mai este acceptată.");
        }

        var now = DateTimeHelpers.UtcNow();
        // The caller's record is changed in place and returned in the result; an existing expiry
        // is kept, and only the grace end is recomputed, so an OfflineGraceDays of 7 gives now
        // plus 7 days.
        record.Status = "active";
        record.LastCheckedAt = now;
        record.ExpiresAt ??= now.AddDays(365);
        record.GraceUntil = now.AddDays(_config.OfflineGraceDays);
        return Task.FromResult(new ProviderResult(record, "Licența Pro de test este validă."));
    }

    public Task<string> DeactivateAsync(LicenseRecord record, CancellationToken ct = default) =>
        Task.FromResult("Licența Pro de test a fost dezactivată.");
}
