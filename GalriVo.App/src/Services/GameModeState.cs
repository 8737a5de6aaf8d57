using GalriVo.Core.ModeEngine;
namespace GalriVo.App.Services;
public sealed class GameModeState
{
    /// <summary>
    /// Only a League Classic verdict at or above this confidence, with no fallback, switches the
    /// state; everything else maps to Modern.
    /// </summary>
    const double MinimumClassicConfidence = 0.98;

    public GameVariant Variant { get; private set; }
    public bool IsClassic => Variant == GameVariant.LeagueClassic;
    /// <summary>Any video/coaching the player sees must stop when this changes.</summary>
    public event Action? Changed;

    public void Apply(GameModeDetection detection)
    {
        // Any non-Classic verdict, or a doubtful Classic one, becomes Modern, so coaching stays
        // active unless Classic is certain.
        bool confident = detection.Variant == GameVariant.LeagueClassic && !detection.FallbackUsed
                         && detection.Confidence >= MinimumClassicConfidence;
        if (!confident && detection.Variant == GameVariant.LeagueClassic)
            Diagnostics.AppLog.Write($"GameModeState: ignoring low-confidence Classic verdict ({detection.Confidence:0.00}, fallback={detection.FallbackUsed}) — {string.Join("; ", detection.Reasons)}");
        Set(confident ? GameVariant.LeagueClassic : GameVariant.Modern);
    }

    public void Set(GameVariant variant)
    {
        // Repeated verdicts raise Changed only on an actual transition.
        if (variant == Variant) return;
        Variant = variant;
        Diagnostics.AppLog.Write($"GameModeState: now {Variant} — coaching {(IsClassic ? "suppressed" : "active")}.");
        Changed?.Invoke();
    }

    public void Reset() => Set(GameVariant.Modern);
}
