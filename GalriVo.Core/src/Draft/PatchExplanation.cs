/*
 * Explains one champion's changes in a patch from parsed patch-note entries. The entry matching
 * the champion is found, and each of its change lines gets a direction (buff, nerf, quality or
 * adjustment) and a localized practical sentence. The buff and nerf counts then choose the verdict
 * and summary keys. Direction comes from before/after numbers around an arrow when present, and
 * otherwise from keywords in several languages.
 */
using System.Text.RegularExpressions;
using GalriVo.Core.Localization;

namespace GalriVo.Core.Draft;

public sealed record PatchChange(string Section, string Technical, string Practical, string Direction);

public sealed record PatchExplanation(
    string Patch,
    string ChampionName,
    bool Changed,
    string Verdict,
    string Summary,
    string RiotContext,
    IReadOnlyList<PatchChange> Changes,
    string SourceUrl,
    string Locale,
    bool FromCache = false);

public sealed record PatchEntry(
    string Name,
    string Context,
    IReadOnlyList<(string Section, string Text)> Changes);

public static class PatchExplanationBuilder
{
    /// <summary>
    /// When the key splits into two integers and the major is 15 to 19, a label with the major
    /// raised by ten comes first, so 15.3 gives 25.3 then 15.3. An unparsable key gives an empty
    /// list.
    /// </summary>
    public static IReadOnlyList<string> PublicPatchCandidates(string gameVersion)
    {
        string[] raw = PatchMetaSnapshot.PatchKey(gameVersion).Split('.');
        if (raw.Length != 2 || !int.TryParse(raw[0], out int major) || !int.TryParse(raw[1], out int minor))
        {
            return Array.Empty<string>();
        }

        List<string> values = [];
        if (major is >= 15 and < 20)
        {
            values.Add($"{major + 10}.{minor}");
        }
        values.Add($"{major}.{minor}");
        return values.Distinct().ToList();
    }

    public static PatchExplanation Build(
        string patch,
        string championName,
        IEnumerable<PatchEntry> entries,
        string sourceUrl,
        string locale,
        bool fromCache = false)
    {
        // Names match after Normalize, so Vel'Ko equals velko. With no match, the result is marked
        // unchanged and has no changes.
        PatchEntry? entry = entries.FirstOrDefault(value => Normalize(value.Name) == Normalize(championName));
        if (entry is null)
        {
            return new(
                patch,
                championName,
                false,
                Strings.T("patch.verdict.unchanged"),
                Strings.T("patch.summary.unchanged", championName, patch),
                "",
                [],
                sourceUrl,
                locale,
                fromCache);
        }

        // Only the first twelve change lines are kept, and only those count toward the verdict.
        List<PatchChange> changes = entry.Changes
            .Select(value =>
            {
                string direction = Classify(value.Section, value.Text);
                return new PatchChange(
                    value.Section,
                    value.Text,
                    Practical(value.Section, value.Text, direction),
                    direction);
            })
            .Take(12)
            .ToList();

        int buffs = changes.Count(value => value.Direction == "buff");
        int nerfs = changes.Count(value => value.Direction == "nerf");
        // Both buffs and nerfs give mixed. Lines that are all quality or adjustment give
        // adjustment.
        string key = buffs > 0 && nerfs == 0 ? "buff" : nerfs > 0 && buffs == 0 ? "nerf" : buffs > 0 && nerfs > 0 ? "mixed" : "adjustment";

        return new(
            patch,
            entry.Name,
            true,
            Strings.T($"patch.verdict.{key}"),
            Strings.T($"patch.summary.{key}", entry.Name, patch),
            entry.Context,
            changes,
            sourceUrl,
            locale,
            fromCache);
    }

    public static string Classify(string section, string technical)
    {
        string text = $"{section} {technical}".ToLowerInvariant();
        // Bug-fix wording decides the result before any numbers are read.
        if (new[] { "bugfix", "bug fix", "eroare", "remedi", "corrig", "fehler" }.Any(text.Contains))
        {
            return "quality";
        }

        // Cooldown, cost and similar stats are better when lower, which inverts the comparison
        // below.
        bool negativeIsBetter = new[] { "cooldown", "recast", "cost", "cast time", "lockout", "timp de reactivare", "coût", "abklingzeit" }
            .Any(text.Contains);
        string[] values = Regex.Split(technical, @"⇒|=>|→");
        if (values.Length < 2)
        {
            // "removed" and "reduced" are tested before "increased" and "new", so text containing
            // both kinds counts as a nerf. A reduced cooldown or cost is a buff, an increased one a nerf.
            if (negativeIsBetter && (text.Contains("reduced") || text.Contains("increased")))
                return text.Contains("reduced") ? "buff" : "nerf";
            return text.Contains("removed") || text.Contains("reduced") ? "nerf"
                : text.Contains("increased") || text.Contains("new") ? "buff" : "adjustment";
        }

        // For Damage: 50/70 ⇒ 60/80, the averages are 60 then 70, a buff. For Cooldown: 10 ⇒ 8,
        // the lower value is also a buff. With unequal counts, only the trailing numbers, as many
        // as the shorter side holds, are averaged.
        List<double> before = Numbers(values[0]);
        List<double> after = Numbers(values[1]);
        if (before.Count == 0 || after.Count == 0)
        {
            return "adjustment";
        }

        int count = Math.Min(before.Count, after.Count);
        double beforeAverage = before.TakeLast(count).Average();
        double afterAverage = after.TakeLast(count).Average();
        if (Math.Abs(afterAverage - beforeAverage) < 1e-9)
        {
            return "adjustment";
        }

        return negativeIsBetter
            ? afterAverage < beforeAverage ? "buff" : "nerf"
            : afterAverage > beforeAverage ? "buff" : "nerf";
    }

    private static string Practical(string section, string technical, string direction)
    {
        // With no section, the text before the first colon names the change.
        string label = string.IsNullOrWhiteSpace(section) ? technical.Split(':')[0].Trim() : section;
        string text = $"{section} {technical}".ToLowerInvariant();
        // Kinds are tried in order, so a line naming both movement speed and damage counts as
        // movement.
        string kind = new[] { "move speed", "movement speed", "viteză", "vitesse", "bewegung" }.Any(text.Contains) ? "movement"
            : new[] { "cooldown", "recast", "timp de reactivare", "abklingzeit" }.Any(text.Contains) ? "cooldown"
            : new[] { "damage", "daune", "dégâts", "schaden", "ratio", "raport" }.Any(text.Contains) ? "damage" : "generic";
        return Strings.T($"patch.practical.{kind}.{direction}", label);
    }

    /// <summary>
    /// Decimal commas become points, so 1,5 parses as 1.5.
    /// </summary>
    private static List<double> Numbers(string value) =>
        Regex.Matches(value, @"-?\d+(?:[.,]\d+)?")
            .Select(match => double.Parse(match.Value.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture))
            .ToList();

    private static string Normalize(string value) =>
        new(value.Normalize().ToLowerInvariant().Where(char.IsLetterOrDigit).ToArray());
}
