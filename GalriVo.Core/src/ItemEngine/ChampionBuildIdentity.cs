namespace GalriVo.Core.ItemEngine;

/// <summary>
/// Per-champion build allow-list.
/// </summary>
public sealed record ChampionBuildIdentity(
    BuildFamily                Primary,
    IReadOnlySet<BuildFamily>  Compatible,
    IReadOnlySet<BuildFamily>  Forbidden,
    IReadOnlyList<string>?     CorePath = null)
{
    /// <summary>
    /// A null core path becomes an empty list, so this property is never null for readers.
    /// </summary>
    public IReadOnlyList<string> CorePath { get; init; } = CorePath ?? Array.Empty<string>();

    /// <summary>Allowed = Compatible + Primary + Boots (boots are always allowed).</summary>
    public IReadOnlySet<BuildFamily> Allowed
        => new HashSet<BuildFamily>(Compatible) { Primary, BuildFamily.Boots };
}
