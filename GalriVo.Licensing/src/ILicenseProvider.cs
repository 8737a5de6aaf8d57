using System;
using System.Threading;
using System.Threading.Tasks;

namespace GalriVo.Licensing;

/// Contract implemented by every licensing provider.
public interface ILicenseProvider
{
    bool Accepts(string licenseKey);

    /// <summary>
    /// The returned Record may be null, so callers must handle a result that carries only a
    /// message.
    /// </summary>
    Task<ProviderResult> ActivateAsync(string licenseKey, CancellationToken ct = default);

    Task<ProviderResult> ValidateAsync(LicenseRecord record, CancellationToken ct = default);

    Task<string> DeactivateAsync(LicenseRecord record, CancellationToken ct = default);
}

/// Transport-neutral failure from a licensing provider. No secret or network stack type is exposed.
public sealed class LicenseProviderException(string message, Exception? inner = null, bool isDefinitive = false)
    : Exception(message, inner)
{
    /// <summary>
    /// False unless the thrower passes true, so a failure is never marked definitive by default.
    /// </summary>
    public bool IsDefinitive { get; } = isDefinitive;
}

/// Activate, validate and deactivate results.
public sealed record ProviderResult(LicenseRecord? Record, string Message);
