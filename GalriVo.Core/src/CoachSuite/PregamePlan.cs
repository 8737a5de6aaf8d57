/*
 * Holds a champion's pregame coaching data as immutable records and renders it as text; each
 * rendering builds one candidate line per section, leaves null for empty or switched-off sections,
 * drops null and whitespace-only entries, and joins the rest with Environment.NewLine.
 */
namespace GalriVo.Core.CoachSuite;

public sealed record PregamePlan(
    string ChampionName,
    string Role,
    string OpponentName,
    double RoleConfidence,
    IReadOnlyList<string> LanePlan,
    IReadOnlyList<string> MatchupWarnings,
    IReadOnlyList<ComboPlan> Combos,
    IReadOnlyList<PowerSpike> PowerSpikes,
    IReadOnlyList<RecallStep> Recalls,
    IReadOnlyList<BuildBranch> BuildBranches,
    IReadOnlyList<ConditionalOption> WinConditions,
    string GeneratedFrom = "pregame-static")
{
    /// <summary>
    /// The lane line needs one lane step and the win line needs a win condition with at least one
    /// option; with neither, the result is an empty string.
    /// </summary>
    public string CompactText => string.Join(Environment.NewLine, new[]
    {
        LanePlan.Count > 0 ? $"LANE · {LanePlan[0]}" : null,
        WinConditions.Count > 0 && WinConditions[0].Options.Count > 0 ? $"WIN COND · {WinConditions[0].Condition}: {WinConditions[0].Options.FirstOrDefault()}" : null
    }.Where(x => !string.IsNullOrWhiteSpace(x)));

    /// <summary>
    /// Each section shows only its first entry, except that five lane steps a to e render as "PLAN
    /// · a · b · c" and the win condition lists at most two options.
    /// </summary>
    public string FullText(bool showCombos = true, bool showPowerSpikes = true, bool showWinConditions = true) => string.Join(Environment.NewLine, new[]
    {
        LanePlan.Count > 0 ? $"PLAN · {string.Join(" · ", LanePlan.Take(3))}" : null,
        MatchupWarnings.Count > 0 ? $"ATENȚIE · {MatchupWarnings[0]}" : null,
        showCombos && Combos.Count > 0 ? $"COMBO · {Combos[0].Title}: {Combos[0].Sequence}" : null,
        showPowerSpikes && PowerSpikes.Count > 0 ? $"SPIKE · {PowerSpikes[0].Timing}: {PowerSpikes[0].Description}" : null,
        showWinConditions && WinConditions.Count > 0 ? $"WIN COND · {WinConditions[0].Condition}: {string.Join(" / ", WinConditions[0].Options.Take(2))}" : null
    }.Where(x => !string.IsNullOrWhiteSpace(x)));
}

public sealed record ComboPlan(string Title, string Sequence, string Purpose, string Caution = "");
public sealed record PowerSpike(string Timing, string Description);
public sealed record ConditionalOption(string Condition, IReadOnlyList<string> Options, string Avoid);
public sealed record BuildBranch(string Code, string Title, string Trigger, IReadOnlyList<string> ItemFocus, string Explanation);
