/*
 * Neutral outcome for a situational check: allowed, with no bonus or penalty, and any null message
 * list replaced by an empty one.
 */
namespace GalriVo.Core.ItemEngine;

public sealed record SituationalDecision(
    bool Allowed = true,
    double Bonus = 0,
    double Penalty = 0,
    IReadOnlyList<string>? Reasons = null,
    IReadOnlyList<string>? Warnings = null)
{
    public IReadOnlyList<string> Reasons { get; init; } = Reasons ?? Array.Empty<string>();
    public IReadOnlyList<string> Warnings { get; init; } = Warnings ?? Array.Empty<string>();
}
