/*
 * Immutable champion profile pairing an id, name and roles with integer trait scores; record
 * equality compares Roles by reference.
 */
namespace GalriVo.Core.Models;

public sealed record ChampionProfile(
    int ChampionId,
    string Name,
    IReadOnlyList<string> Roles,
    int PhysicalDamage,
    int MagicDamage,
    int Frontline,
    int Engage,
    int Peel,
    int Mobility,
    int Scaling,
    int WaveClear,
    int SplitPush,
    int CrowdControl,
    int Teamfight,
    int EarlyGame,
    int AntiAd,
    int AntiAp,
    int AntiTank);
