/*
 * Holds an immutable snapshot of license and trial usage. From it, derived properties work out Pro
 * access, the trial games left in the current window and a status label. Each access reads the
 * current UTC time, so results can change between calls.
 */
namespace GalriVo.Licensing;

public sealed record LicenseSnapshot(
    LicensePlan Plan,
    LicenseState State,
    string Message,
    string Provider = "none",
    string MaskedKey = "",
    string CustomerEmail = "",
    DateTimeOffset? ExpiresAt = null,
    DateTimeOffset? LastCheckedAt = null,
    DateTimeOffset? GraceUntil = null,
    string DeviceId = "",
    bool TestLicense = false,
    int TrialGamesPlayed = 0,
    int TrialGamesLimit = 3,
    DateTimeOffset TrialWindowResetsAt = default)
{
    /// <summary>
    /// Pro applies only when the Pro plan is in the Active or OfflineGrace state, so an Expired or
    /// Invalid Pro plan is not Pro.
    /// </summary>
    public bool IsPro => Plan == LicensePlan.Pro && State is LicenseState.Active or LicenseState.OfflineGrace;

    /// <summary>
    /// With the default reset time (DateTimeOffset.MinValue), the window always counts as expired,
    /// which gives the full limit.
    /// </summary>
    public bool TrialWindowExpired => DateTimeHelpers.UtcNow() >= TrialWindowResetsAt;

    /// <summary>
    /// Clamped at zero: with a limit of 3 and 5 games played in an open window, this returns 0
    /// rather than -2.
    /// </summary>
    public int TrialGamesRemaining => TrialWindowExpired
        ? TrialGamesLimit
        : Math.Max(0, TrialGamesLimit - TrialGamesPlayed);

    public TimeSpan TrialTimeUntilReset => TrialWindowExpired
        ? TimeSpan.Zero
        : TrialWindowResetsAt - DateTimeHelpers.UtcNow();

    /// <summary>
    /// A limit of zero or below never exhausts the trial.
    /// </summary>
    public bool TrialExhausted => !IsPro
        && TrialGamesLimit > 0
        && !TrialWindowExpired
        && TrialGamesPlayed >= TrialGamesLimit;

    public bool CanUseApp => IsPro || !TrialExhausted;

    /// <summary>
    /// Any state not listed falls back to a generic label.
    /// </summary>
    public string StatusLabel => State switch
    {
        LicenseState.Free => "FREE",
        LicenseState.Active => "PRO",
        LicenseState.OfflineGrace => "PRO OFFLINE",
        LicenseState.Expired => "EXPIRATĂ",
        LicenseState.Invalid => "INVALIDĂ",
        LicenseState.Error => "EROARE",
        _ => "NECUNOSCUT"
    };
}
