/*
 * Builds a match-history window that lists saved post-game reports, lets the user narrow them with
 * combo-box filters and draws trend charts for the filtered set. Loading happens once the window
 * is loaded: it refreshes the League account header, reads the stored reports newest first,
 * rebuilds every filter list and then calls ApplyFilter. ApplyFilter is the single place that
 * recomputes the grid, summary, champion pool, ranked heading and chart data, and DrawCharts
 * redraws from the `_trends` and `_rankedProgression` fields it leaves behind. Favourites are kept
 * in a separate store and listed beside the history.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using GalriVo.App.Services;
using GalriVo.Core;
using GalriVo.Core.CoachSuite;
using GalriVo.Core.Localization;
using GalriVo.Data;

namespace GalriVo.App;

public partial class MatchHistoryWindow : Window
{
    private readonly PostGameHistoryStore _store = new(maximumRecords: 100);
    private readonly FavoriteChampionStore _favoriteStore = new();
    private readonly IReadOnlyList<string> _championNames;
    private readonly LeagueAccountHistoryService _accountHistory;
    private IReadOnlyList<PostGameReport> _reports = Array.Empty<PostGameReport>();
    private readonly PostGameTrendAnalyzer _trendAnalyzer = new();
    private readonly RankedProgressionAnalyzer _rankedProgressionAnalyzer = new();
    private readonly ChampionPoolAnalyzer _championPoolAnalyzer = new();
    /// <summary>
    /// Starts as four empty series so DrawCharts can run before any report has been analysed;
    /// ApplyFilter resets it to this same empty shape when there is nothing to show.
    /// </summary>
    private PostGameTrends _trends = new(
        Array.Empty<PostGameTrendPoint>(),
        Array.Empty<PostGameTrendPoint>(),
        Array.Empty<PostGameTrendPoint>(),
        Array.Empty<PostGameTrendPoint>());
    private RankedProgression _rankedProgression = new(
        Array.Empty<PostGameTrendPoint>(), string.Empty, string.Empty, 0, 0);
    /// <summary>
    /// Sentinel placed first in every filter list. Matches treats it as "no filter", so it must
    /// never collide with a real role, champion, queue, result or category value.
    /// </summary>
    private const string All = "*";

    public MatchHistoryWindow(IChampionRepository champions)
    {
        // Sorted champion names feed the favourite picker and are the only names OnAddFavorite
        // accepts.
        _championNames = [.. champions.GetAllChampions()
            .Select(value => value.Name).Order()];
        // The account history service is handed the same store instance this window reads, so the
        // reset it performs is what LoadHistoryAsync later reloads.
        _accountHistory = new(champions, _store);
        InitializeComponent();
        ApplyLabels();
        // Loading waits for the Loaded event; ApplyFilter also returns an empty view while the
        // window is not yet loaded.
        Loaded += async (_, _) => await LoadHistoryAsync();
    }

    private void ApplyLabels()
    {
        Heading.Text = Strings.T("history.heading");
        FiltersLabel.Text = Strings.T("history.filters");
        DateColumn.Header = Strings.T("history.date");
        ResultColumn.Header = Strings.T("history.result");
        ChampionColumn.Header = Strings.T("history.champion");
        RoleColumn.Header = Strings.T("history.role");
        QueueColumn.Header = Strings.T("history.queue");
        VisionColumn.Header = Strings.T("history.vision");
        CsTrendHeading.Text = Strings.T("history.trend.cs"); VisionTrendHeading.Text = Strings.T("history.trend.vision");
        KpTrendHeading.Text = Strings.T("history.trend.kp"); DeathsTrendHeading.Text = Strings.T("history.trend.deaths");
        RankedTrendHeading.Text = Strings.T("history.trend.rankedEmpty");
        ChampionPoolHeading.Text = Strings.T("history.pool.heading");
        ResetFiltersButton.Content = Strings.T("history.resetFilters");
        ResetHistoryButton.Content = Strings.T("history.resetHistory");
        FavoritesHeading.Text = Strings.T("history.favorites"); AddFavoriteButton.Content = Strings.T("history.favoriteAdd");
        System.Windows.Automation.AutomationProperties.SetName(ResetHistoryButton, Strings.T("history.resetHistory"));
        System.Windows.Automation.AutomationProperties.SetName(RoleFilter, Strings.T("history.filter.role"));
        System.Windows.Automation.AutomationProperties.SetName(ChampionFilter, Strings.T("history.filter.champion"));
        System.Windows.Automation.AutomationProperties.SetName(QueueFilter, Strings.T("history.filter.queue"));
        System.Windows.Automation.AutomationProperties.SetName(ResultFilter, Strings.T("history.filter.result"));
        System.Windows.Automation.AutomationProperties.SetName(CsTrend, Strings.T("history.trend.cs"));
        System.Windows.Automation.AutomationProperties.SetName(VisionTrend, Strings.T("history.trend.vision"));
        System.Windows.Automation.AutomationProperties.SetName(KpTrend, Strings.T("history.trend.kp"));
        System.Windows.Automation.AutomationProperties.SetName(DeathsTrend, Strings.T("history.trend.deaths"));
        System.Windows.Automation.AutomationProperties.SetName(RankedTrend, Strings.T("history.trend.rankedLabel"));
    }

    /// <summary>
    /// Called with syncAccount false after a reset so only local data is re-read and the account
    /// header keeps its last text.
    /// </summary>
    private async Task LoadHistoryAsync(bool syncAccount = true)
    {
        if (syncAccount)
        {
            try
            {
                // A null account means no client data was available, which shows the offline and
                // start-client messages instead of identity and rank.
                var account = await _accountHistory.RefreshAsync(CancellationToken.None);
                AccountIdentityText.Text = account is null ? Strings.T("history.accountOffline")
                    : Strings.T("history.accountIdentity", account.RiotId, account.Level);
                // An empty rank string is shown as the localized unranked label rather than left
                // blank.
                AccountRankText.Text = account is null ? Strings.T("history.accountStartClient")
                    : Strings.T("history.accountRank", account.Rank.Length > 0 ? account.Rank : Strings.T("history.unranked"),
                        account.LeaguePoints, account.Wins, account.Losses);
            }
            catch (Exception exception) when (exception is GalriVo.LeagueClient.LeagueClientException or IOException)
            {
                AccountIdentityText.Text = Strings.T("history.accountOffline");
                AccountRankText.Text = Strings.T("history.accountReadError");
            }
        }
        var values = await _store.LoadAsync(CancellationToken.None);
        // Reports are kept newest first, which fixes the grid order and the order handed to the
        // analyzers.
        _reports = [.. values.OrderByDescending(value => value.CompletedAt)];
        // Rebuilding the option lists resets every filter to the sentinel, so a reload always
        // starts unfiltered.
        SetOptions(RoleFilter, _reports.Select(value => value.Role));
        SetOptions(ChampionFilter, _reports.Select(value => value.ChampionName));
        // The unknown-queue label must be produced the same way here and in ApplyFilter, otherwise
        // selecting it would match nothing.
        SetOptions(QueueFilter, _reports.Select(value => value.QueueName.Length > 0 ? value.QueueName : Strings.T("history.unknownQueue")));
        // Result options are fixed codes compared against each report's Result, not values
        // gathered from the reports.
        ResultFilter.ItemsSource = new[] { All, "WIN", "LOSS", "UNKNOWN" };
        ResultFilter.SelectedIndex = 0;
        SetOptions(CategoryFilter, _reports.Select(value => CategoryLabel(value.QueueId, value.QueueName)));
        FavoriteRole.ItemsSource = new[] { "TOP", "JUNGLE", "MID", "ADC", "SUPPORT" };
        // Falls back to the first role when nothing is selected.
        FavoriteRole.SelectedIndex = FavoriteRole.SelectedIndex < 0 ? 0 : FavoriteRole.SelectedIndex;
        FavoriteChampion.ItemsSource = _championNames;
        await RefreshFavoritesAsync();
        ApplyFilter();
    }

    /// <summary>
    /// Drops empty strings, removes case-insensitive duplicates and sorts; for example "MID", "Mid"
    /// and "" yield the list "*", "MID".
    /// </summary>
    private static void SetOptions(ComboBox box, IEnumerable<string> values)
    {
        box.ItemsSource = new[] { All }.Concat(values.Where(value => value.Length > 0).Distinct(StringComparer.OrdinalIgnoreCase).Order()).ToList();
        box.SelectedIndex = 0;
    }

    private void OnFilterChanged(object sender, SelectionChangedEventArgs e) => ApplyFilter();

    private void OnResetFilters(object sender, RoutedEventArgs e)
    {
        RoleFilter.SelectedIndex = 0; ChampionFilter.SelectedIndex = 0; QueueFilter.SelectedIndex = 0; ResultFilter.SelectedIndex = 0; CategoryFilter.SelectedIndex = 0;
        ApplyFilter();
    }

    /// <summary>
    /// Does nothing unless the typed name, once trimmed, matches a known champion ignoring case and
    /// a role is selected; the trimmed text is stored as typed.
    /// </summary>
    private async void OnAddFavorite(object sender, RoutedEventArgs e)
    {
        var champion = FavoriteChampion.Text.Trim();
        if (!_championNames.Contains(champion, StringComparer.OrdinalIgnoreCase) || FavoriteRole.SelectedItem is not string role)
            return;
        await _favoriteStore.SetAsync(champion, role, true, CancellationToken.None);
        FavoriteChampion.Text = string.Empty;
        await RefreshFavoritesAsync();
    }

    private async void OnRemoveFavorite(object sender, RoutedEventArgs e)
    {
        // The tag is "champion|role" as built in RefreshFavoritesAsync; splitting into at most two
        // parts keeps any later '|' inside the role part.
        if (sender is not Button { Tag: string value } || value.Split('|', 2) is not { Length: 2 } parts)
            return;
        await _favoriteStore.SetAsync(parts[0], parts[1], false, CancellationToken.None);
        await RefreshFavoritesAsync();
    }

    private async Task RefreshFavoritesAsync()
    {
        // Rows are sorted by role and then champion. The label is display text, while the key
        // carries the pair OnRemoveFavorite needs to unset the favourite.
        FavoritesList.ItemsSource = (await _favoriteStore.LoadAsync(CancellationToken.None))
            .OrderBy(value => value.Role).ThenBy(value => value.ChampionName)
            .Select(value => new FavoriteRow(value.Role + ": " + value.ChampionName + " ×", value.ChampionName + "|" + value.Role))
            .ToList();
    }

    private async void OnResetHistory(object sender, RoutedEventArgs e)
    {
        // The default button is No, so dismissing the prompt leaves the history untouched.
        if (MessageBox.Show(this, Strings.T("history.resetHistoryConfirm"), Strings.T("history.resetHistoryTitle"),
            MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No) != MessageBoxResult.Yes)
            return;
        // The button stays disabled for the whole reset and reload, and the finally block
        // re-enables it even when the reset fails.
        ResetHistoryButton.IsEnabled = false;
        try
        {
            await _accountHistory.ResetAsync(CancellationToken.None);
            await LoadHistoryAsync(syncAccount: false);
            MessageBox.Show(this, Strings.T("history.resetHistoryDone"), Strings.T("history.resetHistoryTitle"),
                MessageBoxButton.OK, MessageBoxImage.Information);
        }
        catch (IOException)
        {
            MessageBox.Show(this, Strings.T("history.resetHistoryError"), Strings.T("history.resetHistoryTitle"),
                MessageBoxButton.OK, MessageBoxImage.Error);
        }
        finally { ResetHistoryButton.IsEnabled = true; }
    }

    private void ApplyFilter()
    {
        // Also resets the trend fields and redraws, so charts from an earlier non-empty load are
        // cleared rather than left on screen.
        if (!IsLoaded || _reports.Count == 0)
        {
            HistoryGrid.ItemsSource = Array.Empty<HistoryRow>();
            SummaryText.Text = Strings.T("history.empty");
            ChampionPoolText.Text = Strings.T("history.pool.empty");
            RankedTrendHeading.Text = Strings.T("history.trend.rankedEmpty");
            _trends = new(
                Array.Empty<PostGameTrendPoint>(),
                Array.Empty<PostGameTrendPoint>(),
                Array.Empty<PostGameTrendPoint>(),
                Array.Empty<PostGameTrendPoint>());
            _rankedProgression = new(Array.Empty<PostGameTrendPoint>(), string.Empty, string.Empty, 0, 0);
            DrawCharts();
            return;
        }
        // All five filters must match; each comparison ignores case, and the sentinel or an empty
        // selection matches everything.
        var filtered = _reports.Where(value => Matches(RoleFilter, value.Role) && Matches(ChampionFilter, value.ChampionName)
            && Matches(QueueFilter, value.QueueName.Length > 0 ? value.QueueName : Strings.T("history.unknownQueue"))
            && Matches(CategoryFilter, CategoryLabel(value.QueueId, value.QueueName))
            && Matches(ResultFilter, value.Result)).ToList();
        // Rows hold preformatted strings in the current culture. The result label key is built
        // from the lower-cased Result code.
        HistoryGrid.ItemsSource = filtered.Select(value => new HistoryRow(
            value.CompletedAt.LocalDateTime.ToString("g", CultureInfo.CurrentCulture),
            Strings.T("postgame.result." + value.Result.ToLowerInvariant()), value.ChampionName, value.Role,
            value.QueueName.Length > 0 ? value.QueueName : Strings.T("history.unknownQueue"),
            value.Kills + "/" + value.Deaths + "/" + value.Assists,
            value.CsPerMinute.ToString("0.0", CultureInfo.CurrentCulture),
            value.KillParticipation.ToString("0", CultureInfo.CurrentCulture) + "%",
            value.VisionPerMinute.ToString("0.0", CultureInfo.CurrentCulture))).ToList();
        var wins = filtered.Count(value => value.Result == "WIN");
        // The win rate counts only WIN and LOSS, so UNKNOWN results are left out: 3 wins, 1 loss
        // and 2 unknown give 75%. It is 0 when no result is known.
        var known = filtered.Count(value => value.Result is "WIN" or "LOSS");
        // The averages are only evaluated when at least one report passed the filter, since
        // Average on an empty sequence would throw.
        SummaryText.Text = filtered.Count == 0 ? Strings.T("history.noResults") : Strings.T(
            "history.summary", filtered.Count, known == 0 ? 0 : wins * 100.0 / known,
            filtered.Average(value => value.CsPerMinute), filtered.Average(value => value.KillParticipation));
        // The analyzers receive the already filtered list, so the charts, ranked heading and
        // champion pool follow the current filters.
        _trends = _trendAnalyzer.Analyze(filtered, 20);
        _rankedProgression = _rankedProgressionAnalyzer.Analyze(filtered, 30);
        var pool = _championPoolAnalyzer.Analyze(filtered, 3);
        ChampionPoolText.Text = pool.Count == 0 ? Strings.T("history.pool.empty")
            : string.Join(Environment.NewLine, pool.Select(value => Strings.T("history.pool.line",
                value.ChampionName, value.PrimaryRole, value.Games, value.WinRate, value.AverageKda,
                value.AverageCsPerMinute)));
        RankedTrendHeading.Text = _rankedProgression.Points.Count == 0
            ? Strings.T("history.trend.rankedEmpty")
            : Strings.T("history.trend.ranked", _rankedProgression.CurrentTier, _rankedProgression.CurrentDivision,
                _rankedProgression.CurrentLeaguePoints, Signed(_rankedProgression.NetLadderPoints));
        DrawCharts();
    }

    /// <summary>
    /// Redraws on every resize because point positions are computed from the canvas's current size.
    /// </summary>
    private void OnChartSizeChanged(object sender, SizeChangedEventArgs e) => DrawCharts();

    private void DrawCharts()
    {
        DrawChart(CsTrend, _trends.CsPerMinute, false);
        DrawChart(VisionTrend, _trends.VisionPerMinute, false);
        DrawChart(KpTrend, _trends.KillParticipation, false);
        DrawChart(DeathsTrend, _trends.DeathsPerTenMinutes, true);
        DrawChart(RankedTrend, _rankedProgression.Points, false);
    }

    /// <summary>
    /// Rebuilds the canvas from scratch on every call. Nothing is drawn until layout has given the
    /// canvas a real size, because coordinates are scaled to ActualWidth and ActualHeight.
    /// </summary>
    private static void DrawChart(Canvas canvas, IReadOnlyList<PostGameTrendPoint> values,
        bool lowerIsBetter)
    {
        canvas.Children.Clear();
        if (values.Count == 0 || canvas.ActualWidth <= 1 || canvas.ActualHeight <= 1)
            return;
        var width = canvas.ActualWidth;
        var height = canvas.ActualHeight;
        var min = values.Min(value => value.Value);
        var max = values.Max(value => value.Value);
        // The floor of 0.01 stops a division by zero when every value is equal; such a series then
        // sits on the bottom margin line.
        var range = Math.Max(0.01, max - min);
        // Points are spread evenly across the width, and a single point is centred. Y keeps a
        // 4-pixel margin top and bottom: with height 100, min 2 and max 6, the value 6 lands at 4
        // and the value 2 at 96.
        PointCollection points = new(values.Select((value, index) => new System.Windows.Point(
            values.Count == 1 ? width / 2 : index * width / (values.Count - 1),
            height - (value.Value - min) / range * (height - 8) - 4)));
        // Series where higher is better always take the first colour. For lower-is-better series
        // the colour depends on whether the last value is at or below the first.
        var improving = !lowerIsBetter || values[^1].Value <= values[0].Value;
        var color = (Color)ColorConverter.ConvertFromString(improving ? "#58D6D9" : "#E0765C");
        canvas.Children.Add(new System.Windows.Shapes.Polyline { Points = points, Stroke = new SolidColorBrush(color), StrokeThickness = 2.5 });
        for (var index = 0; index < points.Count; index++)
        {
            var point = points[index];
            var value = values[index];
            // Markers are focusable and carry a date and value tooltip, which is also used as
            // their automation name so each point can be read out.
            var marker = new System.Windows.Shapes.Ellipse
            {
                Width = 9, Height = 9, Fill = new SolidColorBrush(color), Focusable = true,
                ToolTip = value.CompletedAt.LocalDateTime.ToString("g", CultureInfo.CurrentCulture)
                    + " - " + value.Value.ToString("0.##", CultureInfo.CurrentCulture)
            };
            System.Windows.Automation.AutomationProperties.SetName(marker, marker.ToolTip!.ToString());
            // Offsetting by half of the 9-pixel size centres each marker on its point.
            Canvas.SetLeft(marker, point.X - 4.5);
            Canvas.SetTop(marker, point.Y - 4.5);
            canvas.Children.Add(marker);
        }
        // The max and min labels pin the top and bottom of the scaled range to the left edge and
        // ignore hit testing so they do not block the markers.
        var maxText = new TextBlock
        {
            Text = max.ToString("0.##", CultureInfo.CurrentCulture),
            FontSize = 9,
            Foreground = Brushes.LightGray,
            IsHitTestVisible = false
        };
        var minText = new TextBlock
        {
            Text = min.ToString("0.##", CultureInfo.CurrentCulture),
            FontSize = 9,
            Foreground = Brushes.LightGray,
            IsHitTestVisible = false
        };
        Canvas.SetLeft(maxText, 2);
        Canvas.SetTop(maxText, 0);
        canvas.Children.Add(maxText);
        Canvas.SetLeft(minText, 2);
        Canvas.SetBottom(minText, 0);
        canvas.Children.Add(minText);
    }

    private static bool Matches(ComboBox filter, string value)
        => filter.SelectedItem is not string selected || selected == All || selected.Equals(value, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Shows an explicit plus sign for gains, for example 12 gives "+12", -5 gives "-5" and 0 gives
    /// "0".
    /// </summary>
    private static string Signed(double value) => value.ToString("+0;-0;0", CultureInfo.CurrentCulture);

    /// <summary>
    /// The category code from the account history service is lower-cased to form the localization
    /// key, so options and matching use the same translated label.
    /// </summary>
    private static string CategoryLabel(int queueId, string queueName)
        =>
            Strings.T("history.category." + LeagueAccountHistoryService.QueueCategory(queueId, queueName).ToLowerInvariant());

    /// <summary>
    /// Display-only row for the grid; every column is an already formatted string.
    /// </summary>
    private sealed record HistoryRow(string Date, string Result, string Champion, string Role, string Queue, string Kda, string Cs, string Kp, string Vision);

    private sealed record FavoriteRow(string Label, string Key);
}
