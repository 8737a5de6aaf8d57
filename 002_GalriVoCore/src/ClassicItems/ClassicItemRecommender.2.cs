namespace GalriVo.Core.ClassicItems;

/// <summary>
/// ItemId, Name and Score must be set in an initializer; Reasons and Warnings default to empty,
/// CatalogConfirmed to false.
/// </summary>
public sealed class ClassicItemRecommendation
{
    public required int ItemId { get; init; }

    public required string Name { get; init; }

    public required double Score { get; init; }

    public IReadOnlyList<string> Reasons { get; init; } = Array.Empty<string>();

    public IReadOnlyList<string> Warnings { get; init; } = Array.Empty<string>();

    public bool CatalogConfirmed { get; init; }
}

public sealed record ClassicBuildPreview(
    ClassicArchetype Archetype,
    IReadOnlyList<string> ItemNames,
    string Note);
