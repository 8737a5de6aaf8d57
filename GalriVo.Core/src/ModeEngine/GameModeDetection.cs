namespace GalriVo.Core.ModeEngine;

/// <summary>Result of detecting which game variant is being played, with its confidence.</summary>
public sealed record GameModeDetection(
    GameVariant Variant,
    double Confidence,
    IReadOnlyList<string> Reasons,
    int? QueueId = null,
    int? MapId = null,
    bool FallbackUsed = false,
    bool OverrideUsed = false)
{
    public string DisplayName => GameVariantExtensions.DisplayName(Variant);

    /// <summary>
    /// Clamped to 0..100, so a confidence of 0.876 gives 88 and 1.2 gives 100.
    /// </summary>
    public int ConfidencePercent => Math.Max(0, Math.Min(100, (int)Math.Round(Confidence * 100)));

    public string CompactLabel => FallbackUsed ? DisplayName + " (fallback)" : DisplayName;
}
