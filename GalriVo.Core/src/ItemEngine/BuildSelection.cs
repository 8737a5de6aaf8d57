/*
 * Immutable result pairing a primary build family with allowed and forbidden sets.
 */
namespace GalriVo.Core.ItemEngine;

public sealed record BuildSelection(
    BuildFamily Primary,
    IReadOnlySet<BuildFamily> Allowed,
    IReadOnlySet<BuildFamily> Forbidden,
    string Reason,
    ChampionBuildIdentity Identity);
