/*
 * Keeps the app's current licence state and turns persisted licence records and trial usage into
 * LicenseSnapshot values. The constructor loads both stores and builds a snapshot without any
 * network call. ActivateAsync, ValidateAsync and DeactivateAsync pick a provider for the key or
 * record, persist its result and refresh the snapshot, while RecordGamePlayedAsync advances the
 * trial counter. These four async operations run one at a time under a single semaphore, and every
 * snapshot passes through Stamp so its trial fields carry the current counters.
 */
using GalriVo.Core.Localization;

namespace GalriVo.Licensing;

public sealed class LicenseManager
{
    private readonly LicensingConfig _config;
    private readonly LicenseStore _store;
    private readonly TrialUsageStore _trialStore;
    private readonly HttpClient? _httpClient;
    /// <summary>
    /// Admits one caller at a time; each public async method waits on it before changing _record,
    /// _snapshot or the trial counters.
    /// </summary>
    private readonly SemaphoreSlim _lock = new(1, 1);
    /// <summary>
    /// Cached persisted record; null means no licence is stored. ValidateAsync rereads the store
    /// when it is null.
    /// </summary>
    private LicenseRecord? _record;
    private int _trialGamesPlayed;
    /// <summary>
    /// Instant at which the trial game count starts over, compared with the current UTC time in
    /// RecordGamePlayedAsync.
    /// </summary>
    private DateTimeOffset _trialWindowResetsAt;
    private LicenseSnapshot _snapshot;

    public LicensingConfig Config => _config;

    public LicenseManager(
        LicensingConfig? config = null,
        LicenseStore? store = null,
        TrialUsageStore? trialStore = null,
        HttpClient? httpClient = null)
    {
        _config = config ?? LicensingConfig.Load();
        _store = store ?? new LicenseStore();
        _trialStore = trialStore ?? new TrialUsageStore();
        _httpClient = httpClient;
        _record = _store.Load();
        var trial = _trialStore.Load();
        _trialGamesPlayed = trial.GamesPlayed;
        _trialWindowResetsAt = trial.WindowResetsAt;
        // Built from stored data only, so a stored record that is expired or not active already
        // yields a Free snapshot here.
        _snapshot = SnapshotFromRecord(_record, null);
    }

    public LicenseSnapshot Snapshot => _snapshot;

    public async Task<LicenseSnapshot> ActivateAsync(string licenseKey, CancellationToken ct = default)
    {
        // Awaited outside the try so a cancelled wait, which never acquires the semaphore, does
        // not reach the Release in finally.
        await _lock.WaitAsync(ct);
        try
        {
            var trimmed = licenseKey.Trim();
            // A blank or whitespace-only key is rejected locally without contacting any provider
            // and leaves the stored record untouched.
            if (trimmed.Length == 0)
            {
                _snapshot = FreeSnapshot(Strings.T("licenseManager.enterLicenseKey"));
                return _snapshot;
            }

            try
            {
                var result = await ProviderForKey(trimmed).ActivateAsync(trimmed, ct);
                // The record is saved before it replaces _record; if Save throws IOException, the
                // previous record stays in memory and the snapshot becomes Invalid with the
                // exception message.
                _store.Save(result.Record);
                _record = result.Record;
                _snapshot = SnapshotFromRecord(_record, result.Message);
            }
            catch (Exception ex) when (ex is LicenseProviderException or IOException)
            {
                // A failed activation reports Invalid on the Free plan but does not clear an
                // existing licence, so an earlier Pro record remains on disk and in _record.
                _snapshot = Stamp(new LicenseSnapshot(LicensePlan.Free, LicenseState.Invalid, ex.Message, "none", "", "", null, null, null, DeviceIdentity.ShortDeviceId(), false, 0, 3, default));
            }

            return _snapshot;
        }
        finally
        {
            _lock.Release();
        }
    }

