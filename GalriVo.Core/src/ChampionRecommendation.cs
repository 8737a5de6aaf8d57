using GalriVo.Core.Models;
using GalriVo.Core.Scoring;

namespace GalriVo.Core;

/// <summary>One ranked draft candidate, as ChampionRecommender scores it.</summary>
public sealed class ChampionRecommendation
{
    public required ChampionProfile Champion { get; init; }
    /// <summary>0–100.</summary>
    public required double Score { get; init; }
    public required ScoreBreakdown Breakdown { get; init; }
    /// <summary>
    /// Reasons and Warnings start as empty arrays, so readers can enumerate them without a null
    /// check when the initializer leaves them out.
    /// </summary>
    public IReadOnlyList<string> Reasons { get; init; } = Array.Empty<string>();
    public IReadOnlyList<string> Warnings { get; init; } = Array.Empty<string>();
    /// <summary>0–1.</summary>
    public double Confidence { get; init; }
    public string PatchVersion { get; init; } = "";
    public bool MetaAvailable { get; init; }
    public string ConfidenceTier { get; init; } = "";
}
