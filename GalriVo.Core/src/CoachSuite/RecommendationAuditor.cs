/*
 * Checks recommended item and rune names against optional catalogs and role rules. Each finding is
 * returned as an issue tagged "error" or "warning" with a short code. Both audits read only their
 * arguments and the static lists, and an empty result means nothing was flagged.
 */
namespace GalriVo.Core.CoachSuite;

public sealed record RecommendationIssue(
    string Severity,
    string Code,
    string Message,
    string? Subject = null);

/// <summary>Audit deterministic al recomandărilor de iteme și rune față de cataloagele disponibile.</summary>
public sealed class RecommendationAuditor
{
    /// <summary>
    /// Lower-case fragments are searched as substrings of the owned items, so any owned name
    /// containing one counts as a starter.
    /// </summary>
    private static readonly string[] SupportStarters =
    [
        "world atlas", "runic compass", "bounty of worlds",
        "celestial opposition", "dream maker", "bloodsong", "solstice sleigh", "zaz'zak"
    ];
    private static readonly HashSet<string> SupportFirstItemRedFlags = new()
    { "Sunfire Aegis", "Heartsteel", "Hullbreaker" };

    public IReadOnlyList<RecommendationIssue> AuditItems(
        string role,
        IEnumerable<string> recommendations,
        IEnumerable<string>? availableItems = null,
        IEnumerable<string>? ownedItems = null)
    {
        // Null entries become empty strings, so they are reported as empty-item instead of
        // throwing.
        var list = recommendations.Select(value => value?.Trim() ?? "").ToList();
        // With no catalog the removed-item check is skipped entirely; with one, lookups ignore
        // case.
        HashSet<string>? available = availableItems is null
            ? null
            : availableItems.Select(value => value.Trim()).ToHashSet(StringComparer.OrdinalIgnoreCase);
        var issues = new List<RecommendationIssue>();
        for (var i = 0; i < list.Count; i++)
        {
            if (list[i].Length == 0)
            {
                issues.Add(new RecommendationIssue("error", "empty-item", "Recomandarea conține un item fără nume."));
                continue;
            }
            if (available is not null && !available.Contains(list[i]))
            {
                issues.Add(new RecommendationIssue("error", "removed-item", $"{list[i]} nu există în catalogul patchului curent.", list[i]));
            }
            // Only the first slot is checked, using the set's default exact-case comparison.
            if (role.Equals("SUPPORT", StringComparison.OrdinalIgnoreCase) && i == 0 && SupportFirstItemRedFlags.Contains(list[i]))
            {
                issues.Add(new RecommendationIssue("error", "support-first-item", $"{list[i]} nu trebuie recomandat primul pe Support fără o excepție explicită.", list[i]));
            }
        }
        // Owned names are joined into one lower-case string; with no owned items the quest warning
        // cannot fire.
        var owned = string.Join(" | ", ownedItems ?? []).ToLowerInvariant();
        if (role.Equals("SUPPORT", StringComparison.OrdinalIgnoreCase) && owned.Length > 0 && !SupportStarters.Any(owned.Contains))
        {
            issues.Add(new RecommendationIssue("warning", "support-quest-missing", "Buildul Support nu conține încă itemul de quest; verifică detectarea rolului."));
        }
        // Compares the count of non-empty names with their case-insensitive distinct count.
        // ["Heartsteel", "heartsteel"] gives 1 against 2 and a single duplicate-item error,
        // however many repeats exist.
        if (list.Where(name => name.Length > 0).Distinct(StringComparer.OrdinalIgnoreCase).Count() != list.Count(name => name.Length > 0))
        {
            issues.Add(new RecommendationIssue("error", "duplicate-item", "Aceeași recomandare apare de mai multe ori."));
        }
        return issues;
    }

    public IReadOnlyList<RecommendationIssue> AuditRunes(
        IEnumerable<string> runeNames,
        IEnumerable<string> availableRunes)
    {
        // A null catalog disables the rune check and returns no issues.
        if (availableRunes is null)
        {
            return [];
        }

        var available = availableRunes.ToHashSet(StringComparer.OrdinalIgnoreCase);
        // Blank rune names are skipped; the others are trimmed before lookup, while catalog
        // entries are used as given.
        return runeNames
            .Where(name => !string.IsNullOrWhiteSpace(name) && !available.Contains(name.Trim()))
            .Select(name => new RecommendationIssue("error", "removed-rune", $"Runa {name.Trim()} nu există în catalogul clientului.", name.Trim()))
            .ToList();
    }
}