    public async Task<LicenseSnapshot> ValidateAsync(bool force = false, CancellationToken ct = default)
    {
        await _lock.WaitAsync(ct);
        try
        {
            // Rereads the store when no record is cached and caches whatever it returns, including
            // null.
            var record = _record ?? _store.Load();
            _record = record;
            if (record is null)
            {
                _snapshot = FreeSnapshot(Strings.T("licenseManager.freeActive"));
                return _snapshot;
            }

            var now = DateTimeHelpers.UtcNow();
            // Skips the provider while the last check is younger than ValidationIntervalHours;
            // with 24 hours, a record checked 10 hours ago is only re-evaluated locally, whereas
            // force or a missing LastCheckedAt always contacts the provider.
            if (!force && record.LastCheckedAt is { } lastChecked
                && now - lastChecked < TimeSpan.FromHours(_config.ValidationIntervalHours))
            {
                _snapshot = SnapshotFromRecord(record);
                return _snapshot;
            }

            try
            {
                var provider = ProviderForRecord(record);
                var result = await provider.ValidateAsync(record, ct);
                // _record is replaced before saving, so if Save throws IOException the new record
                // stays in memory while the catch below judges the old one.
                _record = result.Record;
                _store.Save(_record);
                _snapshot = SnapshotFromRecord(_record, result.Message);
                return _snapshot;
            }
            catch (Exception ex) when (ex is LicenseProviderException or IOException)
            {
                // A non-definitive failure (or a store that cannot be written) keeps Pro while now
                // is at or before GraceUntil, inclusive, unless the record has expired. A definitive
                // rejection drops to Free immediately. The record is not saved in either case, so
                // the next call retries.
                if (ex is not LicenseProviderException { IsDefinitive: true }
                    && record.GraceUntil is { } grace && now <= grace && !RecordExpired(record))
                {
                    _snapshot = Stamp(new LicenseSnapshot(
                        LicensePlan.Pro,
                        LicenseState.OfflineGrace,
                        Strings.T("licenseManager.offlineGrace"),
                        record.Provider,
                        MaskLicenseKey(record.LicenseKey),
                        record.CustomerEmail,
                        record.ExpiresAt,
                        record.LastCheckedAt,
                        record.GraceUntil,
                        DeviceIdentity.ShortDeviceId(),
                        record.TestLicense,
                        0, 3, default));
                    return _snapshot;
                }

                // Expiry is checked first so an expired licence is reported as Expired rather than
                // Invalid, whatever the error.
                var state = RecordExpired(record) ? LicenseState.Expired : LicenseState.Invalid;
                _snapshot = Stamp(new LicenseSnapshot(
                    LicensePlan.Free,
                    state,
                    ex.Message,
                    record.Provider,
                    MaskLicenseKey(record.LicenseKey),
                    record.CustomerEmail,
                    record.ExpiresAt,
                    record.LastCheckedAt,
                    record.GraceUntil,
                    DeviceIdentity.ShortDeviceId(),
                    record.TestLicense,
                    0, 3, default));
                return _snapshot;
            }
        }
        finally
        {
            _lock.Release();
        }
    }

    public async Task<LicenseSnapshot> DeactivateAsync(CancellationToken ct = default)
    {
        await _lock.WaitAsync(ct);
        try
        {
            var record = _record ?? _store.Load();
            if (record is null)
            {
                _snapshot = FreeSnapshot(Strings.T("licenseManager.noActiveLicense"));
                return _snapshot;
            }

            var message = Strings.T("licenseManager.localLicenseRemoved");
            try
            {
                var provider = ProviderForRecord(record);
                message = await provider.DeactivateAsync(record, ct);
            }
            catch (LicenseProviderException ex)
            {
                // A failure on the provider side still ends in local removal; the provider's error
                // text is folded into the message.
                message = Strings.T("licenseManager.localActivationRemovedServerError", ex.Message);
            }
            finally
            {
                // Runs in finally, so the local licence is removed whether the provider call
                // succeeds, fails with LicenseProviderException or throws anything else; in the
                // last case the exception still propagates after clearing.
                _store.Clear();
                _record = null;
            }

            _snapshot = FreeSnapshot(message);
            return _snapshot;
        }
        finally
        {
            _lock.Release();
        }
    }

    public string CheckoutUrl() => _config.CheckoutUrl;

    public string CustomerPortalUrl() => _config.CustomerPortalUrl;

    private ILicenseProvider ProviderForKey(string licenseKey)
    {
        // The test provider is asked first; any key it does not accept goes to the other provider,
        // which receives the optional HttpClient given to the constructor.
        var test = new TestLicenseProvider(_config);
        if (test.Accepts(licenseKey)) return test;
        return new LemonSqueezyLicenseProvider(_config, _httpClient);
    }

    private ILicenseProvider ProviderForRecord(LicenseRecord record)
    {
        // A record goes back to the test provider if either its provider name is "test" or its
        // TestLicense flag is set.
        if (record.Provider == "test" || record.TestLicense)
            return new TestLicenseProvider(_config);
        return new LemonSqueezyLicenseProvider(_config, _httpClient);
    }

