/*
 * Defines bindable view-model types for draft player slots, need bars and recommendation rows. The
 * CommunityToolkit source generator turns each [ObservableProperty] field into a property that
 * raises change notification. Recommendation rows also derive four clamped score groups from an
 * attached ScoreBreakdown.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using GalriVo.Core.Localization;

namespace GalriVo.App.ViewModels
{
    public sealed partial class PlayerSlotViewModel : ObservableObject
    {
        /// <summary>
        /// Read from Strings on each get, so the marker reflects the current lookup.
        /// </summary>
        public string LocalPlayerMarkerText => Strings.T("mainWindow.localPlayerMarker");
        [ObservableProperty] private string _role = "";
        /// <summary>
        /// A new slot starts with the localized empty-slot text, evaluated once at construction.
        /// </summary>
        [ObservableProperty] private string _championName = Strings.T("mainWindow.emptySlot");
        [ObservableProperty] private bool _isLocalPlayer;
    }

    public sealed partial class NeedBarViewModel : ObservableObject
    {
        [ObservableProperty] private string _label = "";
        [ObservableProperty] private double _value;
    }

    public sealed partial class RecommendationRowViewModel : ObservableObject
    {
        [ObservableProperty] private int _rank;
        [ObservableProperty] private string _championName = "";
        [ObservableProperty] private double _score;
        [ObservableProperty] private string _reasonsText = "";
        [ObservableProperty] private string _warningsText = "";
        [ObservableProperty] private bool _hasWarnings;
        [ObservableProperty] private string _scoreBreakdownText = "";
        [ObservableProperty] private string _iconUrl = "";
        [ObservableProperty] private bool _hasIcon;
        /// <summary>
        /// Set only at initialization, so the derived scores below are computed from a fixed
        /// breakdown and have no change notification of their own.
        /// </summary>
        public GalriVo.Core.Scoring.ScoreBreakdown Breakdown { get; init; } = new();
        /// <summary>
        /// Negative totals are clamped to zero. For example, Need 3, Synergy -5 and Teamfight 1 sum
        /// to -1, which gives 0.
        /// </summary>
        public double TeamScore => Math.Max(0, Breakdown.Need + Breakdown.Synergy + Breakdown.Teamfight);
        public double EnemyScore => Math.Max(0, Breakdown.Counter + Breakdown.AntiAd + Breakdown.AntiAp + Breakdown.AntiTank);
        public double MetaScore => Math.Max(0, Breakdown.PatchMeta);
        public double PenaltyScore => Math.Max(0, Breakdown.Penalties);
    }
}
