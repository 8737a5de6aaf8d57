/*
 * Records one recommendation run and can dump it as JSON. The diagnostics object is built from the
 * run's inputs, collects rejected items through Reject and the final ranking through Finalize.
 * ToDiagnosticsObject turns all of it into an anonymous shape with enum labels and rounded
 * numbers. RecommendationDebugWriter serializes that shape to a file when it is enabled, and skips
 * any write whose text matches the last one it wrote.
 */
using System.Text.Json;

namespace GalriVo.Core.ItemEngine;

public sealed class RecommendationDiagnostics
{
    public RecommendationDiagnostics(
        string championName,
        string position,
        ChampionArchetype archetype,
        BuildFamily buildFamily,
        string familyReason,
        BuildStage stage,
        ThreatAnalysis threats,
        IReadOnlyList<DetectedProblem> problems)
    {
        this.championName = championName;
        this.position = position;
        this.archetype = archetype;
        this.buildFamily = buildFamily;
        this.familyReason = familyReason;
        this.stage = stage;
        this.threats = threats;
        this.problems = problems;
        // Both collections start empty, so ToDiagnosticsObject works even if Reject or Finalize is
        // never called.
        _rejected = [];
        _ranked = Array.Empty<ItemRecommendation>();
    }

    private readonly string championName;
    private readonly string position;
    private readonly ChampionArchetype archetype;
    private readonly BuildFamily buildFamily;
    private readonly string familyReason;
    private readonly BuildStage stage;
    private readonly ThreatAnalysis threats;
    private readonly IReadOnlyList<DetectedProblem> problems;
    private readonly List<(string Name, string Reason)> _rejected;
    private IReadOnlyList<ItemRecommendation> _ranked;

    public void Reject(string itemName, string reason)
    {
        // Rejections are capped at 80 and later calls are silently dropped, so the dump lists the
        // first 80 rejected items in call order.
        if (_rejected.Count >= 80)
        {
            return;
        }

        _rejected.Add((itemName, reason));
    }

    /// <summary>
    /// This replaces the list rather than appending to it, so only the last Finalize call appears
    /// in the dump.
    /// </summary>
    public void Finalize(IReadOnlyList<ItemRecommendation> recommendations) => _ranked = recommendations;

    /// <summary>
    /// Shares and severities are rounded to 4 decimals and scores to 2, so 0.123456 becomes 0.1235
    /// and runs that differ only by tiny amounts serialize identically. The Select projections are
    /// lazy, so the lists are read when the result is serialized, not when it is built.
    /// </summary>
    public object ToDiagnosticsObject() => new
    {
        championName,
        position,
        archetype = EnumLabels.Label(archetype),
        buildFamily = EnumLabels.Label(buildFamily),
        familyReason,
        stage = EnumLabels.Label(stage),
        threats = new
        {
            physicalShare = Math.Round(threats.PhysicalShare, 4),
            magicShare = Math.Round(threats.MagicShare, 4),
            healingThreat = Math.Round(threats.HealingThreat, 4),
            criticalStrikeThreat = Math.Round(threats.CriticalStrikeThreat, 4),
            attackSpeedThreat = Math.Round(threats.AttackSpeedThreat, 4),
            frontlineThreat = Math.Round(threats.FrontlineThreat, 4),
            burstThreat = Math.Round(threats.BurstThreat, 4),
            crowdControlThreat = Math.Round(threats.CrowdControlThreat, 4),
            mostDangerousEnemy = threats.MostDangerousEnemy,
            mostDangerousScore = Math.Round(threats.MostDangerousScore, 4)
        },
        problems = problems.Select(p => new
        {
            type = EnumLabels.Label(p.ProblemType),
            severity = Math.Round(p.Severity, 4),
            reason = p.Reason
        }),
        ranked = _ranked.Select(r => new
        {
            name = r.Name,
            score = Math.Round(r.Score, 2),
            buildFamily = r.BuildFamily is null ? null : EnumLabels.Label(r.BuildFamily.Value),
            reasons = r.Reasons,
            warnings = r.Warnings
        }),
        rejected = _rejected.Select(r => new { item = r.Name, reason = r.Reason })
    };
}

public sealed class RecommendationDebugWriter
{
    public RecommendationDebugWriter(string? path = null, bool? enabled = null)
    {
        _path = path ?? Path.Combine("logs", "item_engine_debug.json");
        // Without an explicit flag, writing is on only when the environment variable is 1, true,
        // yes or on, ignoring case and surrounding spaces; an unset variable disables it. The
        // default path is relative and resolves against the process's current directory.
        _enabled = enabled ?? IsTruthy(Environment.GetEnvironmentVariable("GALRIVO_DEBUG_RECOMMENDATIONS"));
    }

    private readonly string _path;
    private readonly bool _enabled;
    private string? _lastPayload;

    public void Write(RecommendationDiagnostics? diagnostics)
    {
        if (!_enabled || diagnostics is null)
        {
            return;
        }

        var payload = JsonSerializer.Serialize(diagnostics.ToDiagnosticsObject(), new JsonSerializerOptions { WriteIndented = true });
        // Text identical to the last successful write is already in the file, so the disk write is
        // skipped.
        if (payload == _lastPayload)
        {
            return;
        }

        try
        {
            // A bare file name gives an empty directory, and then no folder is created.
            var directory = Path.GetDirectoryName(_path);
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // Each write overwrites the file, so it holds only the latest run. _lastPayload is set
            // only after a successful write, so after an IOException the same payload is tried
            // again on the next call.
            File.WriteAllText(_path, payload);
            _lastPayload = payload;
        }
        catch (IOException)
        {
        }
    }

    private static bool IsTruthy(string? value) =>
        value is not null && (value.Trim().ToLowerInvariant() is "1" or "true" or "yes" or "on");
}