    private LicenseSnapshot SnapshotFromRecord(LicenseRecord? record, string? message = null)
    {
        if (record is null) return FreeSnapshot(message ?? Strings.T("licenseManager.freeActive"));

        var now = DateTimeHelpers.UtcNow();
        // Expiry outranks status: a record still marked active but past ExpiresAt yields Free with
        // the Expired state.
        if (RecordExpired(record))
        {
            return Stamp(new LicenseSnapshot(
                LicensePlan.Free,
                LicenseState.Expired,
                message ?? Strings.T("licenseManager.proExpired"),
                record.Provider,
                MaskLicenseKey(record.LicenseKey),
                record.CustomerEmail,
                record.ExpiresAt,
                record.LastCheckedAt,
                record.GraceUntil,
                DeviceIdentity.ShortDeviceId(),
                record.TestLicense,
                0, 3, default));
        }

        var status = record.Status;
        // Only the statuses "active" and "valid", in any letter case, grant Pro; any other status
        // string, including an empty one, yields Free with the Invalid state.
        var active = status.Equals("active", StringComparison.OrdinalIgnoreCase)
                     || status.Equals("valid", StringComparison.OrdinalIgnoreCase);
        if (!active)
        {
            return Stamp(new LicenseSnapshot(
                LicensePlan.Free,
                LicenseState.Invalid,
                message ?? Strings.T("licenseManager.proNotActive"),
                record.Provider,
                MaskLicenseKey(record.LicenseKey),
                record.CustomerEmail,
                record.ExpiresAt,
                record.LastCheckedAt,
                record.GraceUntil,
                DeviceIdentity.ShortDeviceId(),
                record.TestLicense,
                0, 3, default));
        }

        return Stamp(new LicenseSnapshot(
            LicensePlan.Pro,
            LicenseState.Active,
            message ?? Strings.T("licenseManager.proActive"),
            record.Provider,
            MaskLicenseKey(record.LicenseKey),
            record.CustomerEmail,
            record.ExpiresAt,
            record.LastCheckedAt,
            record.GraceUntil,
            DeviceIdentity.ShortDeviceId(),
            record.TestLicense,
            0, 3, default));
    }

    private LicenseSnapshot FreeSnapshot(string message) =>
        Stamp(new LicenseSnapshot(LicensePlan.Free, LicenseState.Free, message, "none", "", "", null, null, null, DeviceIdentity.ShortDeviceId(), false, 0, 3, default));

    /// <summary>Copies the trial counters from persisted usage onto a snapshot so the UI gate stays accurate.</summary>
    private LicenseSnapshot Stamp(LicenseSnapshot snapshot) =>
        snapshot with { TrialGamesPlayed = _trialGamesPlayed, TrialGamesLimit = _config.TrialFreeGames, TrialWindowResetsAt = _trialWindowResetsAt };

    /// <summary>Counts one completed game against the trial, rolling the window over first if it has expired.</summary>
    public async Task<LicenseSnapshot> RecordGamePlayedAsync(CancellationToken ct = default)
    {
        await _lock.WaitAsync(ct);
        try
        {
            var now = DateTimeHelpers.UtcNow();
            // Example: with TrialWindowHours 24, a call after the stored reset time sets the count
            // to 0 and the reset time to now plus 24 hours, and the increment below then makes the
            // count 1.
            if (now >= _trialWindowResetsAt)
            {
                _trialGamesPlayed = 0;
                _trialWindowResetsAt = now + TimeSpan.FromHours(_config.TrialWindowHours);
            }

            _trialGamesPlayed++;
            try
            {
                _trialStore.Save(new TrialUsage(_trialGamesPlayed, _trialWindowResetsAt));
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                // Keep the in-memory count even if it cannot be persisted right now.
            }

            // Restamps the existing snapshot, keeping its plan and state and refreshing only the
            // trial fields.
            _snapshot = Stamp(_snapshot);
            return _snapshot;
        }
        finally
        {
            _lock.Release();
        }
    }

    public static string MaskLicenseKey(string? value)
    {
        var trimmed = (value ?? "").Trim();
        // Keys of eight characters or fewer are shown as exactly eight bullets, which hides their
        // length; a null or empty value gives an empty string.
        if (trimmed.Length <= 8) return trimmed.Length == 0 ? "" : "••••••••";
        // Longer keys keep four characters at each end, e.g. "ABCD-1234-WXYZ" becomes
        // "ABCD••••••••WXYZ".
        return trimmed[..4] + "••••••••" + trimmed[^4..];
    }

    /// <summary>
    /// Inclusive: a record counts as expired from the exact ExpiresAt instant onward, and a record
    /// with no ExpiresAt never expires.
    /// </summary>
    private static bool RecordExpired(LicenseRecord record)
        => record.ExpiresAt is { } exp && DateTimeHelpers.UtcNow() >= exp;
}
