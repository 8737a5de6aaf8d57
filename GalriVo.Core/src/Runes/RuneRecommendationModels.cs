/*
 * Carries a finished rune page with one name per slot, its confidence and reasons, and groups a
 * chosen page with alternatives for a champion and position.
 */
namespace GalriVo.Core.Runes;

public sealed record RunePageRecommendation(
    RuneVariant Variant,
    string Title,
    string PrimaryPath,
    string Keystone,
    (string Row1, string Row2, string Row3) PrimaryRunes,
    string SecondaryPath,
    (string FirstRow, string SecondRow) SecondaryRunes,
    (string Offense, string FlexOrDefense, string Defense) Shards,
    double Confidence,
    IReadOnlyList<string> Reasons,
    string? Warning = null)
{
    /// <summary>
    /// For keystone K, primary path A and secondary path B this yields "K · A/B".
    /// </summary>
    public string CompactSummary => $"{Keystone} · {PrimaryPath}/{SecondaryPath}";
    /// <summary>
    /// Lists the keystone, then the three primary rows in order, joined by arrows.
    /// </summary>
    public string PrimaryLine => $"{Keystone} → {PrimaryRunes.Row1} → {PrimaryRunes.Row2} → {PrimaryRunes.Row3}";
    public string SecondaryLine => $"{SecondaryRunes.FirstRow} → {SecondaryRunes.SecondRow}";
}

public sealed record RuneAdvice(
    string ChampionName,
    string Position,
    string? OpponentName,
    RunePageRecommendation Recommended,
    IReadOnlyList<RunePageRecommendation> Alternatives,
    bool CatalogValidated);
