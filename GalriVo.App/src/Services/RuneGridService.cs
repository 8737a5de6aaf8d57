/*
 * Turns a recommended rune page into a grid for display. RuneGridBuilder.Build looks up the
 * primary and secondary trees in the icon catalog and marks each option as selected when its name
 * matches one of the page's choices, ignoring case. It then adds the shard rows, and the slot
 * records carry the opacity and ring brush the view shows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalriVo.Core.Runes;

namespace GalriVo.App.Services;

public sealed record RuneIconOption(string Name, string IconUrl);

public sealed record RuneTreeIcons(
    string Name,
    string IconUrl,
    IReadOnlyList<IReadOnlyList<RuneIconOption>> Rows);

public sealed record RuneGridSlot(string Name, string IconUrl, bool Selected)
{
    /// <summary>
    /// Unselected icons are dimmed to 35% opacity, so the chosen rune stands out in each row.
    /// </summary>
    public double IconOpacity => Selected ? 1.0 : 0.35;

    public System.Windows.Media.Brush RingBrush
        => Selected ? SelectedRing : System.Windows.Media.Brushes.Transparent;

    private static readonly System.Windows.Media.Brush SelectedRing =
        new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0xD8, 0xB6, 0x5D));
}

public sealed record RuneGridRow(IReadOnlyList<RuneGridSlot> Slots);

public sealed record RuneGridView(
    string PrimaryTreeName,
    IReadOnlyList<RuneGridRow> PrimaryRows,
    string SecondaryTreeName,
    IReadOnlyList<RuneGridRow> SecondaryRows,
    IReadOnlyList<RuneGridRow> ShardRows);

public static class RuneGridBuilder
{
    public static RuneGridView? Build(RunePageRecommendation page, RuneIconCatalog catalog)
    {
        var primary = catalog.Tree(page.PrimaryPath);
        var secondary = catalog.Tree(page.SecondaryPath);
        // If either tree is missing from the catalog there is no grid at all, so callers must
        // handle null.
        if (primary == null || secondary == null) return null;

        var selectedPrimary = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        { page.Keystone, page.PrimaryRunes.Row1, page.PrimaryRunes.Row2, page.PrimaryRunes.Row3 };
        var primaryRows = primary.Rows.Select(row => BuildRow(row, selectedPrimary)).ToList();

        var selectedSecondary = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        { page.SecondaryRunes.FirstRow, page.SecondaryRunes.SecondRow };
        // The secondary tree's first row is left out, so only the rows after it can show the two
        // secondary picks.
        var secondaryRows = secondary.Rows.Skip(1).Select(row => BuildRow(row, selectedSecondary)).ToList();

        // Position matters: shard row 0 is compared with Offense, row 1 with FlexOrDefense and row
        // 2 with Defense.
        string?[] chosenShards = [page.Shards.Offense, page.Shards.FlexOrDefense, page.Shards.Defense];
        var shardRows = RuneShardIcons.Rows.Select((row, index) =>
            new RuneGridRow(row.Select(name => new RuneGridSlot(name,
                RuneShardIcons.IconUrl(name),
                string.Equals(name, chosenShards[index], StringComparison.OrdinalIgnoreCase))).ToList())).ToList();

        return new RuneGridView(primary.Name, primaryRows, secondary.Name, secondaryRows, shardRows);
    }

    private static RuneGridRow BuildRow(IReadOnlyList<RuneIconOption> row, HashSet<string> selected)
        => new(row.Select(option => new RuneGridSlot(option.Name, option.IconUrl, selected.Contains(option.Name))).ToList());
}
