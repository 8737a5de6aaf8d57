namespace GalriVo.Core.CoachSuite;

/// <summary>
/// A practical recall cue.
/// </summary>
public sealed record RecallStep(int MinimumGold, int? MaximumGold, string Priority, string Reason)
{
    /// <summary>
    /// An open-ended step reads "800+", a bounded one "800–1200".
    /// </summary>
    public string Band => MaximumGold is { } maximum ? $"{MinimumGold}–{maximum}" : $"{MinimumGold}+";
}
