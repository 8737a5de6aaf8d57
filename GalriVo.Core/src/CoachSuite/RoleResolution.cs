/*
 * Holds a resolved role with its confidence, source and reasons, exposing null reasons as an empty
 * list.
 */
namespace GalriVo.Core.CoachSuite;

public sealed record RoleResolution(
    string Role,
    double Confidence,
    string Source,
    IReadOnlyList<string>? Reasons = null)
{
    public IReadOnlyList<string> Reasons { get; init; } = Reasons ?? [];
}
