/*
 * Adds knowledge-base points for a candidate champion from the current allies (SynergyScore) and
 * enemies (CounterScore). Both fall back to KnowledgeBase.Default when no knowledge base is
 * passed. ScoreResult collects points, reasons and warnings, and NeedScore fills it too.
 */
using GalriVo.Core.Knowledge;
using GalriVo.Core.Models;

namespace GalriVo.Core.Scoring;

public sealed class ScoreResult
{
    public double Points { get; set; }
    public List<string> Reasons { get; } = new();
    public List<string> Warnings { get; } = new();
}

public static class SynergyScore
{
    public static ScoreResult Calculate(ChampionProfile profile, IReadOnlyList<string> allyNames, KnowledgeBase? knowledgeBase = null)
    {
        var kb = knowledgeBase ?? KnowledgeBase.Default;
        var result = new ScoreResult();
        foreach (var ally in allyNames)
        {
            // Synergies is indexed by ally first, then by candidate name. Allies without an entry
            // add nothing, and an ally named twice counts twice.
            if (!kb.Synergies.TryGetValue(ally, out var others)) continue;
            if (!others.TryGetValue(profile.Name, out var points)) continue;
            result.Points += points;
            result.Reasons.Add("Synergy with " + ally);
        }

        return result;
    }
}

public static class CounterScore
{
    public static ScoreResult Calculate(ChampionProfile profile, IReadOnlyList<string> enemyNames, KnowledgeBase? knowledgeBase = null)
    {
        var kb = knowledgeBase ?? KnowledgeBase.Default;
        var result = new ScoreResult();
        foreach (var enemy in enemyNames)
        {
            // Counters is indexed by enemy first, so points are added once for each listed enemy
            // this candidate is recorded against.
            if (!kb.Counters.TryGetValue(enemy, out var counters)) continue;
            if (!counters.TryGetValue(profile.Name, out var points)) continue;
            result.Points += points;
            result.Reasons.Add("Counters " + enemy);
        }

        return result;
    }
}
