/*
 * Fills a post-game report window from one PostGameReport, entirely in the constructor. Each label
 * gets localized text from Localization.Strings.T, built from a key and the report's values.
 * Optional parts such as tag line, queue, patch, rank, icon, goal and comparison each have a
 * fallback or are left out when empty. Two static helpers format the bullet lists and the signed
 * comparison deltas, and two close paths exist: the Continue button and a public ForceClose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using GalriVo.Core.CoachSuite;
using Localization = GalriVo.Core.Localization;

namespace GalriVo.App
{
    public partial class PostGameReportWindow : Window
    {
        public PostGameReportWindow(PostGameReport report)
        {
            InitializeComponent();
            Heading.Text = Localization.Strings.T("postgame.heading");
            CombatHeading.Text = Localization.Strings.T("postgame.combat");
            EconomyHeading.Text = Localization.Strings.T("postgame.economy");
            ContinueButton.Content = Localization.Strings.T("postgame.continue");
            // Shows "GameName#TagLine" when a game name exists, for example "Name" and "Tag" give
            // "Name#Tag". A missing tag line drops the "#". Without a game name, DisplayName is
            // used.
            var account = report.GameName.Length > 0
                ? report.GameName + (report.TagLine.Length > 0 ? "#" + report.TagLine : "")
                : report.DisplayName;
            AccountIdentity.Text = Localization.Strings.T("postgame.account",
                account.Length > 0 ? account : Localization.Strings.T("postgame.unknownAccount"), report.SummonerLevel);
            MatchIdentity.Text = report.ChampionName + " · " + report.Role;
            MatchDetail.Text = Localization.Strings.T("postgame.detail",
                TimeSpan.FromSeconds(report.DurationSeconds).ToString(@"hh\:mm\:ss"),
                report.CompletedAt.LocalDateTime) +
                (report.QueueName.Length > 0 ? " · " + report.QueueName : "") +
                (report.PatchVersion.Length > 0 ? " · " + Localization.Strings.T("postgame.patch", report.PatchVersion) : "");
            // The key comes from the lowercased result, so "Win" looks up "postgame.result.win".
            ResultBadge.Text = Localization.Strings.T("postgame.result." + report.Result.ToLowerInvariant());
            RankText.Text = report.Tier.Length > 0
                ? Localization.Strings.T("postgame.rank", report.Tier, report.Division,
                    report.LeaguePoints, report.Wins, report.Losses)
                : Localization.Strings.T("postgame.unranked");
            DataSourceText.Text = Localization.Strings.T(report.OfficialData
                ? "postgame.officialData" : "postgame.localData");
            // The icon is requested only for a positive icon id and a patch with at least three
            // dot-separated parts. "a.b.c" passes and "a.b" does not. Otherwise the image keeps
            // its default source.
            if (report.ProfileIconId > 0 && report.PatchVersion.Split('.').Length >= 3)
            {
                // The patch string is URL-escaped before it is put into the CDN path.
                var iconUrl = $"https://ddragon.leagueoflegends.com/cdn/{Uri.EscapeDataString(report.PatchVersion)}/img/profileicon/{report.ProfileIconId}.png";
                ProfileIcon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(iconUrl));
            }
            KdaMetric.Text = Localization.Strings.T("postgame.kda", report.Kills, report.Deaths, report.Assists);
            KillParticipationMetric.Text = Localization.Strings.T("postgame.killParticipation", report.KillParticipation);
            DeathsMetric.Text = Localization.Strings.T("postgame.deathsPerTen", report.DeathsPerTenMinutes);
            CsMetric.Text = Localization.Strings.T("postgame.cs", report.CreepScore);
            CsPerMinuteMetric.Text = Localization.Strings.T("postgame.csPerMinute", report.CsPerMinute);
            VisionMetric.Text = Localization.Strings.T("postgame.visionPerMinute", report.VisionPerMinute);
            StrengthsHeading.Text = Localization.Strings.T("postgameCoach.ui.strengths");
            ImprovementsHeading.Text = Localization.Strings.T("postgameCoach.ui.improvements");
            MomentsHeading.Text = Localization.Strings.T("postgameCoach.ui.moments");
            GoalHeading.Text = Localization.Strings.T("postgameCoach.ui.goal");
            ComparisonHeading.Text = Localization.Strings.T("postgameCompare.ui.heading");
            StrengthsText.Text = Bullets(report.Strengths);
            ImprovementsText.Text = Bullets(report.Improvements);
            MomentsText.Text = Bullets(report.KeyMoments);
            // With no NextGoal the goal text is left empty rather than showing a template.
            GoalText.Text = report.NextGoal is null ? ""
                : Localization.Strings.T("postgameCoach.ui.goalDetail", report.NextGoal.Title, report.NextGoal.Baseline, report.NextGoal.Target);

            var comparison = report.Comparison;
            // Without comparison data the context shows the no-history message, and the delta text
            // is cleared.
            if (comparison is null)
            {
                ComparisonContext.Text = Localization.Strings.T("postgameCompare.noHistory");
                ComparisonText.Text = "";
            }
            else
            {
                ComparisonContext.Text = Localization.Strings.T("postgameCompare.context",
                    comparison.SampleSize,
                    Localization.Strings.T("postgameCompare.scope." + comparison.Scope),
                    comparison.WinRate);
                // Four delta lines, CS, vision, kill participation and deaths, are joined with
                // newlines, each shown with an explicit sign.
                ComparisonText.Text = string.Join(Environment.NewLine, [
                    Localization.Strings.T("postgameCompare.cs", Signed(comparison.CsPerMinuteDelta)),
                    Localization.Strings.T("postgameCompare.vision", Signed(comparison.VisionPerMinuteDelta)),
                    Localization.Strings.T("postgameCompare.kp", Signed(comparison.KillParticipationDelta)),
                    Localization.Strings.T("postgameCompare.deaths", Signed(comparison.DeathsPerTenMinutesDelta))
                ]);
            }
        }

        private static string Bullets(IReadOnlyList<string> values)
        {
            // A null list is treated as empty and yields an empty string. Otherwise each item is
            // prefixed with "• " on its own line.
            return string.Join(Environment.NewLine, (values ?? Array.Empty<string>()).Select(value => "• " + value));
        }

        /// <summary>
        /// The three format sections give an explicit sign: 1.24 becomes "+1.2", -0.5 becomes
        /// "-0.5", and 0 becomes "0.0".
        /// </summary>
        private static string Signed(double value) => value.ToString("+0.0;-0.0;0.0");

        private void OnContinue(object sender, RoutedEventArgs e) => Close();

        /// <summary>
        /// Lets code outside the window close it the same way the Continue button does.
        /// </summary>
        public void ForceClose() => Close();
    }
}
