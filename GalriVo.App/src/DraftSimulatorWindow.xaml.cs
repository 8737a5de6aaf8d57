/*
 * Lets the user fill four ally slots and five enemy slots from one shared champion list, then asks
 * DraftSimulator for up to five recommendations for the chosen role. The slots bind through the
 * window itself as DataContext. On Simulate, the non-empty picks are collected and scored. Each
 * recommendation's breakdown is folded into team, enemy, meta and risk totals for display. Labels
 * follow language changes until the window closes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using GalriVo.Core;
using GalriVo.Core.Draft;
using GalriVo.Core.Localization;
using GalriVo.Core.Models;

namespace GalriVo.App;

public partial class DraftSimulatorWindow : Window
{
    private readonly DraftSimulator _simulator;
    public IReadOnlyList<DraftSlot> AllySlots { get; }
    public IReadOnlyList<DraftSlot> EnemySlots { get; }

    public DraftSimulatorWindow(IChampionRepository champions)
    {
        InitializeComponent();
        _simulator = new DraftSimulator(new ChampionProfileRepository(champions));

        // A blank option is added so a slot can be cleared, and it is sorted by a single space
        // instead of its empty name. Champions without an internal name or data version get an
        // empty icon URL.
        var options = new[] { new ChampionOption("", "") }
            .Concat(champions.GetAllChampions()
                .Select(value => new ChampionOption(
                    value.Name,
                    value.InternalName.Length == 0 || value.DataDragonVersion.Length == 0
                        ? ""
                        : $"https://ddragon.leagueoflegends.com/cdn/{value.DataDragonVersion}/img/champion/{Uri.EscapeDataString(value.ImageFilename)}")))
            .OrderBy(value => value.Name.Length == 0 ? " " : value.Name, StringComparer.CurrentCultureIgnoreCase)
            .ToList();

        AllySlots = Enumerable.Range(0, 4).Select(_ => new DraftSlot(options)).ToList();
        EnemySlots = Enumerable.Range(0, 5).Select(_ => new DraftSlot(options)).ToList();
        DataContext = this;
        ApplyLabels();

        Strings.LanguageChanged += OnLanguageChanged;
        // Unsubscribing on close stops the language event from holding on to, and updating, a
        // closed window.
        Closed += (_, _) => Strings.LanguageChanged -= OnLanguageChanged;
    }

    /// <summary>
    /// Invoke runs ApplyLabels on this window's UI thread, whichever thread raises the event.
    /// </summary>
    private void OnLanguageChanged() => Dispatcher.Invoke(ApplyLabels);

    private void ApplyLabels()
    {
        Title = Strings.T("simulator.title");
        AlliesHeading.Text = Strings.T("simulator.alliesHeading");
        EnemiesHeading.Text = Strings.T("simulator.enemiesHeading");
        SimulateButton.Content = Strings.T("simulator.run");
    }

    private void OnSimulate(object sender, RoutedEventArgs e)
    {
        var role = (RoleBox.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "TOP";
        var result = _simulator.Simulate(new DraftSimulationRequest(
            role,
            Selected(AllySlots),
            Selected(EnemySlots),
            Limit: 5));

        // Team sums need, synergy and teamfight. Enemy sums counter and the three anti terms. Risk
        // negates the penalties. The format's third section also covers values that round to zero,
        // so a penalty of 0.04 shows "Risk 0" while a penalty of 2.5 shows "Risk -2.5".
        ResultsList.ItemsSource = result.Recommendations.Select(value => new
        {
            View = $"{value.Champion.Name} — {value.Score:0.0}% ({value.ConfidenceTier})",
            Breakdown = $"Team {value.Breakdown.Need + value.Breakdown.Synergy + value.Breakdown.Teamfight:+0.0;-0.0;0}  ·  Enemy {value.Breakdown.Counter + value.Breakdown.AntiAd + value.Breakdown.AntiAp + value.Breakdown.AntiTank:+0.0;-0.0;0}  ·  Meta {value.Breakdown.PatchMeta:+0.0;-0.0;0}  ·  Risk {-value.Breakdown.Penalties:+0.0;-0.0;0}",
            Reasons = string.Join(" · ", value.Reasons),
            Warnings = string.Join(" · ", value.Warnings),
        }).ToList();

        SummaryText.Text = Strings.T("simulator.needs",
                result.Needs.Frontline,
                result.Needs.Engage,
                result.Needs.Peel,
                result.Needs.PhysicalDamage,
                result.Needs.MagicDamage)
            + (result.UnknownChampions.Count == 0 ? "" : "  ·  " + Strings.T("simulator.unknown", string.Join(", ", result.UnknownChampions)));
    }

    /// <summary>
    /// Unset slots and the blank option both give an empty name and are dropped here. The remaining
    /// picks keep slot order.
    /// </summary>
    private static IReadOnlyList<string> Selected(IEnumerable<DraftSlot> slots) =>
        slots.Select(value => value.SelectedChampion?.Name ?? "").Where(value => value.Length > 0).ToList();
}

public sealed record ChampionOption(string Name, string IconUrl);

public sealed class DraftSlot(IReadOnlyList<ChampionOption> options)
{
    public IReadOnlyList<ChampionOption> Options { get; } = options;
    public ChampionOption? SelectedChampion { get; set; }
}
