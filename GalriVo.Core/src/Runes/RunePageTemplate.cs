/*
 * Holds a rune page layout for one variant as named paths, lists of candidate names and fixed
 * shards.
 */
namespace GalriVo.Core.Runes;

/// <summary>
/// Keystones and each rune row list options to choose from, while each shard slot names one fixed
/// choice.
/// </summary>
public sealed record RunePageTemplate(
    RuneVariant Variant,
    string Title,
    string PrimaryPath,
    IReadOnlyList<string> Keystones,
    (IReadOnlyList<string> Row1, IReadOnlyList<string> Row2, IReadOnlyList<string> Row3) PrimaryRows,
    string SecondaryPath,
    (IReadOnlyList<string> FirstRow, IReadOnlyList<string> SecondRow) SecondaryRows,
    (string Offense, string FlexOrDefense, string Defense) Shards,
    double BaseConfidence);
