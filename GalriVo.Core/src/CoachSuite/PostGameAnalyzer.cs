/*
 * Turns the final live-client snapshot of a game into a post-game report for the local player.
 * Analyze derives per-minute rates and kill participation from the end-of-game score, and picks
 * the ten- and fifteen-minute samples from an optional timeline. It then hands these to Coaching,
 * KeyMoments and ChooseGoal, which return localized text and a goal. Fields the snapshot cannot
 * supply are filled with zeros, empty strings or UNKNOWN, and each report gets a fresh random id
 * and the current UTC time.
 */
using System.Linq;
using GalriVo.Core.LiveGame;

namespace GalriVo.Core.CoachSuite;

public sealed class PostGameAnalyzer
{
    public PostGameReport Analyze(LiveGameSummary game, LivePlayerSummary localPlayer, IReadOnlyList<PostGameTimelineSnapshot>? timeline = null)
    {
        // GameTime is in seconds. The one-second floor keeps every per-minute rate finite, so a
        // zero game time with 3 CS gives 180 CS per minute instead of dividing by zero.
        var minutes = Math.Max(1d / 60d, game.GameTime / 60d);
        var teamKills = game.Players.Where(value => value.Team == localPlayer.Team).Sum(value => value.Score.Kills);
        // A team with no kills gives 0, and the clamp caps odd scores at 100. For example, 5 kills
        // and 7 assists out of 20 team kills gives 60.
        var kp = teamKills <= 0 ? 0 : Math.Clamp((localPlayer.Score.Kills + localPlayer.Score.Assists) * 100d / teamKills, 0, 100);
        var samples = timeline ?? Array.Empty<PostGameTimelineSnapshot>();
        // Only samples between 8 and 12 minutes qualify, and the one nearest 600 s wins. Without
        // one, CS at ten is 0, which KeyMoments and ChooseGoal treat as having no data.
        var ten = samples.Where(value => Math.Abs(value.GameTime - 600) <= 120).OrderBy(value => Math.Abs(value.GameTime - 600)).FirstOrDefault();
        // Takes the last sample at or before 930 s in list order, so the timeline must be
        // chronological. Without one, the final death count stands in.
        var fifteen = samples.Where(value => value.GameTime <= 930).LastOrDefault();
        var csAtTen = ten?.CreepScore ?? 0;
        var deathsAtFifteen = fifteen?.Deaths ?? localPlayer.Score.Deaths;
        var cs = localPlayer.Score.CreepScore / minutes;
        var vision = localPlayer.Score.WardScore / minutes;
        // Deaths per ten minutes, so 6 deaths over 30 minutes gives 2.
        var deaths = localPlayer.Score.Deaths * 10d / minutes;
        var (strengths, improve) = Coaching(localPlayer.Position, cs, vision, deaths, kp);
        var moments = KeyMoments(samples, csAtTen, deathsAtFifteen);
        var goal = ChooseGoal(localPlayer.Position, csAtTen, deathsAtFifteen, cs, vision, kp, deaths);
        // The RiotId is used when it is non-empty, with the summoner name as fallback.
        return new PostGameReport(
            Guid.NewGuid().ToString("N"), DateTimeOffset.UtcNow, localPlayer.ChampionName, RoleInference.NormalizeRole(localPlayer.Position),
            game.GameTime, localPlayer.Score.Kills, localPlayer.Score.Deaths, localPlayer.Score.Assists, localPlayer.Score.CreepScore, localPlayer.Score.WardScore,
            cs, vision, kp, deaths, "live-client-final-snapshot", "", "", localPlayer.RiotId.Length > 0 ? localPlayer.RiotId : localPlayer.SummonerName,
            0, 0, "", "", 0, 0, 0, "", "UNKNOWN", 0, "", "", false, csAtTen, deathsAtFifteen, strengths, improve, moments, goal);
    }

