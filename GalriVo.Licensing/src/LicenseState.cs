namespace GalriVo.Licensing;

public enum LicensePlan
{
    Free,
    Pro
}

/// <summary>
/// Free: no licence. Active: a valid licence. OfflineGrace: the server could not be reached and
/// GraceUntil is still ahead. Expired: past ExpiresAt. Invalid: refused or not active.
/// </summary>
public enum LicenseState
{
    Free,
    Active,
    OfflineGrace,
    Expired,
    Invalid,
    Error
}
