/*
 * Smooths successive role resolutions over a sliding window of at most windowSize entries, never
 * fewer than one. Positions published by a client reset the window. Other results are added only
 * if they name one of the five roles, and the role with the highest summed confidence wins.
 */
namespace GalriVo.Core.CoachSuite;

public sealed class RoleStabilizer
{
    private readonly Queue<RoleResolution> _values;
    private readonly int _windowSize;

    public RoleStabilizer(int windowSize = 5)
    {
        _values = new Queue<RoleResolution>(Math.Max(1, windowSize));
        _windowSize = Math.Max(1, windowSize);
    }

    public string? LastRole => _values.Count == 0 ? null : _values.Last().Role;

    public void Reset()
    {
        _values.Clear();
    }

    public RoleResolution Update(RoleResolution resolution)
    {
        // Client-published positions count as authoritative, so older guesses are dropped and the
        // result passes through unchanged.
        if (resolution.Source is "client-assigned-position" or "live-client-position")
        {
            _values.Clear();
            _values.Enqueue(resolution);
            return resolution;
        }

        if (ExpectedRole(resolution.Role))
        {
            _values.Enqueue(resolution);
            while (_values.Count > _windowSize)
            {
                _values.Dequeue();
            }
        }

        if (_values.Count == 0)
        {
            return resolution;
        }

        // Each entry counts at least 0.05. With MID 0.32, TOP 0.58 and an incoming TOP 0.58, TOP
        // sums to 1.16 out of 1.48, so the result is TOP at max(0.58, 0.78) = 0.78. On a tie, the
        // role seen first in the window wins.
        var best = _values
            .GroupBy(value => value.Role)
            .Select(group => (Role: group.Key, Confidence: group.Sum(value => Math.Max(0.05, value.Confidence))))
            .OrderByDescending(value => value.Confidence)
            .First();
        var total = _values.Sum(value => Math.Max(0.05, value.Confidence));
        return new RoleResolution(
            best.Role,
            Math.Min(1.0, Math.Max(resolution.Confidence, best.Confidence / total)),
            "stabilized-role",
            [.. resolution.Reasons, $"Stabilizat din {_values.Count} observații."]);
    }

    private static bool ExpectedRole(string role) =>
        role is "TOP" or "JUNGLE" or "MID" or "ADC" or "SUPPORT";
}