    /// <summary>
    /// Scores kill participation against 60, and CS against 5.0 for jungle or 6.5 for other roles,
    /// skipping CS for supports. Deaths per ten are scored against 2.2, and vision against 1.2 for
    /// supports or 0.6 otherwise. Low vision only counts as an improvement for supports. A fallback
    /// entry keeps each list non-empty, and only the first two entries survive, so check order sets
    /// priority.
    /// </summary>
    private static (IReadOnlyList<string> Strengths, IReadOnlyList<string> Improvements) Coaching(string roleValue, double cs, double vision, double deathsTen, double kp)
    {
        var role = RoleInference.NormalizeRole(roleValue);
        var strengths = new List<string>(); var improve = new List<string>();
        if (kp >= 60) strengths.Add(Localization.Strings.T("postgameCoach.strength.kp", kp)); else improve.Add(Localization.Strings.T("postgameCoach.improve.kp", kp));
        if (role != "SUPPORT") { var bar = role == "JUNGLE" ? 5.0 : 6.5; if (cs >= bar) strengths.Add(Localization.Strings.T("postgameCoach.strength.cs", cs)); else improve.Add(Localization.Strings.T("postgameCoach.improve.cs", cs)); }
        if (deathsTen <= 2.2) strengths.Add(Localization.Strings.T("postgameCoach.strength.deaths", deathsTen)); else improve.Add(Localization.Strings.T("postgameCoach.improve.deaths", deathsTen));
        var visionBar = role == "SUPPORT" ? 1.2 : 0.6; if (vision >= visionBar) strengths.Add(Localization.Strings.T("postgameCoach.strength.vision", vision)); else if (role == "SUPPORT") improve.Add(Localization.Strings.T("postgameCoach.improve.vision", vision));
        if (strengths.Count == 0) strengths.Add(Localization.Strings.T("postgameCoach.strength.baseline"));
        if (improve.Count == 0) improve.Add(Localization.Strings.T("postgameCoach.improve.consistency"));
        return (strengths.Take(2).ToList(), improve.Take(2).ToList());
    }
    /// <summary>
    /// CS at ten is listed only when positive, and deaths at fifteen are always listed. At most
    /// three moments are returned.
    /// </summary>
    private static IReadOnlyList<string> KeyMoments(IReadOnlyList<PostGameTimelineSnapshot> samples, int csAtTen, int deathsAtFifteen)
    {
        var moments = new List<string>();
        if (csAtTen > 0) moments.Add(Localization.Strings.T("postgameCoach.moment.cs10", csAtTen));
        moments.Add(Localization.Strings.T("postgameCoach.moment.deaths15", deathsAtFifteen));
        if (samples.Count > 1)
        {
            // Change is the shift in kill difference between consecutive samples, timed at the
            // later sample. A lead of +1 turning into -2 gives -3. Ties keep the earliest pair
            // because the ordering is stable.
            var swing = samples.Zip(samples.Skip(1), (before, after) => new { Time = after.GameTime, Change = (after.AllyKills - after.EnemyKills) - (before.AllyKills - before.EnemyKills) }).OrderByDescending(value => Math.Abs(value.Change)).First();
            if (swing.Change != 0) moments.Add(Localization.Strings.T("postgameCoach.moment.killSwing", swing.Time / 60d, swing.Change));
        }
        return moments.Take(3).ToList();
    }
    /// <summary>
    /// Rules are checked in priority order, and the first match is returned.
    /// </summary>
    private static NextMatchGoal ChooseGoal(string roleValue, int csAtTen, int deathsAtFifteen, double cs, double vision, double kp, double deathsTen)
    {
        var role = RoleInference.NormalizeRole(roleValue);
        if (deathsAtFifteen > 2) return new NextMatchGoal("early_deaths", Localization.Strings.T("postgameCoach.goal.earlyDeaths"), "deaths_before_15", 2, "at_most", deathsAtFifteen);
        // Jungle CS at 10 is naturally lower than laners. Use a role-aware target
        // so jungle/support players are not accidentally told to optimize a lane farm metric.
        var csTarget = role == "JUNGLE" ? 50 : 65;
        if (role != "SUPPORT" && csAtTen > 0 && csAtTen < csTarget) return new NextMatchGoal("cs_at_10", Localization.Strings.T("postgameCoach.goal.cs10", csTarget), "cs_at_10", csTarget, "at_least", csAtTen);
        var visionTarget = role == "SUPPORT" ? 1.2 : 0.6;
        if (vision < visionTarget) return new NextMatchGoal("vision", Localization.Strings.T("postgameCoach.goal.vision", visionTarget), "vision_per_minute", visionTarget, "at_least", vision);
        if (kp < 55) return new NextMatchGoal("kp", Localization.Strings.T("postgameCoach.goal.kp"), "kill_participation", 55, "at_least", kp);
        // The consistency target is the current deaths per ten, but never below 1, so 0.5 gives a
        // target of 1.
        return new NextMatchGoal("consistency", Localization.Strings.T("postgameCoach.goal.consistency"), "deaths_per_10", Math.Max(1, deathsTen), "at_most", deathsTen);
    }
}
