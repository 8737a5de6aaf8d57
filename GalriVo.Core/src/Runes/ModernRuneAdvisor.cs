/*
 * Turns a champion, a position and an optional opponent into one recommended rune page plus
 * alternatives. Recommend asks RunePresets for three templates and materializes each through the
 * shared RuneCatalog, so each rune name is resolved against the client's synced list when there is
 * one. It then picks a variant from the opponent, and a named opponent adds a reason and up to two
 * confidence points. Call SyncClientCatalog before Recommend if names should be checked. Until a
 * sync finds names, pages use each preset's first candidates and carry a fallback warning.
 */
using System.Text.Json;
using GalriVo.Core.Localization;

namespace GalriVo.Core.Runes;

/// <summary>
/// Builds a complete, modern and internally compatible rune page.
/// </summary>
public sealed class ModernRuneAdvisor
{
    private readonly RuneCatalog _catalog = new();

    /// <summary>
    /// Null until a sync has found at least one name, so callers can tell a list checked against
    /// the client from preset guesses.
    /// </summary>
    public IReadOnlyList<string>? AvailableRuneNames => _catalog.Validated ? _catalog.Names : null;

    /// <summary>
    /// Returns how many names this payload held. A payload with none returns 0 and keeps the
    /// earlier catalog.
    /// </summary>
    public int SyncClientCatalog(JsonElement payload)
    {
        return _catalog.Sync(payload);
    }

    public RuneAdvice Recommend(
        string championName,
        string position,
        string? opponentName = null,
        IReadOnlyList<string>? enemyNames = null)
    {
        var normalizedChampion = championName.Trim();
        if (normalizedChampion.Length == 0)
            throw new ArgumentException(Strings.T("runeAdvisor.championRequired"));
        var normalizedPosition = RunePresets.NormalizePosition(position);
        var (standard, aggressive, defensive) = RunePresets.TemplatesFor(normalizedChampion, normalizedPosition);
        // This order makes materialized[0] the standard page, which is the fallback when no page's
        // Variant equals the selected one.
        var materialized = new[] { standard, defensive, aggressive }.Select(Materialize).ToList();

        var selectedVariant = SelectVariant(
            normalizedChampion,
            normalizedPosition,
            opponentName,
            enemyNames ?? Array.Empty<string>());
        var recommended = materialized.FirstOrDefault(p => p.Variant == selectedVariant) ?? materialized[0];
        // Computed before the confidence copy below, so the alternatives are the other two pages
        // in standard, defensive, aggressive order.
        var alternatives = materialized.Where(p => !ReferenceEquals(p, recommended)).ToList();
        var reason = MatchupReason(opponentName, selectedVariant);
        if (reason is not null)
        {
            // The confidence cap holds: base confidence 96 becomes 97, not 98. The matchup reason
            // is appended after the template title that Materialize puts first.
            recommended = recommended with
            {
                Confidence = Math.Min(97, recommended.Confidence + 2),
                Reasons = [.. recommended.Reasons, reason]
            };
        }

        return new RuneAdvice(normalizedChampion, normalizedPosition, opponentName, recommended, alternatives, _catalog.Validated);
    }

    private RunePageRecommendation Materialize(RunePageTemplate template)
    {
        var primaryKeystone = _catalog.Choose(template.Keystones);
        var (firstRowCandidates, secondRowCandidates, thirdRowCandidates) = template.PrimaryRows;
        var primaryRows = (_catalog.Choose(firstRowCandidates), _catalog.Choose(secondRowCandidates), _catalog.Choose(thirdRowCandidates));
        var (secondaryFirstRowCandidates, secondarySecondRowCandidates) = template.SecondaryRows;
        var secondaryRows = (_catalog.Choose(secondaryFirstRowCandidates), _catalog.Choose(secondarySecondRowCandidates));
        // Every page gets the warning while the catalog is unvalidated, because its runes are
        // unchecked preset names.
        var fallbackWarning = _catalog.Validated ? null : Strings.T("runeAdvisor.presetFallbackWarning");
        return new RunePageRecommendation(
            template.Variant,
            template.Title,
            template.PrimaryPath,
            primaryKeystone,
            primaryRows,
            template.SecondaryPath,
            secondaryRows,
            template.Shards,
            template.BaseConfidence,
            [template.Title],
            fallbackWarning);
    }

    /// <summary>
    /// Poke or burst opponents choose Defensive in any position. Engage opponents choose it only
    /// when the position normalized to "support". Any other case, including no opponent, gives
    /// Standard.
    /// </summary>
    private static RuneVariant SelectVariant(
        string championName,
        string position,
        string? opponentName,
        IReadOnlyList<string> enemyNames)
    {
        var opponent = (opponentName ?? "").Trim();
        if (RunePresets.PokeOpponents.Contains(opponent) || RunePresets.BurstOpponents.Contains(opponent))
            return RuneVariant.Defensive;

        if (position == "support" && RunePresets.EngageOpponents.Contains(opponent))
            return RuneVariant.Defensive;

        return RuneVariant.Standard;
    }

    /// <summary>
    /// Null when no opponent is named, so Recommend leaves confidence unchanged. Otherwise the
    /// message depends on whether Defensive was picked.
    /// </summary>
    private static string? MatchupReason(string? opponentName, RuneVariant variant)
    {
        if (string.IsNullOrEmpty(opponentName))
            return null;
        if (variant == RuneVariant.Defensive)
            return Strings.T("runeAdvisor.defensiveVariantForMatchup", opponentName);
        return Strings.T("runeAdvisor.presetAdaptedForMatchup", opponentName);
    }
}
